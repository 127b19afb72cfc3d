/*
 * Holds one tag read: its EPC plus any of three payloads (resistance bytes, sensor and RSSI codes,
 * or a temperature code). Each payload is stored by its own setter together with antenna,
 * frequency and time stamp, and is marked by its own flag. A setter never clears another payload's
 * flag, so repeated calls on one object can leave several flags set while antenna, frequency and
 * time stamp reflect only the latest call. The string properties format the values for display.
 */
using System;

namespace BriraVo
{
    public class TagData
    {
        
        public string Epc
        {
            get;
            set;
        }

        public bool IsFarsensResistanceData = false;
        public byte[] FarsensResistanceData
        {
            get;
            set;
        }

        public bool isRssiAndSensorData = false;
        public int rssiCode
        {
            get;
            set;
        }

        public string RssiCodeStr
        {
            get
            {
                // Negative codes display as an empty string; zero and above display as the number.
                if(rssiCode >= 0)
                {
                    return rssiCode.ToString();
                }
                return "";
            }
        }


        public int sensorCode
        {
            get;
            set;
        }

        public string SensorCodeStr
        {
            get
            {
                if (sensorCode >= 0)
                {
                    return sensorCode.ToString();
                }
                return "";
            }
        }


        public bool isTempData = false;
        public int tempCode
        {
            get;
            set;
        }

        public string TempCodeStr
        {
            get
            {
                // tempCode is compared against BraviRenTag.InvalidTempDegC rather than a sign
                // check.
                if (tempCode != BraviRenTag.InvalidTempDegC)
                {
                    return tempCode.ToString();
                }
                return "";
            }
        }

        public DateTime timeStamp;
        public string TimeStampUtc
        {
            get
            {
                // Formats timeStamp as stored, with no time-zone conversion and no zone suffix, to
                // millisecond precision.
                return timeStamp.ToString("yyyy-MM-ddTHH:mm:ss.fff");
            }
        }

        /// <summary>
        /// Antenna and frequency stay 0 until one of the setters runs.
        /// </summary>
        public int antenna = 0;
        public string AntennaStr
        {
            get
            {
                return antenna.ToString();
            }
        }

        public int frequency = 0;
        public string FrequencyStr
        {
            get
            {
                return frequency.ToString();
            }
        }

        #region ============================ Main Methods ========================

        public TagData ()
	    {

	    }

        /// <summary>
        /// The byte array is kept by reference, so later changes to the caller's array show here.
        /// </summary>
        public void SetFarsensData(byte[] setFarsensData, int setAntenna, int setFrequency, DateTime setTimeStamp)
        {
            frequency = setFrequency;
            antenna = setAntenna;
            timeStamp = setTimeStamp;
            FarsensResistanceData = setFarsensData;
            IsFarsensResistanceData = true;
        }

        public void SetSensorAndRssi(int setSensorCode, int setRssiCode, int setAntenna, int setFrequency, DateTime setTimeStamp)
        {
            frequency = setFrequency;
            antenna = setAntenna;
            timeStamp = setTimeStamp;
            sensorCode = setSensorCode;
            rssiCode = setRssiCode;
            isRssiAndSensorData = true;
        }

        public void SetTemp(int setTempCode, int setAntenna, int setFrequency, DateTime setTimeStamp)
        {
            frequency = setFrequency;
            antenna = setAntenna;
            timeStamp = setTimeStamp;
            tempCode = setTempCode;
            isTempData = true;
        }

        #endregion
    }
}
