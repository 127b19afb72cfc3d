using System;
using System.Collections.Generic;
using System.Linq;

namespace BriraVo
{
	//=============================================================
	//! This manages the collection of RF Micron tags that were found.
    //!
    //=============================================================
    public class TagManager
    {
        /// <summary>
        /// This is the container that holds the tags
        /// </summary>
        public List<BraviRenTag> tagList = new List<BraviRenTag>();

        /// <summary>
        /// Have we already seen S3 tags
        /// We keep track of this as an optimization so that no tags need to
        /// be look at if we already know that this is a brand new tag type.
        /// The user is only really going to have one tag type at a time.
        /// </summary>
        private bool haveS3Tags = false;

        /// <summary>
        /// Have we already seen S2 tags.  We keep track of this as an optimization 
        /// so that no tags need to be look at if we already know that this is a brand new tag type.
        /// The user is only really going to have one tag type at a time.
        /// </summary>
        private bool haveS2Tags = false;

        /// <summary>
        /// Have we already seen temp tags. We keep track of this as an optimization so that no tags 
        /// need to be look at if we already know that this is a brand new tag type.
        /// The user is only really going to have one tag type at a time.
        /// </summary>
        private bool haveTempTags = false;

        /// <summary>
        /// Finds a tag in the collection that has a
        /// matching EPC.
        /// </summary>
        /// <param name="epc">The eps to find.</param>
        /// <returns>The tag found.  Null if no tag found.</returns>
        private BraviRenTag GetMatchingTag(string epc)
        {
            // Matching is an exact, case-sensitive string comparison, so the same EPC in different
            // letter case is stored as two tags. If duplicates ever got into the list, only the
            // first one would be returned and updated.
            return tagList.FirstOrDefault(tag => tag.Epc == epc);
        }

