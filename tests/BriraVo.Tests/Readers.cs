using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace BriraVo.Tests
{
    /// <summary>Connects readers the way the program does, against the stand-ins.</summary>
    public static class Readers
    {
        public const TagReaderReadDataType AllDataTypes = TagReaderReadDataType.Model | TagReaderReadDataType.Temperature |
            TagReaderReadDataType.SensorCodeS2 | TagReaderReadDataType.RssiCodeS2 | TagReaderReadDataType.SensorCodeS3 |
            TagReaderReadDataType.RssiCodeS3 | TagReaderReadDataType.TempCalibration | TagReaderReadDataType.FarsensAndyData |
            TagReaderReadDataType.FarsensRockyData;

        public static string RepoFile(string relativePath)
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BriraVo.slnx")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, relativePath);
        }

        /// <summary>Points THINGMAGIC_READER at a copy of the sample reader file, changed by edit.</summary>
        public static void UseThingMagicDevice(Action<JsonObject> edit = null)
        {
            JsonObject device = JsonNode.Parse(File.ReadAllText(RepoFile("stubs/ThingMagic/reader.json"))).AsObject();
            edit?.Invoke(device);
            string path = Path.Combine(Path.GetTempPath(), "thingmagic-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, device.ToJsonString());
            ProcessSettings.Set("THINGMAGIC_READER", path);
        }

        /// <summary>Selects the reader through TagReaderManager, as the Readers tab does.</summary>
        public static TagReader Select(TagReaderManager manager, DiscoveryData data)
        {
            return manager.SelectReader(data).Result ? manager.ReaderSelected : null;
        }

        /// <summary>A serial port as SelectReaderWindow builds it.</summary>
        public static DiscoveryData SerialPort(string port)
        {
            return new DiscoveryData() { Name = port, COMPort = port, ReaderType = TagReaderType.ThingMagic };
        }

        /// <summary>A typed address as SelectReaderWindow builds it.</summary>
        public static DiscoveryData TypedAddress(string address)
        {
            return new DiscoveryData() { Name = address, Address = address, IPAddress = address, ReaderType = TagReaderType.Any };
        }

        /// <summary>Selects the connected antennas, as ReaderTab.UpdateAntennaCheck does.</summary>
        public static void SelectConnectedAntennas(TagReader reader)
        {
            for (int index = 1; index <= 8; index++)
            {
                reader.SelectAntenna(index, false);
                if (reader.IsAntennaAvailable(index) && reader.IsAntennaConnected(index))
                {
                    reader.SelectAntenna(index, true);
                }
            }
        }

        /// <summary>Reads until the check passes on one result, then stops reading.</summary>
        public static void ReadUntil(TagReader reader, Func<List<BraviRenTag>, bool> check)
        {
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Assert.True(reader.StartReading((r, tags) =>
                {
                    if (!done.IsSet && check(tags))
                    {
                        done.Set();
                    }
                }));
                bool passed = done.Wait(TimeSpan.FromSeconds(20));
                reader.StopReading(true);
                Assert.True(passed, "the reads never gave what was expected");
            }
        }

        /// <summary>The SDK reader object behind a ThingMagicReader.</summary>
        public static ThingMagic.Reader Device(TagReader reader)
        {
            return (ThingMagic.Reader)typeof(ThingMagicReader).GetField("tmReader", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>The Athena reader stand-in, started on a free loopback port with the sample tags file, changed by edit.</summary>
    public sealed class AthenaStandIn : IDisposable
    {
        private readonly Process process;
        private static readonly HttpClient client = new HttpClient();

        public AthenaStandIn(Action<JsonObject> edit = null)
        {
            Port = Readers.FreePort();
            string tagsFile = Readers.RepoFile("stubs/AthenaReader/tags.json");
            if (edit != null)
            {
                JsonObject tags = JsonNode.Parse(File.ReadAllText(tagsFile)).AsObject();
                edit(tags);
                tagsFile = Path.Combine(Path.GetTempPath(), "athena-" + Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(tagsFile, tags.ToJsonString());
            }
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AthenaReader.dll"));
            start.ArgumentList.Add(Port.ToString());
            start.ArgumentList.Add(tagsFile);
            start.RedirectStandardOutput = true;
            process = Process.Start(start);
            process.StandardOutput.ReadLine(); // it prints one line once it listens
        }

        public int Port { get; private set; }

        public string Address { get { return "127.0.0.1:" + Port; } }

        /// <summary>What the reader answers to a GET, as JSON; /configuration/get by default.</summary>
        public JsonObject Get(string path = "/configuration/get")
        {
            return JsonNode.Parse(client.GetStringAsync("http://" + Address + path).Result).AsObject();
        }

        /// <summary>The reader as discovery lists it, reached at this stand-in's port.</summary>
        public DiscoveryData Discovered()
        {
            return new DiscoveryData() { Name = "Athena (at 127.0.0.1)", Address = Address, IPAddress = Address, ReaderType = TagReaderType.BriraVo };
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
