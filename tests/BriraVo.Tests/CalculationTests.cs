/*
 * Checks the program's pure calculations against fixed inputs, with each expected value written as
 * the formula it should follow. The calculations covered are the Gen2 CRC, the four-word
 * temperature calibration that gives a linear code-to-degrees map, the Farsens soil sensors' byte
 * checks, resistance and moisture level, and the hex-string and per-port radio power helpers.
 */
using System;
using Xunit;

namespace BriraVo.Tests
{
    public class TemperatureCalibrationTests
    {
        private const string GoodWords = "687B 8988 352C 1388"; // code1 2200, 25.0 °C; code2 2400, 45.0 °C; version 0

        [Fact]
        public void CRC16_IsTheGen2Crc()
        {
            // The first case is the usual CRC check input written as ASCII hex; the second checks
            // that the first word of GoodWords is the CRC of its other three words.
            Assert.Equal("D64E", TemperatureCalibration.CRC16("313233343536373839")); // "123456789"
            Assert.Equal("687B", TemperatureCalibration.CRC16("8988352C1388"));
        }

        [Fact]
        public void Decode_WithGoodCrc_GivesTheCalibrationPoints()
        {
            TemperatureCalibration cal = new TemperatureCalibration();
            cal.DecodeTempCalHexWords(GoodWords);

            Assert.True(cal.CRCValid);
            Assert.Equal((0, 2200, 25.0, 2400, 45.0), (cal.Version, cal.Code1, Math.Round(cal.Temp1, 6), cal.Code2, Math.Round(cal.Temp2, 6)));
        }

        [Fact]
        public void Decode_WithBadCrc_DecodesButIsNotValid()
        {
            TemperatureCalibration cal = new TemperatureCalibration();
            // Only the CRC word differs from GoodWords, so the check fails but the three data
            // words still decode, and conversion then refuses with the -1000 sentinel.
            cal.DecodeTempCalHexWords("687C 8988 352C 1388");

            Assert.False(cal.CRCValid);
            Assert.Equal((2200, 2400), (cal.Code1, cal.Code2));
            Assert.Equal(-1000.0, cal.TempCode2TempDegreesC(2300));
        }

        [Fact]
        public void Decode_WithWrongWordCountOrVersion_ClearsTheCodes()
        {
            TemperatureCalibration cal = new TemperatureCalibration();
            cal.DecodeTempCalHexWords(GoodWords);
            // Three words right after a good decode reset version and codes to -1, so an earlier
            // calibration does not linger after a bad read.
            cal.DecodeTempCalHexWords("687B 8988 352C");
            Assert.Equal((-1, -1, -1, false), (cal.Version, cal.Code1, cal.Code2, cal.CRCValid));

            // The last word differs from GoodWords only in its lowest bit and reads as version 1,
            // which clears both codes and both temperatures to -1.
            cal.DecodeTempCalHexWords("687B 8988 352C 1389");
            Assert.Equal((1, -1, -1.0, -1, -1.0), (cal.Version, cal.Code1, cal.Temp1, cal.Code2, cal.Temp2));
        }

        [Fact]
        public void TempCode2TempDegreesC_InterpolatesAndRefusesBadInput()
        {
            TemperatureCalibration cal = new TemperatureCalibration();
            cal.DecodeTempCalHexWords(GoodWords);
            // The line runs through (2200, 25.0) and (2400, 45.0), which is 0.1 °C per code, so
            // 2300 gives 25 + 100 × 0.1 = 35.0. The code 2100 lies below the first point and
            // extrapolates to 15.0.
            Assert.Equal(35.0, cal.TempCode2TempDegreesC(2300), 6);
            Assert.Equal(15.0, cal.TempCode2TempDegreesC(2100), 6);
            Assert.Equal(-1000.0, cal.TempCode2TempDegreesC(-1));

            // Equal codes leave no slope to interpolate along, and the expected answer is the
            // -1000 sentinel.
            cal.SetTempCal(2000, 1050, 2000, 1250);
            Assert.Equal(-1000.0, cal.TempCode2TempDegreesC(2000));
        }
    }

    public class SoilMoistureCalculationTests
    {
        /// <summary>
        /// In these Andy arrays byte 3 picks the reference resistor and bytes 5 and 7 give B. With
        /// B = 512, (1023/512 − 1) × 10000 ≈ 9980 ohm.
        /// </summary>
        private static readonly byte[] Andy = { 0x00, 0x00, 0x00, 0x03, 0x00, 0x02, 0x00, 0x00 }; // A = 10000, B = 512
        private static readonly byte[] Rocky = { 0xAA, 0x00, 0x00, 0x50, 0x43, 0x47, 0x00, 0xFF }; // 50000.0f

        private const BraviRenTag.FarsensModelType AndyType = BraviRenTag.FarsensModelType.Andy_RMeter;
        private const BraviRenTag.FarsensModelType RockyType = BraviRenTag.FarsensModelType.Rocky_RMeter_RM;

