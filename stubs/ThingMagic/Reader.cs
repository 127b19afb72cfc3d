// Stand-in for the ThingMagic reader SDK's Reader and the reader device behind it.
// The setting THINGMAGIC_READER names a JSON file describing one reader (see reader.json beside
// this file): the URI it answers, its versions, antennas, regions, power range, GPIO pins and the
// tags in its field with their memory. Changes made through the SDK last while the object lives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace ThingMagic
{
    public class Reader : Disposable
    {
        public enum Region { UNSPEC, NA, EU, KR, IN, JP, PRC, EU2, EU3, KR2, PRC2, AU, NZ, NA2, NA3, IS, OPEN }

        private readonly string uri;
        private bool connected;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly HashSet<string> readOnlyParameters = new HashSet<string>();
        private List<TagState> tags = new List<TagState>();
        private int[] gpioOutputs = new int[0];
        private Dictionary<int, bool> gpioInputs = new Dictionary<int, bool>();
        private readonly Dictionary<int, bool> gpioOutputLevels = new Dictionary<int, bool>();
        private Thread readThread;
        private readonly ManualResetEventSlim stopRequest = new ManualResetEventSlim(false);
        private readonly object sync = new object();

        public event EventHandler<TagReadDataEventArgs> TagRead;
        public event EventHandler<ReaderExceptionEventArgs> ReadException;

        private Reader(string uri)
        {
            this.uri = uri;
        }

        public static Reader Create(string uriString)
        {
            if (uriString == null || !uriString.StartsWith("tmr://", StringComparison.OrdinalIgnoreCase))
            {
                throw new ReaderException("Unsupported reader URI: " + uriString);
            }
            return new Reader(uriString);
        }

        public void Connect()
        {
            string path = Environment.GetEnvironmentVariable("THINGMAGIC_READER");
            if (String.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                throw new ReaderException("No reader answers at " + uri);
            }

            JsonElement device = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
            if (String.Compare(device.GetProperty("uri").GetString(), uri, true) != 0)
            {
                throw new ReaderException("No reader answers at " + uri);
            }

            SetReadOnly("/reader/version/model", device.GetProperty("model").GetString());
            SetReadOnly("/reader/version/serial", device.GetProperty("serial").GetString());
            SetReadOnly("/reader/version/hardware", device.GetProperty("hardware").GetString());
            SetReadOnly("/reader/version/software", device.GetProperty("software").GetString());
            SetReadOnly("/reader/version/productGroup", device.GetProperty("productGroup").GetString());
            // This stays at the file's value for the life of the object, while a device reports
            // its radio's current temperature.
            SetReadOnly("/reader/radio/temperature", device.GetProperty("radioTemperature").GetInt32());
            SetReadOnly("/reader/antenna/portList", IntArray(device.GetProperty("antennaPorts")));
            SetReadOnly("/reader/antenna/connectedPortList", IntArray(device.GetProperty("connectedPorts")));
            SetReadOnly("/reader/region/supportedRegions", device.GetProperty("supportedRegions").EnumerateArray().Select(r => ParseRegion(r.GetString())).ToArray());
            SetReadOnly("/reader/radio/powerMin", device.GetProperty("powerMin").GetInt32());
            SetReadOnly("/reader/radio/powerMax", device.GetProperty("powerMax").GetInt32());
            gpioOutputs = IntArray(device.GetProperty("gpioOutputs"));
            gpioInputs = device.GetProperty("gpioInputs").EnumerateArray().ToDictionary(p => p.GetProperty("pin").GetInt32(), p => p.GetProperty("high").GetBoolean());
            SetReadOnly("/reader/gpio/outputList", (int[])gpioOutputs.Clone());
            SetReadOnly("/reader/gpio/inputList", gpioInputs.Keys.ToArray());

            parameters["/reader/region/id"] = ParseRegion(device.GetProperty("region").GetString());
            parameters["/reader/transportTimeout"] = 5000;
            parameters["/reader/commandTimeout"] = 1000;
            parameters["/reader/read/asyncOnTime"] = 250;
            parameters["/reader/read/asyncOffTime"] = 0;
            // The plan starts null, so Read throws and background reads raise ReadException until
            // a plan is set, whereas the SDK starts with a default SimpleReadPlan.
            parameters["/reader/read/plan"] = null;
            int powerMax = (int)parameters["/reader/radio/powerMax"];
            parameters["/reader/radio/portReadPowerList"] = ((int[])parameters["/reader/antenna/portList"]).Select(port => new int[] { port, powerMax }).ToArray();
            parameters["/reader/gen2/tagEncoding"] = Gen2.TagEncoding.M4;
            parameters["/reader/gen2/BLF"] = Gen2.LinkFrequency.LINK250KHZ;
            parameters["/reader/gen2/tari"] = Gen2.Tari.TARI_25US;
            parameters["/reader/gen2/session"] = Gen2.Session.S0;
            parameters["/reader/gen2/target"] = Gen2.Target.A;
            parameters["/reader/gen2/q"] = new Gen2.DynamicQ();

            tags = device.GetProperty("tags").EnumerateArray().Select(t => new TagState(
                ByteFormat.FromHex(t.GetProperty("epc").GetString()),
                t.GetProperty("antenna").GetInt32(),
                t.GetProperty("frequency").GetInt32(),
                t.GetProperty("reserved").GetString(),
                t.GetProperty("tid").GetString(),
                t.GetProperty("user").GetString())).ToList();

            connected = true;
        }

        public void Destroy()
        {
            Dispose();
        }

        public void Dispose()
        {
            StopReading();
            connected = false;
        }

        public object ParamGet(string name)
        {
            lock (sync)
            {
                CheckConnected();
                if (!parameters.ContainsKey(name))
                {
                    throw new ArgumentException("Unknown parameter " + name);
                }
                return parameters[name];
            }
        }

        public void ParamSet(string name, object value)
        {
            lock (sync)
            {
                CheckConnected();
                if (!parameters.ContainsKey(name))
                {
                    throw new ArgumentException("Unknown parameter " + name);
                }
                if (readOnlyParameters.Contains(name))
                {
                    throw new ReaderException("Parameter is read-only: " + name);
                }
                if (value == null)
                {
                    throw new ArgumentNullException(name);
                }
                if (name == "/reader/region/id" && !((Region[])parameters["/reader/region/supportedRegions"]).Contains((Region)value))
                {
                    throw new ReaderCodeException("Unsupported region " + value);
                }
                if (name == "/reader/radio/portReadPowerList")
                {
                    int[] ports = (int[])parameters["/reader/antenna/portList"];
                    foreach (int[] portPower in (int[][])value)
                    {
                        if (!ports.Contains(portPower[0]) || portPower[1] < (int)parameters["/reader/radio/powerMin"] || portPower[1] > (int)parameters["/reader/radio/powerMax"])
                        {
                            throw new ReaderCodeException("Invalid port power " + portPower[0] + ": " + portPower[1]);
                        }
                    }
                }
                if (parameters[name] != null && parameters[name].GetType() != value.GetType() && !(parameters[name] is ReadPlan && value is ReadPlan))
                {
                    throw new ArgumentException("Wrong type for " + name + ": " + value.GetType().Name);
                }
                parameters[name] = value;
            }
        }

        /// <summary>Runs /reader/read/plan once and returns what it read.</summary>
        public TagReadData[] Read(int timeout)
        {
            // The timeout is ignored: the plan runs once over the tags from the file and returns
            // at once, while the SDK searches for that many milliseconds.
            lock (sync)
            {
                CheckConnected();
                ReadPlan plan = parameters["/reader/read/plan"] as ReadPlan;
                if (plan == null)
                {
                    throw new ReaderException("No read plan set");
                }
                return plan.Run(tags).ToArray();
            }
        }

        /// <summary>Runs the plan again and again on a background thread, raising TagRead for each read.</summary>
        public void StartReading()
        {
            CheckConnected();
            if (readThread != null)
            {
                return;
            }
            stopRequest.Reset();
            readThread = new Thread(ReadContinuously) { IsBackground = true, Name = "ThingMagic async read" };
            readThread.Start();
        }

        /// <summary>Returns once the background reading thread has ended.</summary>
        public void StopReading()
        {
            Thread thread = readThread;
            if (thread != null)
            {
                stopRequest.Set();
                if (thread != Thread.CurrentThread)
                {
                    thread.Join();
                }
                readThread = null;
            }
        }

        private void ReadContinuously()
        {
            while (!stopRequest.IsSet)
            {
                try
                {
                    foreach (TagReadData read in Read(0))
                    {
                        TagRead?.Invoke(this, new TagReadDataEventArgs(read));
                    }
                }
                catch (ReaderException ex)
                {
                    ReadException?.Invoke(this, new ReaderExceptionEventArgs(ex));
                }
                // Only asyncOnTime is waited between passes and asyncOffTime is never read,
                // whereas the SDK reads for the on time and then pauses for the off time.
                stopRequest.Wait((int)ParamGet("/reader/read/asyncOnTime"));
            }
        }

        public void GpoSet(ICollection<GpioPin> state)
        {
            lock (sync)
            {
                CheckConnected();
                foreach (GpioPin pin in state)
                {
                    if (!gpioOutputs.Contains(pin.Id))
                    {
                        throw new ReaderCodeException("Pin " + pin.Id + " is not an output");
                    }
                    // Output levels are stored but never read back, and they change no input.
                    gpioOutputLevels[pin.Id] = pin.High;
                }
            }
        }

        public GpioPin[] GpiGet()
        {
            lock (sync)
            {
                CheckConnected();
                // Input levels stay as the file set them, while the SDK reports the pins' present
                // state.
                return gpioInputs.Select(pin => new GpioPin(pin.Key, pin.Value)).ToArray();
            }
        }

        /// <summary>Runs the op on the first tag the filter matches: ReadData returns ushort[], WriteData writes.</summary>
        public object ExecuteTagOp(TagOp tagOp, TagFilter target)
        {
            lock (sync)
            {
                TagState tag = FindTag(target);
                Gen2.ReadData readOp = tagOp as Gen2.ReadData;
                Gen2.WriteData writeOp = tagOp as Gen2.WriteData;
                if (readOp != null)
                {
                    ushort[] words = tag.ReadWords(readOp.Bank, readOp.WordAddress, readOp.Len);
                    if (words == null)
                    {
                        throw new ReaderCodeException("Memory overrun");
                    }
                    return words;
                }
                if (writeOp != null)
                {
                    if (!tag.WriteWords(writeOp.Bank, writeOp.WordAddress, writeOp.Data))
                    {
                        throw new ReaderCodeException("Memory overrun or locked");
                    }
                    return null;
                }
                // Only ReadData and WriteData are carried out, while the SDK also runs other Gen2
                // operations such as Lock and Kill.
                throw new ArgumentException("Unsupported tag operation");
            }
        }

        /// <summary>Gives the first tag the filter matches a new EPC.</summary>
        public void WriteTag(TagFilter target, TagData epc)
        {
            lock (sync)
            {
                FindTag(target).Epc = (byte[])epc.EpcBytes.Clone();
            }
        }

        private TagState FindTag(TagFilter target)
        {
            CheckConnected();
            TagState tag = tags.FirstOrDefault(t => target == null || target.Matches(t));
            if (tag == null)
            {
                throw new ReaderCodeException("No tag found");
            }
            return tag;
        }

        private void CheckConnected()
        {
            if (!connected)
            {
                throw new ReaderException("Reader is not connected");
            }
        }

        private void SetReadOnly(string name, object value)
        {
            parameters[name] = value;
            readOnlyParameters.Add(name);
        }

        private static int[] IntArray(JsonElement array)
        {
            return array.EnumerateArray().Select(e => e.GetInt32()).ToArray();
        }

        private static Region ParseRegion(string name)
        {
            return (Region)Enum.Parse(typeof(Region), name, true);
        }
    }

    /// <summary>One tag in the reader's field: its EPC, where it is seen and its memory banks as words.</summary>
    internal class TagState
    {
        private readonly ushort[] reserved;
        private readonly ushort[] tid;
        private readonly ushort[] user;

        public TagState(byte[] epc, int antenna, int frequency, string reservedHex, string tidHex, string userHex)
        {
            Epc = epc;
            Antenna = antenna;
            Frequency = frequency;
            reserved = BytesToWords(ByteFormat.FromHex(reservedHex));
            tid = BytesToWords(ByteFormat.FromHex(tidHex));
            user = BytesToWords(ByteFormat.FromHex(userHex));
        }

        public byte[] Epc { get; set; }
        public int Antenna { get; private set; }
        public int Frequency { get; private set; }

        /// <summary>The EPC bank is the CRC word, the PC word (EPC length in words) and the EPC.</summary>
        public ushort[] Bank(Gen2.Bank bank)
        {
            switch (bank)
            {
                case Gen2.Bank.RESERVED:
                    return reserved;
                case Gen2.Bank.TID:
                    return tid;
                case Gen2.Bank.USER:
                    return user;
                default:
                    ushort[] epcWords = BytesToWords(Epc);
                    // The CRC word is always 0 here, while a tag holds a CRC-16 over its PC and
                    // EPC. The PC word puts the EPC length in words in its top five bits, so a
                    // 12-byte EPC gives 6 << 11 = 0x3000.
                    return new ushort[] { 0, (ushort)(epcWords.Length << 11) }.Concat(epcWords).ToArray();
            }
        }

        public ushort[] ReadWords(Gen2.Bank bank, uint wordAddress, int count)
        {
            ushort[] memory = Bank(bank);
            if (wordAddress + count > memory.Length)
            {
                return null;
            }
            return memory.Skip((int)wordAddress).Take(count).ToArray();
        }

        public bool WriteWords(Gen2.Bank bank, uint wordAddress, ushort[] data)
        {
            ushort[] memory = Bank(bank);
            // Writes to the EPC bank are refused here, though a Gen2 tag accepts them, so WriteTag
            // is the only way to change an EPC in this stub.
            if (bank == Gen2.Bank.EPC || wordAddress + data.Length > memory.Length)
            {
                return false;
            }
            Array.Copy(data, 0, memory, wordAddress, data.Length);
            return true;
        }

        public static byte[] WordsToBytes(ushort[] words)
        {
            return words.SelectMany(w => new byte[] { (byte)(w >> 8), (byte)w }).ToArray();
        }

        private static ushort[] BytesToWords(byte[] bytes)
        {
            ushort[] words = new ushort[(bytes.Length + 1) / 2];
            for (int index = 0; index < bytes.Length; index++)
            {
                words[index / 2] |= (ushort)(bytes[index] << (index % 2 == 0 ? 8 : 0));
            }
            return words;
        }
    }
}
