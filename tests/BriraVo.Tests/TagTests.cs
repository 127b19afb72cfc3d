/*
 * Checks how TagManager builds and updates BraviRenTag entries from single reader results. It
 * covers model names and kinds, read counts per update cycle, range checks on sensor, RSSI and
 * temperature codes, dropping reads of unseen tags, keeping a valid calibration, and the
 * temperature text for each state. The Tag helper adds a tag with an EPC read first, because other
 * updates ignore tags not yet in the list.
 */
using System;
using System.Linq;
using Xunit;

namespace BriraVo.Tests
{
    public class TagTests
    {
        private const string CalWords = "687B 8988 352C 1388"; // valid: 2200 -> 25.0 °C, 2400 -> 45.0 °C
        private static readonly DateTime Now = new DateTime(2026, 12, 14, 8, 0, 0, DateTimeKind.Utc);
        private readonly TagManager manager = new TagManager();

        private BraviRenTag Tag(string epc, string model = null)
        {
            manager.UpdateTagWithEpc(epc, 1, 915000, Now);
            if (model != null)
            {
                manager.UpdateTagWithModel(model, epc, 1, 915000, Now);
            }
            return manager.tagList.Single(t => t.Epc == epc);
        }

        [Fact]
        public void Models_GiveNamesAndKinds()
        {
            BraviRenTag s2 = Tag("E2824022000000000000A101", "4022");
            BraviRenTag s3 = Tag("E2824032000000000000B202", "4031");
            BraviRenTag andy = Tag("000000A93C0013000000D404", "3412");
            BraviRenTag rocky = Tag("000000A93C0000000003E505");
            BraviRenTag farsens = Tag("000000A93C0099000000F707");
            BraviRenTag other = Tag("300833B2DDD9014000000000", "1234");

            Assert.Equal(new[] { "Magnus S2 (4022)", "Magnus S3 (4031)", "Farsens ANDY RMETER", "Farsens ROCKY RMETER-RM", "Farsens (unknown)", "1234" },
                new[] { s2, s3, andy, rocky, farsens, other }.Select(t => t.ModelWithName));
            // S2 supports a sensor code but not temperature; S3 supports both.
            Assert.Equal((true, false, true, false), (s2.ModelIsBraviRenS2, s2.ModelIsBraviRenS3, s2.ModelSupportsSensorCode, s2.ModelSupportsTemp));
            Assert.Equal((false, true, true, true), (s3.ModelIsBraviRenS2, s3.ModelIsBraviRenS3, s3.ModelSupportsSensorCode, s3.ModelSupportsTemp));
            Assert.Equal(new[] { BraviRenTag.FarsensModelType.Andy_RMeter, BraviRenTag.FarsensModelType.Rocky_RMeter_RM, BraviRenTag.FarsensModelType.Farsens_Unknown, BraviRenTag.FarsensModelType.Farsens_NotValid },
                new[] { andy, rocky, farsens, other }.Select(t => t.GetFarsensModelType));
            // A model the code doesn't know is shown as its bare code and counts as neither
            // BraviRen nor Farsens.
            Assert.Equal((false, false, false), (other.ModelIsBraviRen, other.ModelSupportsSensorCode, other.ModelIsFarsens));
            Assert.True(manager.HaveS2Tags() && manager.HaveS3Tags() && manager.HaveTempTags());
        }

        [Fact]
        public void ReadCount_GrowsOncePerCategoryPerUpdateCycle()
        {
            BraviRenTag tag = Tag("E2824032000000000000B202", "4031");
            Assert.Equal(1, tag.Count);

            // The final true starts a new update cycle; this EPC read and the two S3 readings
            // after it together raise Count by one.
            manager.UpdateTagWithEpc(tag.Epc, 1, 915000, Now, true);
            manager.UpdateTagWithSensorAndRssiS3(300, 10, tag.Epc, 1, 915000, Now);
            manager.UpdateTagWithSensorAndRssiS3(301, 11, tag.Epc, 1, 915000, Now);
            Assert.Equal(2, tag.Count);
            // The call with true reports the flag and leaves it cleared, as the next call returns
            // false.
            Assert.True(tag.IsUpdatedSensorCode(true));
            Assert.False(tag.IsUpdatedSensorCode());

            manager.UpdateTagWithSensorAndRssiS3(302, 12, tag.Epc, 1, 915000, Now);
            Assert.True(tag.IsUpdated(true));
            Assert.False(tag.IsUpdated());
            manager.UpdateTagWithEpc(tag.Epc, 1, 915000, Now, true);
            manager.UpdateTagWithTemperature(2300, tag.Epc, 1, 915000, Now);
            // The sensor code shown is the last one read, 302.
            Assert.Equal(5, tag.Count);
            Assert.Equal("302", tag.SensorCode);
        }