        [Fact]
        public void IsValidData_ChecksEachModelsMarkers()
        {
            Assert.True(SoilMoistureCalculation.IsValidData(Andy, AndyType));
            // For Andy data, byte 2 must be zero.
            Assert.False(SoilMoistureCalculation.IsValidData(new byte[] { 0, 0, 1, 3, 0, 2, 0, 0 }, AndyType));
            Assert.True(SoilMoistureCalculation.IsValidData(Rocky, RockyType));
            // Rocky accepts 0xFF or 0xEE as its last byte. A wrong first or last byte, an unknown
            // model or a seven-byte buffer is rejected.
            Assert.True(SoilMoistureCalculation.IsValidData(new byte[] { 0xAA, 0, 0, 0x50, 0x43, 0x47, 0, 0xEE }, RockyType));
            Assert.False(SoilMoistureCalculation.IsValidData(new byte[] { 0xAB, 0, 0, 0x50, 0x43, 0x47, 0, 0xFF }, RockyType));
            Assert.False(SoilMoistureCalculation.IsValidData(new byte[] { 0xAA, 0, 0, 0x50, 0x43, 0x47, 0, 0xFE }, RockyType));
            Assert.False(SoilMoistureCalculation.IsValidData(Andy, BraviRenTag.FarsensModelType.Farsens_Unknown));
            Assert.False(SoilMoistureCalculation.IsValidData(new byte[7], AndyType));
        }

        [Fact]
        public void Resistance_ForAndy_UsesTheReferenceCode()
        {
            long[] references = { 1000000, 100000, 10000, 1000, 250 };
            for (byte code = 1; code <= 5; code++)
            {
                byte[] data = { 0, 0, 0, code, 0, 0x02, 0, 0x00 };
                Assert.Equal((1023.0 / 512 - 1) * references[code - 1], SoilMoistureCalculation.Resistance(data, AndyType), 6);
            }
            // A reference code outside 1 to 5, or B = 0, gives -1, and the moisture level passes
            // that -1 through.
            Assert.Equal(-1, SoilMoistureCalculation.Resistance(new byte[] { 0, 0, 0, 6, 0, 2, 0, 0 }, AndyType));
            Assert.Equal(-1, SoilMoistureCalculation.Resistance(new byte[] { 0, 0, 0, 3, 0, 0, 0, 0 }, AndyType));
            Assert.Equal(-1, SoilMoistureCalculation.SoilMoistureLevel(new byte[] { 0, 0, 0, 3, 0, 0, 0, 0 }, AndyType));
        }

        [Fact]
        public void Resistance_ForRocky_IsTheFloatBetweenTheMarkers()
        {
            Assert.Equal(50000.0, SoilMoistureCalculation.Resistance(Rocky, RockyType));
            Assert.Equal(-1, SoilMoistureCalculation.Resistance(new byte[] { 0xAA, 0, 0, 0x50, 0x43, 0x47, 0, 0x00 }, RockyType));
        }

        [Fact]
        public void SoilMoistureLevel_MapsTheLogOfResistance_Clamped0To100()
        {
            // Level = (8 − log10 R) × 100 / 6, so 100 Mohm maps to 0 and 100 ohm maps to 100. For
            // example, 50000 ohm gives (8 − 4.699) × 16.67 ≈ 55.0.
            Assert.Equal((8 - Math.Log10((1023.0 / 512 - 1) * 10000)) * 100 / 6, SoilMoistureCalculation.SoilMoistureLevel(Andy, AndyType), 6);
            Assert.Equal((8 - Math.Log10(50000)) * 100 / 6, SoilMoistureCalculation.SoilMoistureLevel(Rocky, RockyType), 4);
            // Values past either end are clamped: about 1 Gohm would give a negative level and
            // about 6 ohm one above 100.
            Assert.Equal(0, SoilMoistureCalculation.SoilMoistureLevel(new byte[] { 0, 0, 0, 1, 0, 0, 0, 1 }, AndyType)); // about 1 Gohm
            Assert.Equal(100, SoilMoistureCalculation.SoilMoistureLevel(new byte[] { 0, 0, 0, 5, 0, 3, 0, 0xE8 }, AndyType)); // about 6 ohm
            Assert.Equal(100, SoilMoistureCalculation.SoilMoistureLevel(new byte[] { 0xAA, 0, 0, 0, 0x80, 0x3F, 0, 0xFF }, RockyType)); // 1 ohm
        }
    }

    public class ConversionTests
    {
        [Fact]
        public void HexStringConversion_OddLength_TakesTheLastDigitAlone()
        {
            // Digits pair from the left, so the trailing C of an odd-length string becomes its own
            // byte, 0x0C.
            Assert.Equal(new byte[] { 0xAB, 0x0C }, HexStringConversion.ToByteArray("ABC"));
            Assert.Equal(new byte[] { 0x00, 0x13, 0xFF }, HexStringConversion.ToByteArray("0013FF"));
        }

        [Fact]
        public void RadioPowerHandler_PortEntriesOverrideTheCommonPower()
        {
            RadioPowerHandler handler = new RadioPowerHandler();
            // Port 2 is set twice and the later value wins; port 3 was never set and falls back to
            // the common 3000.
            handler.SetRadioPower(3000);
            handler.SetRadioPower(2500, 2);
            handler.SetRadioPower(2000, 2);

            Assert.Equal((3000, 2000, 3000), (handler.GetRadioPower(), handler.GetRadioPower(2), handler.GetRadioPower(3)));
        }
    }
}
