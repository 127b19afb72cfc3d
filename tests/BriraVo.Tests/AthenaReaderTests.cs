using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BriraVo.Tests
{
    public class AthenaReaderTests : IDisposable
    {
        private const string S2Epc = "E2824022000000000000A101";
        private const string S3Epc = "E2824032000000000000B202";
        private const string Antenna2Epc = "E2824032000000000000C303";
        private readonly AthenaStandIn standIn = new AthenaStandIn();
        private readonly TagReaderManager manager = new TagReaderManager();

        public void Dispose()
        {
            manager.CloseReaders();
            standIn.Dispose();
        }

        private TagReader Connect()
        {
            TagReader reader = Readers.Select(manager, standIn.Discovered());
            Readers.SelectConnectedAntennas(reader);
            return reader;
        }

        /// <summary>Reads until a result holds every expected tag, and returns that result's tags by EPC.</summary>
        private static Dictionary<string, BraviRenTag> ReadUntilTags(TagReader reader, params string[] epcs)
        {
            Dictionary<string, BraviRenTag> seen = null;
            // The assignment sits after the && so that seen is taken only from a result holding
            // every EPC. Its != null test is always true, and ToDictionary throws if one result
            // lists an EPC twice.
            Readers.ReadUntil(reader, tags => epcs.All(epc => tags.Any(t => t.Epc == epc)) && (seen = tags.ToDictionary(t => t.Epc)) != null);
            return seen;
        }

        [Fact]
        public async Task Connect_GivesTheReadersDetails_AndNothingListeningFails()
        {
            TagReader reader = Connect();

            Assert.Equal("ON Semiconductor SPSDEVR1-8 at " + standIn.Address, reader.GetReaderName());
            Assert.Equal(("ATH-100234", "1.2.0", "2.3.1", "1.0"), (reader.ReaderId, reader.ApiVersion, reader.SoftwareVersion, reader.HardwareVersion));
            Assert.Equal("FCC", reader.GetCurrentRegion());
            Assert.Equal(new[] { "FCC", "ETSI", "CHINA", "JAPAN", "KOREA" }, reader.GetAvailableRegions());
            Assert.Equal((1000, 2700), (reader.RadioPowerMin(), reader.RadioPowerMax()));
            // Ports 1 and 2 exist and only port 1 is connected, so Connect leaves port 2
            // unselected, which is why TimedRead expects no Antenna2Epc tag.
            Assert.Equal(new[] { true, true, false }, Enumerable.Range(1, 3).Select(reader.IsAntennaAvailable));
            Assert.Equal(new[] { true, false }, Enumerable.Range(1, 2).Select(reader.IsAntennaConnected));

            DiscoveryData nobody = new DiscoveryData() { Name = "nobody", IPAddress = "127.0.0.1:" + Readers.FreePort(), ReaderType = TagReaderType.BriraVo };
            Assert.False(await manager.SelectReader(nobody));

            using (AthenaStandIn noBands = new AthenaStandIn(tags => tags["frequencyBands"] = new JsonArray()))
            {
                TagReader bandless = Readers.Select(manager, noBands.Discovered());
                // This runs on another task so that a hang is caught: the regions task must finish
                // before the 10-second delay, and it must list no regions.
                Task<List<string>> regions = Task.Run(() => bandless.GetAvailableRegions());
                Assert.Same(regions, await Task.WhenAny(regions, Task.Delay(TimeSpan.FromSeconds(10))));
                Assert.Empty(await regions);
            }
        }

        [Fact]
        public async Task TypedAddress_ConnectsToTheAthenaReader()
        {
            Assert.True(await manager.SelectReader(Readers.TypedAddress(standIn.Address)));

            Assert.Equal("SPSDEVR1-8", manager.ReaderSelected.ReaderModel);
        }

        [Fact]
        public void TimedRead_WithEveryDataType_GivesModelTemperatureAndCodes()
        {
            TagReader reader = Connect();
            reader.ReaderDataTypes = Readers.AllDataTypes;

            Dictionary<string, BraviRenTag> tags = ReadUntilTags(reader, S2Epc, S3Epc);

            // The S2 tag has no temperature code and its degrees read NA, while the S3 tag's code
            // 2300 comes out as 35.00.
            Assert.Equal(new[] { "Magnus S2 (4022)", "24", "18", "NA" }, new[] { tags[S2Epc].ModelWithName, tags[S2Epc].SensorCode, tags[S2Epc].RssiCode, tags[S2Epc].TempDegC });
            Assert.Equal(new[] { "Magnus S3 (4032)", "310", "15", "2300", "35.00" }, new[] { tags[S3Epc].ModelWithName, tags[S3Epc].SensorCode, tags[S3Epc].RssiCode, tags[S3Epc].TempCode, tags[S3Epc].TempDegC });
            Assert.False(tags.ContainsKey(Antenna2Epc));
            Assert.True((bool)standIn.Get()["singleMeasurementMode"]);
        }

        [Fact]
        public void Settings_ReachTheReader()
        {
            TagReader reader = Connect();
            // With no data types asked for, the read below only has to find the tag on the newly
            // selected port 2.
            reader.ReaderDataTypes = 0;

            Assert.True(reader.SetCurrentRegion("etsi"));
            Assert.Equal("ETSI", reader.GetCurrentRegion());
            reader.SelectAntenna(2, true);
            reader.SetRadioReadPower(2050, 2);
            reader.ReaderSession = TagReader.TagReaderRadioSession.S1;
            reader.ReaderTarget = TagReader.TagReaderRadioTarget.B;
            reader.ReaderBlf = TagReader.TagReaderRadioBlf.Blf640kHz;
            reader.ReaderEncoding = TagReader.TagReaderRadioEncoding.M4;
            reader.ReaderTari = TagReader.TagReaderRadioTari.Tari12_5us;
            ReadUntilTags(reader, Antenna2Epc);

            JsonObject configuration = standIn.Get();
            Assert.Equal("ETSI", (string)configuration["frequencyBand"]);
            Assert.Equal("[27,20]", configuration["power"].ToJsonString());
            Assert.Equal(new[] { 1, 1, 15, 2, 1, 6 }, new[] { "session", "target", "linkFrequency", "encode", "tari", "q" }.Select(name => (int)configuration[name]));
        }

        [Fact]
        public void Gpio_SetsOutputsAndReadsInputsThroughPinRecords()
        {
            TagReader reader = Connect();

            Assert.True(reader.SetGpioOutput(4, true));
            Assert.False(reader.SetGpioOutput(25, true));
            Assert.Equal((true, false), (reader.GetGpioInput(25), reader.GetGpioInput(27)));
            // The pin record is found by its name string, and after SetGpioOutput(4, true) it must
            // hold the high value and the output mode.
            JsonNode pin4 = standIn.Get("/gpioControl/get")["pins"].AsArray().Single(pin => (string)pin["pin"] == "GPIO_PIN_4_");
            Assert.Equal(("GPIO_VALUE_1_", "GPIO_OUTPUT"), ((string)pin4["value"], (string)pin4["mode"]));
        }

        [Fact]
        public void TuneAntenna_ReturnsOnceTuningIsOff()
        {
            TagReader reader = Connect();
            Stopwatch watch = Stopwatch.StartNew();

            Assert.True(reader.IsAntennaTuningSupported);
            Assert.True(reader.TuneAntenna());

            // TuneAntenna must block until tuning ends, so returning in under 900 ms counts as
            // returning while tuning still ran.
            Assert.True(watch.ElapsedMilliseconds >= 900, "returned while tuning");
            Assert.DoesNotContain(standIn.Get()["autotuning"].AsArray(), on => (bool)on);
        }

        [Fact]
        public void Close_DisconnectsTheReader()
        {
            Connect();
            Assert.True((bool)standIn.Get()["readerConnected"]);

            manager.CloseReaders();

            Assert.False((bool)standIn.Get()["readerConnected"]);
        }
    }
}
