/*
 * Checks that a ThingMagic reader clamps read time, read delay and radio power to its range, with
 * the device file's minimum power raised to 500.
 */
using System;
using Xunit;

namespace BriraVo.Tests
{
    [Collection(ProcessSettings.Name)]
    public class TagReaderTests : IDisposable
    {
        private readonly TagReaderManager manager = new TagReaderManager();

        public void Dispose()
        {
            manager.CloseReaders();
            ProcessSettings.Set("THINGMAGIC_READER", null);
        }

        [Fact]
        public void ReadTimeDelayAndPower_AreClampedToTheReadersRange()
        {
            Readers.UseThingMagicDevice(device => device["powerMin"] = 500);
            TagReader reader = Readers.Select(manager, Readers.SerialPort("COM4"));

            Assert.Equal((50, 4000, 150), (reader.SetRadioReadTime(10), reader.SetRadioReadTime(5000), reader.SetRadioReadTime(150)));
            // 90000 ms is 1.5 minutes, which ReadDelayminutes shows as "1".
            Assert.Equal((0, 30 * 60 * 1000, 90000), (reader.SetRadioReadDelay(-5), reader.SetRadioReadDelay(2 * 60 * 60 * 1000), reader.SetRadioReadDelay(90000)));
            Assert.Equal("1", reader.ReadDelayminutes());
            Assert.Equal((500, 3150, 1200), (reader.SetRadioReadPower(100), reader.SetRadioReadPower(9999, 3), reader.SetRadioReadPower(1200, 2)));
            Assert.Equal((500, 3150, 1200), (reader.RadioReadPower(), reader.RadioReadPower(3), reader.RadioReadPower(2)));
            // Power is in hundredths of a dBm, so port 2's 1200 reads as "12".
            Assert.Equal("12", reader.RadioReadPowerdBm(2));
        }
    }
}