        /// <summary>
        /// Tells whether the tag identified by the EPC has been found.
        /// </summary>
        /// <param name="epc">The EPC to to use for searching.</param>
        /// <returns>True if found.  False if not found.</returns>
        private bool IsTagAlreadyFound(string epc)
        {
            // Presence is judged by a full linear scan, so every update method costs at least two
            // scans of the list: one here and one for the later lookup.
            if (GetMatchingTag(epc) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tells whether all the tags that have samples have their model reported.
        /// </summary>
        /// <returns>True if all tags have model.  False otherwise.</returns>
        public bool AllTagsHaveModel()
        {
            // An empty list reports true, so a caller waiting on this returns at once when no tags
            // have been seen.
            bool all = true;
            foreach (BraviRenTag tag in tagList)
            {
                if(!tag.HasModel)
                {
                    all = false;
                    break;
                }
            }

            return all;
        }

        /// <summary>
        /// Checks to see whether all tags are calibrated for temp
        /// </summary>
        /// <returns>True if all tags are calbrated.  False otherwise.</returns>
        public bool AllTagsHaveTempCal()
        {
            // This starts as true so that a list with no temperature-capable tags, including an
            // empty one, counts as fully calibrated.
            bool all = true;

            // If we don't have any tags that support temp they we're done.  Don't wait around for temp
            // since we can't get it.
            if (HaveTempTags())
            {
                // Go through the tags.  If it support temp and if it doesn't have a calibration then return false.
                foreach (BraviRenTag tag in tagList)
                {
                    // Tags whose model cannot report temperature are skipped, so they never hold
                    // up calibration.
                    if (tag.ModelSupportsTemp && !tag.HasTempCal())
                    {
                        all = false;
                        break;
                    }
                }

            }

            return all;
        }

        /// <summary>
        /// Tells whether the tag list currently contains at least one model 
        /// 003 tag.
        /// </summary>
        /// <returns>True if have at least one.  False otherwise.</returns>
        public bool HaveS3Tags()
        {
            // The flag is sticky: once set it stays true until Reset, even if the list changes,
            // and later calls skip the scan.
            if (!haveS3Tags)
            {
                foreach (BraviRenTag tag in tagList)
                {
                    if (tag.ModelIsBraviRenS3)
                    {
                        haveS3Tags = true;
                        break;
                    }
                }
            }

            return haveS3Tags;
        }

        /// <summary>
        /// Tells whether the tag list currently contains at least one model 
        /// 002 tag.
        /// </summary>
        /// <returns>True if have at least one.  False otherwise.</returns>
        public bool HaveS2Tags()
        {
            // As with the S3 flag, this stays true once set and is cleared only by Reset.
            if (!haveS2Tags)
            {
                foreach (BraviRenTag tag in tagList)
                {
                    if (tag.ModelIsBraviRenS2)
                    {
                        haveS2Tags = true;
                        break;
                    }
                }
            }

            return haveS2Tags;
        }

        /// <summary>
        /// Tells whether the tag list currently contains at least one
        /// tag that supports a temperature sensor.
        /// </summary>
        /// <returns>True if have at least one.  False otherwise.</returns>
        public bool HaveTempTags()
        {
            // Only the S3 model property sets this flag, so S2 tags never count as temperature
            // tags here.
            if (!haveTempTags)
            {
                foreach (BraviRenTag tag in tagList)
                {
                    if (tag.ModelIsBraviRenS3)
                    {
                        haveTempTags = true;
                        break;
                    }
                }
            }

            return haveTempTags;
        }

        /// <summary>
        /// Clears the tags in the tag container and resets
        /// the contents of the class to it original values.
        /// </summary>
        public void Reset()
        {
            // The flags have to be cleared along with the list, otherwise the cached answers from
            // the previous set of tags would survive the reset.
            haveS2Tags = false;
            haveS3Tags = false;
            haveTempTags = false;
            if (tagList != null)
            {
                tagList.Clear();
            }

        }

        /// <summary>
        /// Tries to update the list of tags using the passed in EPC.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="epc">The EPC of the tag.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency that found the tag.</param>
        /// <param name="timeStamp">The time the tag was seen.</param>
        /// <param name="returnTagData">The tag data associated with the call.</param>
        /// <returns>True if data was updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithEpc(string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData=false, TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            // This is the only update method that adds an unseen tag without
            // forceCreateTagFromData. The other methods ignore an unknown EPC unless forced, so an
            // EPC read normally comes first.
            if (!IsTagAlreadyFound(epc))
            {
                // The tag isn't yet found - add it
                tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                if (tag != null)
                {
                    newTag = true;
                    // Record that we know this tag
                    tagList.Add(tag);
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // A tag that was already known is updated again only when forced. An ordinary
                // repeat read returns false and leaves returnTagData untouched.
                if (newTag || forceCreateTagFromData)
                {
                    // The last argument is true for an existing tag and false for a tag just
                    // created by this call.
                    gotUpdated = tag.AddEpc(antenna, frequency, timeStamp, !newTag);
                    if (returnTagData != null)
                    {
                        returnTagData.Epc = epc;
                        returnTagData.timeStamp = timeStamp;
                        returnTagData.antenna = antenna;
                        returnTagData.frequency = frequency;
                    }
                }
            }

            return gotUpdated;
        }

        /// <summary>
        /// Tries to update the list of tags using the passed in information.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="model">The model string.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency the tag was seen on.</param>
        /// <param name="timeStamp">The time that the tag was seen.</param>
        /// <param name="returnTagData">The tag data associated with the call.</param>
        /// <returns>True if data was updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithModel(String model, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData = null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            // Without forcing, a model for an EPC that has not been seen is dropped and the method
            // returns false.
            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {

                // A null, empty or whitespace-only model never overwrites a stored one, even when
                // forced.
                if (!string.IsNullOrWhiteSpace(model))
                {
                    // Only updated if there isn't a model yet or we are forcing this to be updated.
                    if (!tag.HasModel || forceCreateTagFromData)
                    {
                        gotUpdated = tag.AddModel(model, antenna, frequency, timeStamp, !newTag);
                        if (returnTagData != null)
                        {
                            returnTagData.Epc = epc;
                            returnTagData.timeStamp = timeStamp;
                            returnTagData.antenna = antenna;
                            returnTagData.frequency = frequency;
                        }
                    }
                }
            }

            return gotUpdated;
        }

        /// <summary>
        /// Tries to update the list of tags using the passed in information.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="temperature">The temp sample.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency the tag was seen on.</param>
        /// <param name="timeStamp">The time that the tag was seen.</param>
        /// <param name="returnTagData">The tag data associated with the call.</param>
        /// <returns>True if data was updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithTemperature(int temperature, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData = null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            // An unseen EPC is added here only when forced; otherwise the reading is discarded.
            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // Non-zero means that we have a valid reading
                if (temperature != 0)
                {
                    // A temperature of zero is treated as no reading, so the stored temperature
                    // and returnTagData are left unchanged and false is returned.
                    gotUpdated = tag.AddTempReading(temperature, antenna, frequency, timeStamp, !newTag);
                    if (returnTagData != null)
                    {
                        returnTagData.SetTemp(temperature, antenna, frequency, timeStamp);
                        returnTagData.Epc = epc;
                    }

                }
            }
            return gotUpdated;
        }

