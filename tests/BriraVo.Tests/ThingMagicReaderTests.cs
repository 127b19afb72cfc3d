/*
 * Drives ThingMagicReader end to end against a device described by the JSON file named in
 * THINGMAGIC_READER. Each test selects the reader through TagReaderManager as the program does,
 * then checks connection details, reads, settings, GPIO, tag memory and closing. Some assertions
 * look at the SDK's own reader object, reached by reflection, to see what reached the device.
 * Dispose closes every reader and clears the variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BriraVo.Tests
{
    [Collection(ProcessSettings.Name)]
    public class ThingMagicReaderTests : IDisposable
    {
        private const string S2Epc = "E2824022000000000000A101";
        private const string S3Epc = "E2824032000000000000B202";
        private readonly TagReaderManager manager = new TagReaderManager();

        public void Dispose()
        {
            manager.CloseReaders();
            ProcessSettings.Set("THINGMAGIC_READER", null);
        }

        /// <summary>
        /// Only antennas reported as connected are selected, which is why the port power lists
        /// below name ports 1 and 2.
        /// </summary>
        private TagReader ConnectCom4()
        {
            Readers.UseThingMagicDevice();
            TagReader reader = Readers.Select(manager, Readers.SerialPort("COM4"));
            Readers.SelectConnectedAntennas(reader);
            return reader;
        }

        [Fact]
        public void Connect_OverSerialPort_GivesTheReadersDetails()
        {
            Readers.UseThingMagicDevice();
            TagReader reader = Readers.Select(manager, Readers.SerialPort("COM4"));

            Assert.Equal("ThingMagic M6e on COM4", reader.GetReaderName());
            Assert.Equal(("SN-0412-2291", "18.00.00.02", "Embedded Reader"), (reader.ReaderId, reader.HardwareVersion, reader.ReaderGroup));
            Assert.StartsWith("01.0B.03.11", reader.SoftwareVersion);
            Assert.StartsWith("Mercury API ", reader.ApiVersion);
            // Ports 1 to 4 are available and only 1 and 2 are connected, as the sample device file
            // describes.
            Assert.Equal(new[] { true, true, true, true, false }, Enumerable.Range(1, 5).Select(reader.IsAntennaAvailable));
            Assert.Equal(new[] { true, true, false }, Enumerable.Range(1, 3).Select(reader.IsAntennaConnected));
            Assert.Equal("NA", reader.GetCurrentRegion());
            Assert.Contains("EU3", reader.GetAvailableRegions());
            // With no read power set, the read power is the maximum, 3150.
            Assert.Equal((0, 3150, 3150), (reader.RadioPowerMin(), reader.RadioPowerMax(), reader.RadioReadPower()));
            Assert.Equal(34, reader.ReaderRadioTemp);
        }

        [Fact]
        public async Task Connect_OverTheNetwork_AndNoReaderAtAnotherPort()
        {
            // The device answers only at this URI, so selecting it over COM4 fails while the
            // network entry connects.
            Readers.UseThingMagicDevice(device => device["uri"] = "tmr://127.0.0.1");
            DiscoveryData discovered = new DiscoveryData() { Name = "Mercury (at 127.0.0.1)", Address = "localhost", IPAddress = "127.0.0.1", ReaderType = TagReaderType.ThingMagic };

            Assert.False(await manager.SelectReader(Readers.SerialPort("COM4")));
            Assert.True(await manager.SelectReader(discovered));
            Assert.Equal("ThingMagic M6e at 127.0.0.1", manager.ReaderSelected.GetReaderName());
        }

        [Fact]
        public void TimedRead_WithEveryDataType_GivesEachTagsData()
        {
            TagReader reader = ConnectCom4();
            reader.ReaderDataTypes = Readers.AllDataTypes;
            Dictionary<string, string[]> seen = null;

            Readers.ReadUntil(reader, tags =>
            {
                seen = tags.ToDictionary(t => t.Epc, t => new[] { t.ModelWithName, t.SensorCode, t.RssiCode, t.TempCode, t.TempDegC,
                    t.FarsensResistance.ToString("F0"), t.FarsensSoilMoisture.ToString("F1") });
                // Reading stops only once all four tags have been counted and Rocky's moisture is
                // no longer the -1.0 sentinel.
                return tags.Count == 4 && tags.All(t => t.Count > 0) && seen["000000A93C0000000003E505"][6] != "-1.0";
            });

            // Data a tag doesn't support shows as NA, and non-Farsens tags keep -1 for resistance
            // and moisture.
            Assert.Equal(new[] { "Magnus S2 (4022)", "24", "18", "NA", "NA", "-1", "-1.0" }, seen[S2Epc]);
            // The S3 code 2300 becomes 35.00 through the calibration words held in the tag's user
            // memory, the same words read back in the memory test.
            Assert.Equal(new[] { "Magnus S3 (4032)", "310", "15", "2300", "35.00", "-1", "-1.0" }, seen[S3Epc]);
            // For Andy, (1023/512 − 1) × 10000 ≈ 9980 ohm and (8 − log10 9980) × 100 / 6 ≈ 66.7;
            // for Rocky, 50000 ohm gives 55.0.
            Assert.Equal(new[] { "Farsens ANDY RMETER", "9980", "66.7" }, seen["000000A93C0013000000D404"].Skip(5).Prepend(seen["000000A93C0013000000D404"][0]));
            Assert.Equal(new[] { "Farsens ROCKY RMETER-RM", "50000", "55.0" }, seen["000000A93C0000000003E505"].Skip(5).Prepend(seen["000000A93C0000000003E505"][0]));
        }

        [Fact]
        public void ContinuousRead_DeliversTagReadsUntilStopped()
        {
            TagReader reader = ConnectCom4();
            reader.SetReadMode(TagReaderReadMode.Continuous);
            reader.ReaderDataTypes = TagReaderReadDataType.Temperature;
            int results = 0;
            string tempCode = null;

            Assert.True(reader.StartReading((r, tags) =>
            {
                // The count goes through Interlocked and Volatile because the callback may run on
                // a thread other than the test's.
                Interlocked.Increment(ref results);
                tempCode = tags.Single(t => t.Epc == S3Epc).TempCode;
            }));
            SpinWait.SpinUntil(() => Volatile.Read(ref results) > 0, TimeSpan.FromSeconds(10));
            Assert.True(reader.StopReading(true));
            int resultsAtStop = Volatile.Read(ref results);
            // No callback may arrive after StopReading(true) returns, and the pause gives a late
            // one time to show up.
            Thread.Sleep(1500);

            Assert.Equal("2300", tempCode);
            Assert.Equal(resultsAtStop, Volatile.Read(ref results));

            reader.ReaderDataTypes = TagReaderReadDataType.RssiCodeS3;
            Readers.ReadUntil(reader, tags => tags.Any(t => t.Epc == S3Epc && t.RssiCode == "15"));
            reader.ReaderDataTypes = TagReaderReadDataType.SensorCodeS3;
            Readers.ReadUntil(reader, tags => tags.Any(t => t.Epc == S3Epc && t.SensorCode == "310"));
        }

        [Fact]
        public void Settings_ReachTheReader()
        {
            TagReader reader = ConnectCom4();
            ThingMagic.Reader device = Readers.Device(reader);
            reader.ReaderDataTypes = 0;

            Assert.True(reader.SetCurrentRegion("EU3"));
            // 4000 is above the device's maximum and comes back clamped to 3150.
            Assert.Equal(3150, reader.SetRadioReadPower(4000));
            Assert.Equal(2000, reader.SetRadioReadPower(2000, 2));
            reader.ReaderBlf = TagReader.TagReaderRadioBlf.Blf640kHz;
            reader.ReaderEncoding = TagReader.TagReaderRadioEncoding.M2;
            reader.ReaderTari = TagReader.TagReaderRadioTari.Tari6_25us;
            reader.ReaderSession = TagReader.TagReaderRadioSession.S1;
            reader.ReaderTarget = TagReader.TagReaderRadioTarget.B;
            // One read runs before the device is inspected, and the settings are expected on the
            // device after it.
            Readers.ReadUntil(reader, tags => true);

            Assert.Equal(ThingMagic.Reader.Region.EU3, device.ParamGet("/reader/region/id"));
            // Only the selected ports 1 and 2 appear: port 1 at the clamped common power and port
            // 2 at its own.
            Assert.Equal(new[] { new[] { 1, 3150 }, new[] { 2, 2000 } }, (int[][])device.ParamGet("/reader/radio/portReadPowerList"));
            Assert.Equal(new object[] { ThingMagic.Gen2.LinkFrequency.LINK640KHZ, ThingMagic.Gen2.TagEncoding.M2, ThingMagic.Gen2.Tari.TARI_6_25US, ThingMagic.Gen2.Session.S1, ThingMagic.Gen2.Target.B },
                new[] { "BLF", "tagEncoding", "tari", "session", "target" }.Select(name => device.ParamGet("/reader/gen2/" + name)));
        }

        [Fact]
        public void PowerLevels_AreReadOnceEachInTurn()
        {
            TagReader reader = ConnectCom4();
            ThingMagic.Reader device = Readers.Device(reader);
            reader.ReaderDataTypes = 0;
            reader.SetRadioReadPowerLevels(3000, 2000, 1000);
            List<int> powers = new List<int>();

            Readers.ReadUntil(reader, tags =>
            {
                // Each result records port 1's power on the device at that moment, and six results
                // cover two full turns of the three levels.
                powers.Add(((int[][])device.ParamGet("/reader/radio/portReadPowerList"))[0][1]);
                return powers.Count == 6;
            });

            Assert.Equal(new[] { 3000, 2000, 1000, 3000, 2000, 1000 }, powers.Take(6));
        }

        [Fact]
        public void Gpio_SetsOutputsAndReadsInputs()
        {
            TagReader reader = ConnectCom4();

            // Only outputs 1 and 2 exist, so setting output 3 fails; the input states come from
            // the device file.
            Assert.Equal(new[] { 1, 2 }, reader.GetAvailableGpioOutputs());
            Assert.True(reader.SetGpioOutput(1, true));
            Assert.False(reader.SetGpioOutput(3, true));
            Assert.Equal((true, false), (reader.GetGpioInput(3), reader.GetGpioInput(4)));
        }

        [Fact]
        public void TagMemory_ReadsAndWritesWordsAndTheEpc()
        {
            TagReader reader = ConnectCom4();

            // User memory from word 8 holds the four calibration words that the temperature tests
            // use.
            Assert.Equal(new ushort[] { 0x687B, 0x8988, 0x352C, 0x1388 }, reader.ReadTag(S3Epc, TagReaderMemoryBank.User, 8, 4));
            Assert.True(reader.WriteTag(S3Epc, TagReaderMemoryBank.User, 0, new ushort[] { 0x1234, 0x5678 }));
            Assert.Equal(new ushort[] { 0x1234, 0x5678 }, reader.ReadTag(S3Epc, TagReaderMemoryBank.User, 0, 2));
            // WriteTag into the EPC bank returns false, while WriteTagEpc succeeds and the next
            // inventory lists the new EPC instead of the old one.
            Assert.False(reader.WriteTag(S3Epc, TagReaderMemoryBank.EPC, 2, new ushort[] { 0x1111 }));
            Assert.True(reader.WriteTagEpc(S2Epc, "E2824022000000000000AAAA"));

            reader.ReaderDataTypes = 0;
            List<string> epcs = null;
            Readers.ReadUntil(reader, tags => (epcs = tags.Select(t => t.Epc).ToList()).Count == 4);
            Assert.Contains("E2824022000000000000AAAA", epcs);
            Assert.DoesNotContain(S2Epc, epcs);
        }

        [Fact]
        public void Close_ReleasesTheReader()
        {
            TagReader reader = ConnectCom4();
            ThingMagic.Reader first = Readers.Device(reader);
            // Selecting the same port again releases the first SDK reader, which then throws when
            // asked for a parameter.
            ThingMagic.Reader device = Readers.Device(Readers.Select(manager, Readers.SerialPort("COM4")));
            Assert.Throws<ThingMagic.ReaderException>(() => first.ParamGet("/reader/version/model"));

            // CloseReaders clears ReaderSelected and releases the current SDK reader as well.
            Assert.True(manager.CloseReaders());

            Assert.Null(manager.ReaderSelected);
            Assert.Throws<ThingMagic.ReaderException>(() => device.ParamGet("/reader/version/model"));
        }
    }
}