        [Fact]
        public void Readings_OutsideTheCodeThresholds_AreDropped()
        {
            BraviRenTag tag = Tag("E2824032000000000000B202", "4031");

            // RSSI codes 0 and 32 are refused while 1 and 31 are kept.
            Assert.False(tag.AddSensorAndRssiReading(300, 0, 1, 915000, Now));
            Assert.False(tag.AddRssiOnlyReading(32, 1, 915000, Now));
            Assert.True(tag.AddSensorAndRssiReading(300, 31, 1, 915000, Now));
            Assert.True(tag.AddRssiOnlyReading(1, 1, 915000, Now));
            // After an RSSI-only reading there is no sensor code to show, so SensorCode is empty.
            Assert.Equal(("1", ""), (tag.RssiCode, tag.SensorCode));

            // Temperature codes 1499 and 3501 are dropped and 1500 is kept; a code of 0 sent
            // through the manager is dropped too.
            Assert.False(tag.AddTempReading(1499, 1, 915000, Now));
            Assert.False(tag.AddTempReading(3501, 1, 915000, Now));
            Assert.True(tag.AddTempReading(1500, 1, 915000, Now));
            Assert.Equal("1500", tag.TempCode);
            Assert.False(manager.UpdateTagWithTemperature(0, tag.Epc, 1, 915000, Now));
        }

        [Fact]
        public void Readings_ForUnseenTags_AreDroppedUnlessForced()
        {
            const string epc = "E2824032000000000000B202";
            // Without the force flag, updates for an EPC not in the list return false and add
            // nothing.
            Assert.False(manager.UpdateTagWithModel("4031", epc, 1, 915000, Now));
            Assert.False(manager.UpdateTagWithTemperature(2300, epc, 1, 915000, Now));
            Assert.False(manager.UpdateTagWithSensorOnlyS3(300, epc, 1, 915000, Now));
            Assert.Empty(manager.tagList);

            TagData returned = new TagData();
            // Forced, the update adds the tag and fills the passed TagData with the reading,
            // marked as temperature data.
            Assert.True(manager.UpdateTagWithTemperature(2300, epc, 2, 916000, Now, true, returned));
            Assert.Equal((epc, 2300, 2, 916000, true), (returned.Epc, returned.tempCode, returned.antenna, returned.frequency, returned.isTempData));
            Assert.Equal(epc, manager.tagList.Single().Epc);
            // UpdateTagWithEpc returns false for a tag that is already listed.
            Assert.False(manager.UpdateTagWithEpc(epc, 1, 915000, Now));
        }

        [Fact]
        public void Calibration_IsKeptOnceValid_UnlessForced()
        {
            BraviRenTag tag = Tag("E2824032000000000000B202", "4031");

            // Words that don't decode as a valid calibration are refused while the tag has none.
            Assert.False(manager.UpdateTagWithTempCalibration("0000 0000 0000 0000", tag.Epc, 1, 915000, Now));
            Assert.True(manager.UpdateTagWithTempCalibration(CalWords, tag.Epc, 1, 915000, Now));
            // Once a valid calibration is stored, a later invalid one returns true without
            // replacing it, so HasTempCal stays true.
            Assert.True(manager.UpdateTagWithTempCalibration("0000 0000 0000 0000", tag.Epc, 1, 915000, Now));
            Assert.True(tag.HasTempCal());
            Assert.True(manager.AllTagsHaveTempCal());

            // With force, the invalid words replace the stored calibration, the call returns
            // false, and the tag no longer has one.
            Assert.False(manager.UpdateTagWithTempCalibration("0000 0000 0000 0000", tag.Epc, 1, 915000, Now, true));
            Assert.False(tag.HasTempCal());
            Assert.False(manager.AllTagsHaveTempCal());
        }

        [Fact]
        public void TemperatureText_TellsWhatIsMissing()
        {
            BraviRenTag noModel = Tag("E2824032000000000000C303");
            BraviRenTag s2 = Tag("E2824022000000000000A101", "4022");
            BraviRenTag s3 = Tag("E2824032000000000000B202", "4031");
            // With no model the text is empty, S2 shows NA as it has no temperature, and S3 names
            // what it still lacks.
            Assert.Equal(("", "NA", "<need cal data>"), (noModel.TempDegC, s2.TempDegC, s3.TempDegC));
            Assert.Equal(("", "NA", "<need temp data>"), (noModel.TempCode, s2.TempCode, s3.TempCode));

            manager.UpdateTagWithTempCalibration(CalWords, s3.Epc, 1, 915000, Now);
            Assert.Equal("<need temp data>", s3.TempDegC);
            manager.UpdateTagWithTemperature(2300, s3.Epc, 1, 915000, Now);
            // Code 2300 with the 2200/2400 calibration interpolates to 35.0, shown with two
            // decimals.
            Assert.Equal(("35.00", 35.0), (s3.TempDegC, Math.Round(s3.TempDegCDouble, 6)));
            // Where no temperature exists, the numeric value is the InvalidTempDegC constant.
            Assert.Equal(BraviRenTag.InvalidTempDegC, s2.TempDegCDouble);
        }
    }
}