        /// <summary>
        /// Tries to update the list of tags using the passed in information.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="calibrationWords">The calibration words.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency the tag was seen on.</param>
        /// <param name="timeStamp">The time that the tag was seen.</param>
        /// <param name="returnTagData">The tag data associated with the call.</param>
        /// <returns>True if data was updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithTempCalibration(string calibrationWords, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false,TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            // Tags created from calibration data pass false as the last CreateTag argument, unlike
            // the other update paths.
            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, false);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }
            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // Only if the tag isn't already cal'd or we're force feeding
                if (!tag.HasTempCal() || forceCreateTagFromData)
                {
                    gotUpdated = tag.AddTempCal(calibrationWords, !newTag);
                    if (returnTagData != null)
                    {
                        returnTagData.Epc = epc;
                        returnTagData.timeStamp = timeStamp;
                        returnTagData.antenna = antenna;
                        returnTagData.frequency = frequency;
                    }
                }
                else
                {
                    // Tag has a calibration, we just want to return good from this call and not add a new
                    // calibration.
                    gotUpdated = true;
                }

            }

            return gotUpdated;
        }


        /// <summary>
        /// Tries to update the list of tags using the passed in information.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="code1">The code one calibration value.</param>
        /// <param name="temp1">The temp one calibration value.</param>
        /// <param name="code2">The code two calibration value.</param>
        /// <param name="temp2">The temp two calbiration value.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency the tag was seen on.</param>
        /// <param name="timeStamp">The time that the tag was seen.</param>
        /// <param name="returnTagData">The tag data associated with the call.</param>
        /// <returns>True if data was updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithTempCalibration(int code1, int temp1, int code2, int temp2, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            if (forceCreateTagFromData)
            {
                // This overload behaves like the calibration-words version but takes two code and
                // temperature pairs.
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, false);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // Only if the tag isn't already cal'd or we're force feeding
                if (!tag.HasTempCal() || forceCreateTagFromData)
                {
                    gotUpdated = tag.AddTempCal(code1, temp1, code2, temp2, !newTag);
                    if (returnTagData != null)
                    {
                        returnTagData.Epc = epc;
                        returnTagData.timeStamp = timeStamp;
                        returnTagData.antenna = antenna;
                        returnTagData.frequency = frequency;
                    }
                }
                else
                {
                    // Tag has a calibration, we just want to return good from this call and not add a new
                    // calibration.
                    gotUpdated = true;
                }

            }

            return gotUpdated;
        }


        /// <summary>
        /// Tries to update the list of tags using the passed in EPC.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="sensorCode">The code that is read out the tag's sensor.</param>
        /// <param name="rssiCode">The RSSI code that is the receive power that the tag saw.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency that found the tag.</param>
        /// <param name="timeStamp">The time the tag was seen.</param>
        /// <param name="returnTagData">Tag data that came back with call.</param>
        /// <returns>True if data updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithSensorAndRssiS2(int sensorCode, int rssiCode, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // Unlike the sensor-only path, this does not check the model, so an S2 reading is
                // added even to a tag already known as S3.
                gotUpdated = tag.AddSensorAndRssiReading(sensorCode, rssiCode, antenna, frequency,timeStamp,!newTag);
                if (returnTagData != null)
                {
                    returnTagData.SetSensorAndRssi(sensorCode, rssiCode, antenna, frequency, timeStamp);
                    returnTagData.Epc = epc;
                }
            }

            return gotUpdated;
        }

        /// <summary>
        /// Tries to update the list of tags using the passed in EPC.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="sensorCode">The code that is read out the tag's sensor.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency that found the tag.</param>
        /// <param name="timeStamp">The time the tag was seen.</param>
        /// <param name="returnTagData">Tag data that came back with call.</param>
        /// <returns>True if data updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithSensorOnlyS2(int sensorCode, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // Only update if the model is still undetermined or we already know it is an S2.
                // This is so that if the user switches to the wrong tag type while seeing stale packets from the old type
                // we don't incorrectly add this info to a tag we know to be something else.
                if(!tag.HasModel || tag.ModelIsBraviRenS2)
                {
                    gotUpdated = tag.AddSensorOnlyReading(sensorCode, antenna, frequency, timeStamp, !newTag);
                    if (returnTagData != null)
                    {
                        // -1 stands in for the RSSI value that this read did not supply.
                        returnTagData.SetSensorAndRssi(sensorCode,-1, antenna, frequency, timeStamp);
                        returnTagData.Epc = epc;
                    }
                }
            }

            return gotUpdated;
        }


        /// <summary>
        /// Tries to update the list of tags using the passed in EPC.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="rssiCode">The RSSI code that is the receive power that the tag saw.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency that found the tag.</param>
        /// <param name="timeStamp">The time the tag was seen.</param>
        /// <param name="returnTagData">Tag data that came back with call.</param>
        /// <returns>True if data updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithRssiOnlyS2(int rssiCode, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // There is no model check here, so the RSSI reading is added whatever model the
                // tag has.
                gotUpdated = tag.AddRssiOnlyReading(rssiCode, antenna, frequency,timeStamp,!newTag);
                if (returnTagData != null)
                {
                    // -1 stands in for the sensor value that this read did not supply.
                    returnTagData.SetSensorAndRssi(-1, rssiCode, antenna, frequency, timeStamp);
                    returnTagData.Epc = epc;
                }
            }

            return gotUpdated;
        }

        /// <summary>
        /// Tries to update the list of tags using the passed in EPC.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="sensorCode">The code that is read out the tag's sensor.</param>
        /// <param name="rssiCode">The RSSI code that is the receive power that the tag saw.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency that found the tag.</param>
        /// <param name="timeStamp">The time the tag was seen.</param>
        /// <param name="returnTagData">Tag data that came back with call.</param>
        /// <returns>True if data updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithSensorAndRssiS3(int sensorCode, int rssiCode, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // This is the same call as the S2 version; the two variants differ only by name.
                gotUpdated = tag.AddSensorAndRssiReading(sensorCode, rssiCode,  antenna,  frequency,  timeStamp, !newTag);
                if (returnTagData != null)
                {
                    returnTagData.SetSensorAndRssi(sensorCode, rssiCode, antenna, frequency, timeStamp);
                    returnTagData.Epc = epc;
                }
            }

            return gotUpdated;
        }

        /// <summary>
        /// Tries to update the list of tags using the passed in EPC.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="sensorCode">The code that is read out the tag's sensor.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency that found the tag.</param>
        /// <param name="timeStamp">The time the tag was seen.</param>
        /// <param name="returnTagData">Tag data that came back with call.</param>
        /// <returns>True if data updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithSensorOnlyS3(int sensorCode, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // Make sure we only update if it is a model that we can update
                if (!tag.HasModel || tag.ModelIsBraviRenS3)
                {
                    gotUpdated = tag.AddSensorOnlyReading(sensorCode, antenna, frequency, timeStamp, !newTag);
                    if (returnTagData != null)
                    {
                        // -1 marks the missing RSSI value.
                        returnTagData.SetSensorAndRssi(sensorCode, -1, antenna, frequency, timeStamp);
                        returnTagData.Epc = epc;
                    }
                }
            }

            return gotUpdated;
        }


        /// <summary>
        /// Tries to update the list of tags using the passed in EPC.  If the tag is already found, the
        /// data won't be updated.  Otherwise, data for this tag will be added to the list.
        /// </summary>
        /// <param name="rssiCode">The RSSI code that is the receive power that the tag saw.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency that found the tag.</param>
        /// <param name="timeStamp">The time the tag was seen.</param>
        /// <param name="returnTagData">Tag data that came back with call.</param>
        /// <returns>True if data updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithRssiOnlyS3(int rssiCode, string epc, int antenna, int frequency, DateTime timeStamp, bool forceCreateTagFromData = false, TagData returnTagData=null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;


            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // Add the reading
                gotUpdated = tag.AddRssiOnlyReading(rssiCode, antenna,  frequency,  timeStamp, !newTag);
                if (returnTagData != null)
                {
                    // -1 marks the missing sensor value.
                    returnTagData.SetSensorAndRssi(-1, rssiCode, antenna, frequency, timeStamp);
                    returnTagData.Epc = epc;
                }
            }
            return gotUpdated;
        }

        /// <summary>
        /// Updates the identified tag with the given Farsens data and other information.
        /// </summary>
        /// <param name="dataBytes">The Farsens data that we got from the tag.</param>
        /// <param name="antenna">The antenna that found the tag.</param>
        /// <param name="frequency">The frequency we were at when the tag was seen.</param>
        /// <param name="timeStamp">The time the tag was seen.</param>
        /// <returns>True if data updated successfully.  False otherwise.</returns>
        public bool UpdateTagWithFarsens(byte[] dataBytes, string epc, int antenna, int frequency, DateTime timeStamp, 
            bool forceCreateTagFromData = false, TagData returnTagData = null)
        {
            bool gotUpdated = false;
            BraviRenTag tag = null;
            bool newTag = false;

            if (forceCreateTagFromData)
            {
                if (!IsTagAlreadyFound(epc))
                {
                    // The tag isn't yet found - add it
                    tag = BraviRenTag.CreateTag(epc, antenna, frequency, timeStamp, true);
                    if (tag != null)
                    {
                        newTag = true;
                        // Record that we know this tag
                        tagList.Add(tag);
                    }
                }
            }

            // Get the tag to update
            tag = GetMatchingTag(epc);
            if (tag != null)
            {
                // Add the reading
                gotUpdated = tag.AddFarsensDataReading(dataBytes, antenna, frequency, timeStamp, !newTag);
                if (returnTagData != null)
                {
                    returnTagData.SetFarsensData(dataBytes, antenna, frequency, timeStamp);
                    returnTagData.Epc = epc;
                }
            }

            return gotUpdated;
        }

    }
}
