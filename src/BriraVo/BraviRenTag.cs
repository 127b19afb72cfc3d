/*
 * Keeps the latest known state of one tag, keyed by its EPC string. That state is the EPC or model
 * read with its antenna, frequency and time, a temperature calibration, and at most the newest
 * sensor/RSSI, temperature-code and Farsens byte reading. Add methods check input against static
 * thresholds or SoilMoistureCalculation, replace the stored reading, raise the matching update
 * flag, and bump the read count once per flag cycle; IsUpdated and ClearUpdated let a caller poll
 * and reset those flags. Getters derive display values on demand from the newest entry, the model
 * prefix or the EPC prefix, and fall back to -1, InvalidTempDegC, empty strings or the static
 * message strings when data is missing. Create instances through CreateTag, because it is the only
 * place the EPC is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace BriraVo
{
    /// <summary>
    /// A tag built with new instead of CreateTag keeps an empty EPC, so it never matches the
    /// modelFarsens prefix.
    /// </summary>
    public class BraviRenTag
    {
        #region TagDataUpdated
        /// <summary>
        /// These are four independent dirty flags, one per kind of input: temperature code,
        /// sensor/RSSI code, Farsens bytes, and general (EPC, model or calibration). Besides
        /// signalling change to a poller, each flag gates tagReadCount. An Add method increments
        /// the count only while its own flag is false, so repeated reads of the same kind between
        /// two clears count once.
        /// </summary>
        private bool isUpdatedTemp = false;
        private bool isUpdatedSensorCode = false;
        private bool isUpdatedFarsensData = false;
        private bool isUpdatedGeneral = false;
        /// <summary>
        /// Captures the OR of all four flags before the optional clear, so the caller sees the
        /// state on entry. Passing true makes this a read-and-reset, the same as calling
        /// ClearUpdated afterwards.
        /// </summary>
        public bool IsUpdated( bool clearCurrentUpdatedState = false )
        {
            bool returnVal = isUpdatedTemp ||
                             isUpdatedSensorCode ||
                             isUpdatedGeneral ||
                             isUpdatedFarsensData;
            // Clearing here re-arms counting for every kind of reading, exactly as ClearUpdated
            // does.
            if( clearCurrentUpdatedState == true )
            {
                isUpdatedTemp = false;
                isUpdatedSensorCode = false;
                isUpdatedFarsensData = false;
                isUpdatedGeneral = false;
            }

            return returnVal;
        }
        /// <summary>
        /// Reads and optionally clears only the temperature flag, leaving the other flags and their
        /// counting gates untouched.
        /// </summary>
        public bool IsUpdatedTemp( bool clearCurrentUpdatedState = false )
        {
            bool returnVal = isUpdatedTemp;
            if( clearCurrentUpdatedState == true )
            {
                isUpdatedTemp = false;
            }

            return returnVal;
        }
        /// <summary>
        /// Sensor/RSSI flag, which is shared by sensor-only, RSSI-only and combined readings.
        /// </summary>
        public bool IsUpdatedSensorCode( bool clearCurrentUpdatedState = false )
        {
            bool returnVal = isUpdatedSensorCode;
            if( clearCurrentUpdatedState == true )
            {
                isUpdatedSensorCode = false;
            }

            return returnVal;
        }
        /// <summary>
        /// There is no matching getter for the general flag; only IsUpdated and ClearUpdated read
        /// or reset it.
        /// </summary>
        public bool IsUpdatedFarsensData( bool clearCurrentUpdatedState = false )
        {
            bool returnVal = isUpdatedFarsensData;
            if( clearCurrentUpdatedState == true )
            {
                isUpdatedFarsensData = false;
            }

            return returnVal;
        }

        /// <summary>
        /// Resets all four flags, which re-arms counting. Example: after CreateTag the count is 1
        /// and the general flag is set. A following AddEpc adds nothing; after ClearUpdated, the
        /// next AddEpc makes the count 2.
        /// </summary>
        public void ClearUpdated()
        {
            isUpdatedTemp = false;
            isUpdatedSensorCode = false;
            isUpdatedFarsensData = false;
            isUpdatedGeneral = false;
        }

        #endregion TagDataUpdated

        #region TagFields

        /// <summary>
        /// Each list is trimmed to maxTagDataReadings before a new entry is added at the end, with
        /// the oldest at index 0. LastOrDefault therefore yields the newest entry, which is what
        /// every getter reads.
        /// </summary>
        private List<TagData> sensorRssiCodeData = new List<TagData>();
        private List<TagData> tempCodeData = new List<TagData>();
        private List<TagData> farsensResistanceData = new List<TagData>();

        /// <summary>
        /// Starts as an empty string rather than null, so the prefix comparisons in ModelIsFarsens
        /// and GetFarsensModelType can run on a tag that has no EPC yet.
        /// </summary>
        private string epc = "";
        /// <summary>
        /// Stays null until AddModel. Instance model checks first test HasModel, DoesTagHaveModel
        /// or null; with no model, the Min and Max helpers return -1.
        /// </summary>
        private string model;
        /// <summary>
        /// Antenna, frequency and time of the latest EPC or model read. CreateTag, AddEpc and
        /// AddModel overwrite them in call order without comparing timestamps. Antenna, Frequency
        /// and TimeStamp use them as the baseline that newer readings override.
        /// </summary>
        private int modelAntenna;
        private int modelFreq;
        private DateTime modelTimeStamp;
        /// <summary>
        /// Grows by at most one per kind of reading between flag clears, and is never reset by this
        /// class.
        /// </summary>
        private int tagReadCount = 0;
        /// <summary>
        /// Every use checks CRCValid. Until an AddTempCal call leaves a valid CRC, calibration
        /// getters return -1 and temperature strings report needCalDataMsg.
        /// </summary>
        private TemperatureCalibration tempCal = new TemperatureCalibration();
        public int Index { get; set; }
        public string Model { get { return model; } }
        /// <summary>
        /// An EPC matching the modelFarsens prefix gets one of the three Farsens names, whatever
        /// the model. Otherwise a model starting with modelGen2 or modelGen3 gets that generation's
        /// name with the full model in parentheses. Any other model, including null, is returned
        /// unchanged.
        /// </summary>
        public string ModelWithName
        {
            get
            {
                string name = model;
                if( ModelIsFarsens == true )
                {
                    // The sub-type code is read from the EPC at offset 10, right after the
                    // 10-character prefix. string.Compare with a length compares only that many
                    // characters: 4 for the Andy code and 10 for the Rocky code.
                    if( string.Compare( epc, modelFarsensAndyIndex, modelFarsensAndy_RMeter, 0, modelFarsensAndy_RMeter.Length ) == 0 )
                    {
                        name = modelFarsensAndyRMeterName;
                    }
                    else if( string.Compare( epc, modelFarsensRockyIndex, modelFarsensRocky_RMeter_RM, 0, modelFarsensRocky_RMeter_RM.Length ) == 0 )
                    {
                        name = modelFarsensRockyRMeterRMName;
                    }
                    else
                    {
                        name = modelFarsensUnknownName;
                    }
                }
                else if( string.IsNullOrWhiteSpace( model ) == false )
                {
                    // Only the first modelGen2.Length characters of model are compared, so any
                    // longer model beginning with them qualifies.
                    if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
                    {
                        name = modelGen2Name + " (" + model + ")";
                    }
                    else if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
                    {
                        name = modelGen3Name + " (" + model + ")";
                    }
                }

                return name;
            }
        }
        /// <summary>
        /// True for any non-whitespace model; model-specific getters call this before comparing
        /// prefixes.
        /// </summary>
        public bool HasModel
        {
            get
            {
                bool returnVal = false;
                if( string.IsNullOrWhiteSpace( model ) == false )
                {
                    returnVal = true;
                }
                return returnVal;
            }
        }
        /// <summary>
        /// Compares the first modelFarsens.Length characters of the EPC with modelFarsens. An EPC
        /// shorter than the prefix sorts differently, compares unequal, and is not treated as
        /// Farsens.
        /// </summary>
        public bool ModelIsFarsens 
        {
            get
            {
                bool returnVal = false;
                if( string.Compare( epc, modelFarsensIndex, modelFarsens, 0, modelFarsens.Length ) == 0 )
                {
                    returnVal = true;
                }
                return returnVal;
            }
        }
        /// <summary>
        /// Farsens_NotValid means the EPC lacks the modelFarsens prefix. Farsens_Unknown means it
        /// has the prefix but neither sub-type code matches.
        /// </summary>
        public enum FarsensModelType { Farsens_NotValid = 0, Farsens_Unknown, Andy_RMeter, Rocky_RMeter_RM };
        /// <summary>
        /// Makes the same decision as the Farsens branch of ModelWithName, as an enum.
        /// AddFarsensDataReading and the resistance and moisture helpers pass this value to
        /// SoilMoistureCalculation, so the EPC decides how byte data is validated and converted.
        /// </summary>
        public FarsensModelType GetFarsensModelType
        {
            get
            {
                FarsensModelType type = FarsensModelType.Farsens_NotValid;
                if( ModelIsFarsens == true )
                {
                    if( string.Compare( epc, modelFarsensAndyIndex, modelFarsensAndy_RMeter, 0, modelFarsensAndy_RMeter.Length ) == 0 )
                    {
                        type = FarsensModelType.Andy_RMeter;
                    }
                    else if( string.Compare( epc, modelFarsensRockyIndex, modelFarsensRocky_RMeter_RM, 0, modelFarsensRocky_RMeter_RM.Length ) == 0 )
                    {
                        type = FarsensModelType.Rocky_RMeter_RM;
                    }
                    else
                    {
                        type = FarsensModelType.Farsens_Unknown;
                    }
                }
                return type;
            }
        }
        /// <summary>
        /// Maps the enum to the static display names. Farsens_NotValid has no case, so it leaves
        /// the empty string.
        /// </summary>
        public string GetFarsensModelTypeName
        {
            get
            {
                string name = "";
                switch( GetFarsensModelType )
                {
                    case FarsensModelType.Andy_RMeter:
                    {
                        name = modelFarsensAndyRMeterName;
                        break;
                    }
                    case FarsensModelType.Rocky_RMeter_RM:
                    {
                        name = modelFarsensRockyRMeterRMName;
                        break;
                    }
                    case FarsensModelType.Farsens_Unknown:
                    {
                        name = modelFarsensUnknownName;
                        break;
                    }
                }

                return name;
            }
        }

        /// <summary>
        /// Only modelGen3 models report temperature support. modelGen2 is accepted for sensor codes
        /// but not here.
        /// </summary>
        public bool ModelSupportsTemp
        {
            get
            {
                if( HasModel == true )
                {
                    if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Static form for a model string not attached to a tag; it checks only the modelGen3
        /// prefix.
        /// </summary>
        public static bool SupportsTempFromModel( string model )
        {
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0  )
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// True for either generation prefix.
        /// </summary>
        public bool ModelSupportsSensorCode
        {
            get
            {
                if( HasModel == true )
                {
                    if( ( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 ) ||
                        ( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 ) )
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Static counterpart of ModelSupportsSensorCode that takes the model string directly.
        /// </summary>
        public static bool SupportsSensorCodeFromModel( string model )
        {
            if( ( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 ) ||
                ( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 ) )
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Requires model to be at least as long as modelGen2 before comparing the prefix. A null
        /// or shorter model returns false without reaching string.Compare.
        /// </summary>
        public static bool IsModelBraviRenS2( string model )
        {
            bool returnVal = false;
            if( ( model != null ) && ( model.Length >= modelGen2.Length ) )
            {
                if( string.Compare( modelGen2, 0, model, 0, modelGen2.Length ) == 0 )
                {
                    returnVal = true;
                }
            }
            return returnVal;
        }
        /// <summary>
        /// Checks the stored model; null or whitespace models return false through HasModel.
        /// </summary>
        public bool ModelIsBraviRenS2
        {
            get
            {
                if( HasModel == true )
                {
                    if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Same length-guarded prefix test as IsModelBraviRenS2, applied to modelGen3.
        /// </summary>
        public static bool IsModelBraviRenS3( string model )
        {
            bool returnVal = false;
            if( ( model != null ) && ( model.Length >= modelGen3.Length ) )
            {
                if( string.Compare( modelGen3, 0, model, 0, modelGen3.Length ) == 0 )
                {
                    returnVal = true;
                }
            }
            return returnVal;
        }
        public bool ModelIsBraviRenS3
        {
            get
            {
                if( HasModel == true )
                {
                    if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Any model with either generation prefix. This depends only on the model, while
        /// ModelIsFarsens depends only on the EPC, so both can be true at once.
        /// </summary>
        public bool ModelIsBraviRen
        {
            get
            {
                if( HasModel == true )
                {
                    if( ( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 ) ||
                        ( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 ) )
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string Epc
        {
            get
            {
                return epc;
            }
        }
        /// <summary>
        /// Display form of the EPC, built by MakeShortEpc.
        /// </summary>
        public string ShortEpc
        {
            get
            {
                return MakeShortEpc( epc );
            }
        }
        /// <summary>
        /// Keeps the last four characters behind "..." when the EPC is longer than four. For
        /// example, an 8-character EPC ending in EF12 becomes ...EF12. A 4-character EPC is
        /// returned whole, and null becomes the empty string.
        /// </summary>
        public static string MakeShortEpc( string currentEpc )
        {
            if( currentEpc == null )
            {
                return "";
            }

            string shortEpc;
            if( currentEpc.Length > 4 )
            {
                shortEpc = "..." + currentEpc.Substring( currentEpc.Length - 4 );
            }
            else
            {
                shortEpc = currentEpc;
            }
            return shortEpc;
        }

        /// <summary>
        /// Model matching throughout the class compares only the first Length characters of these
        /// prefixes against the model string.
        /// </summary>
        private static string modelGen2 = "402";
        private static string modelGen3 = "403";
        private static string modelGen2Name = "Magnus S2";
        private static string modelGen3Name = "Magnus S3";
        /// <summary>
        /// Public copy of modelGen3, taken when the type initializes. Static initializers run in
        /// textual order, so this must stay below modelGen3 or it would copy null. Assigning to it
        /// later does not change the private value used for matching.
        /// </summary>
        public static string ModelGen3 = modelGen3;

        /// <summary>
        /// EPC prefix and offsets used to recognize Farsens tags and their sub-type. Both sub-type
        /// codes start at offset 10, directly after the 10-character prefix.
        /// </summary>
        private static string modelFarsens = "000000A93C";
        private static int modelFarsensIndex = 0;
        private static string modelFarsensAndy_RMeter = "0013";
        private static int modelFarsensAndyIndex = 10;
        private static string modelFarsensRocky_RMeter_RM = "0000000003";
        private static int modelFarsensRockyIndex = 10;

        private static string modelFarsensAndyRMeterName = "Farsens ANDY RMETER";
        private static string modelFarsensRockyRMeterRMName = "Farsens ROCKY RMETER-RM";
        private static string modelFarsensUnknownName = "Farsens (unknown)";


        /// <summary>
        /// Per-generation RSSI ranges reported by the Min and Max helpers. They are separate from
        /// minRssiThreshold and maxRssiThreshold, which are what actually filter incoming readings.
        /// </summary>
        private static int modelGen2RssiCodeMin = 0;
        private static int modelGen2RssiCodeMax = 31;
        private static int modelGen3RssiCodeMin = 0;
        private static int modelGen3RssiCodeMax = 31;
        /// <summary>
        /// Checks modelGen3 before modelGen2 and returns -1 for a null or unrecognized model.
        /// </summary>
        public static int RssiCodeMinFromModel( string model )
        {
            int returnVal = -1;
            if( model == null )
            {
                return returnVal;
            }
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
            {
                returnVal = modelGen3RssiCodeMin;
            }
            else if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
            {
                returnVal = modelGen2RssiCodeMin;
            }
            return returnVal;
        }
        /// <summary>
        /// Same lookup against the tag's own model. The Max and sensor-code variants below follow
        /// the same order: null, modelGen3, modelGen2, then -1.
        /// </summary>
        public int RssiCodeMin()
        {
            int returnVal = -1;
            if( model == null )
            {
                return returnVal;
            }
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
            {
                returnVal = modelGen3RssiCodeMin;
            }
            else if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
            {
                returnVal = modelGen2RssiCodeMin;
            }
            return returnVal;
        }
        public static int RssiCodeMaxFromModel( string model )
        {
            int returnVal = -1;
            if( model == null )
            {
                return returnVal;
            }
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
            {
                returnVal = modelGen3RssiCodeMax;
            }
            else if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
            {
                returnVal = modelGen2RssiCodeMax;
            }
            return returnVal;
        }
        public int RssiCodeMax()
        {
            int returnVal = -1;
            if( model == null )
            {
                return returnVal;
            }
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
            {
                returnVal = modelGen3RssiCodeMax;
            }
            else if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
            {
                returnVal = modelGen2RssiCodeMax;
            }
            return returnVal;
        }
        /// <summary>
        /// RSSI from the newest sensor/RSSI entry. Returns -1 when the list is empty or that entry
        /// is not flagged as sensor data. AddSensorOnlyReading passes -1 as the RSSI for its entry.
        /// </summary>
        public int RssiCodeInt
        {
            get
            {
                if( sensorRssiCodeData.Count > 0 )
                {
                    TagData last = sensorRssiCodeData.LastOrDefault();
                    if( ( last != null ) &&
                        ( last.isRssiAndSensorData == true ) )
                    {
                        return last.rssiCode;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Any negative value becomes the empty string, so a missing RSSI shows as blank text.
        /// </summary>
        public string RssiCode
        {
            get
            {
                int rssiCode = RssiCodeInt;
                if( rssiCode >= 0 )
                {
                    return rssiCode.ToString();
                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Sensor code ranges are 0..511 for modelGen3 and 0..31 for modelGen2. Sensor codes are
        /// not range-checked when added; only RSSI and temperature codes are.
        /// </summary>
        private static int modelGen2SensorCodeMin = 0;
        private static int modelGen2SensorCodeMax = 31;
        private static int modelGen3SensorCodeMin = 0;
        private static int modelGen3SensorCodeMax = 511;
        public static int SensorCodeMinFromModel( string model )
        {
            int returnVal = -1;
            if( model == null )
            {
                return returnVal;
            }
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
            {
                returnVal = modelGen3SensorCodeMin;
            }
            else if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
            {
                returnVal = modelGen2SensorCodeMin;
            }
            return returnVal;
        }
        public int SensorCodeMin()
        {
            int returnVal = -1;
            if( model == null )
            {
                return returnVal;
            }
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
            {
                returnVal = modelGen3SensorCodeMin;
            }
            else if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
            {
                returnVal = modelGen2SensorCodeMin;
            }
            return returnVal;
        }
        public static int SensorCodeMaxFromModel( string model )
        {
            int returnVal = -1;
            if( model == null )
            {
                return returnVal;
            }
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
            {
                returnVal = modelGen3SensorCodeMax;
            }
            else if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
            {
                returnVal = modelGen2SensorCodeMax;
            }
            return returnVal;
        }
        public int SensorCodeMax()
        {
            int returnVal = -1;
            if( model == null )
            {
                return returnVal;
            }
            if( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 )
            {
                returnVal = modelGen3SensorCodeMax;
            }
            else if( string.Compare( model, 0, modelGen2, 0, modelGen2.Length ) == 0 )
            {
                returnVal = modelGen2SensorCodeMax;
            }
            return returnVal;
        }
        /// <summary>
        /// Reads the same newest entry as RssiCodeInt. Because only one entry is kept, an RSSI-only
        /// reading replaces the previous sensor code; its entry carries the -1 that
        /// AddRssiOnlyReading passes.
        /// </summary>
        public int SensorCodeInt
        {
            get
            {
                if( sensorRssiCodeData.Count > 0 )
                {
                    TagData last = sensorRssiCodeData.LastOrDefault();
                    if( ( last != null ) &&
                        ( last.isRssiAndSensorData == true ) )
                    {
                        return last.sensorCode;
                    }
                }
                return -1;
            }
        }
        public string SensorCode
        {
            get
            {
                int sensorCode = SensorCodeInt;
                if( sensorCode >= 0 )
                {
                    return sensorCode.ToString();
                }
                else
                {
                    return "";
                }
            }

        }

        /// <summary>
        /// Calibration values are exposed only once the calibration CRC is valid. -1 is the "not
        /// available" sentinel, which the Str variants turn into an empty string.
        /// </summary>
        public double TempCalTemp1Num
        {
            get
            {
                if( tempCal.CRCValid == true )
                {
                    return tempCal.Temp1;
                }
                else
                {
                    return -1;
                }
            }
        }
        /// <summary>
        /// Plain ToString uses the current culture, unlike the temperature strings, which use
        /// InvariantCulture.
        /// </summary>
        public string TempCalTemp1Str
        {
            get
            {
                double tempCalTemp1 = TempCalTemp1Num;
                if( tempCalTemp1 == -1 )
                {
                    return "";
                }
                else
                {
                    return tempCalTemp1.ToString();
                }
            }
        }
        /// <summary>
        /// Same CRC gate and -1 sentinel as TempCalTemp1Num.
        /// </summary>
        public double TempCalTemp2Num
        {
            get
            {
                if( tempCal.CRCValid == true )
                {
                    return tempCal.Temp2;
                }
                else
                {
                    return -1;
                }
            }
        }
        public string TempCalTemp2Str
        {
            get
            {
                double tempCalTemp2 = TempCalTemp2Num;
                if( tempCalTemp2 == -1 )
                {
                    return "";
                }
                else
                {
                    return tempCalTemp2.ToString();
                }
            }
        }
        /// <summary>
        /// The calibration code points follow the same CRC gate and -1 sentinel as the
        /// temperatures.
        /// </summary>
        public double TempCalCode1Num
        {
            get
            {
                if( tempCal.CRCValid == true )
                {
                    return tempCal.Code1;
                }
                else
                {
                    return -1;
                }
            }
        }
        public string TempCalCode1Str
        {
            get
            {
                double tempCalCode1 = TempCalCode1Num;
                if( tempCalCode1 == -1 )
                {
                    return "";
                }
                else
                {
                    return tempCalCode1.ToString();
                }
            }
        }
        /// <summary>
        /// Second code point, under the same rule.
        /// </summary>
        public double TempCalCode2Num
        {
            get
            {
                if( tempCal.CRCValid == true )
                {
                    return tempCal.Code2;
                }
                else
                {
                    return -1;
                }
            }
        }
        public string TempCalCode2Str
        {
            get
            {
                double tempCalCode2 = TempCalCode2Num;
                if( tempCalCode2 == -1 )
                {
                    return "";
                }
                else
                {
                    return tempCalCode2.ToString();
                }
            }
        }

        /// <summary>
        /// Returns the newest raw temperature code as text, or a status message. The message is
        /// notSureTempTagMsg when no model is known, notTempTagMsg when the model is not modelGen3,
        /// and needTempDataMsg otherwise. Calibration is not consulted here.
        /// </summary>
        public string TempCode
        {
            get
            {
                if( tempCodeData.Count > 0 )
                {
                    TagData last = tempCodeData.LastOrDefault();
                    if( ( last != null ) &&
                        ( last.isTempData == true ) )
                    {
                        return last.tempCode.ToString();
                    }
                }
                if( DoesTagHaveModel() == false )
                {
                    return notSureTempTagMsg;
                }
                else if( DoesTagSupportTemp() == false )
                {
                    return notTempTagMsg;
                }
                return needTempDataMsg;
            }
        }
        /// <summary>
        /// Numeric form, -1 when no entry exists. Stored codes lie within
        /// minTempThreshold..maxTempThreshold, because AddTempReading is the only writer to this
        /// list and rejects everything else.
        /// </summary>
        public int TempCodeInt
        {
            get
            {
                if( tempCodeData.Count > 0 )
                {
                    TagData last = tempCodeData.LastOrDefault();
                    if( ( last != null ) &&
                        ( last.isTempData == true ) )
                    {
                        return last.tempCode;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Returns degrees C only when four checks pass in order: a model is present, it is
        /// modelGen3, the calibration CRC is valid, and a temperature code is stored. Any failure
        /// returns InvalidTempDegC rather than -1.
        /// </summary>
        public double TempDegCDouble
        {
            get
            {
                if( ( DoesTagHaveModel() == true ) &&
                    ( DoesTagSupportTemp() == true ) )
                {
                    if( tempCal.CRCValid == true )
                    {
                        int tempCode = TempCodeInt;
                        if( tempCode != -1 )
                        {
                            // The conversion from code to degrees is done entirely by
                            // TemperatureCalibration from the stored calibration points.
                            double tempDegreesC = tempCal.TempCode2TempDegreesC( tempCode );
                            return tempDegreesC;
                        }
                    }
                }
                return InvalidTempDegC;
            }
        }
        /// <summary>
        /// Farsens EPCs take precedence. Their temperature comes from resistance, not from a
        /// temperature code, even when a model has also been added.
        /// </summary>
        public string TempDegC 
        {
            get
            {
                if( ModelIsFarsens == true )
                {
                    return FarsensTempDegCStrFromFarsensTemp( FarsensTemperature );
                }
                return TempDegCStrFromTempCode( TempCodeInt );
            }
        }
        /// <summary>
        /// Formats with two decimals in the invariant culture, so 24.9145 becomes 24.91. The
        /// InvalidTempDegC sentinel gives an empty string.
        /// </summary>
        public string FarsensTempDegCStrFromFarsensTemp( double fromFarsensTemp )
        {
            if( fromFarsensTemp != InvalidTempDegC )
            {
                return fromFarsensTemp.ToString( "F2", CultureInfo.InvariantCulture );
            }
            return "";
        }
        /// <summary>
        /// Runs its checks in a fixed order. A missing model gives notSureTempTagMsg, and a
        /// non-modelGen3 model gives notTempTagMsg. An invalid calibration gives needCalDataMsg
        /// before the code is examined, and a -1 code gives needTempDataMsg. Only when all pass is
        /// the code converted and formatted with two invariant-culture decimals.
        /// </summary>
        public string TempDegCStrFromTempCode( int fromTempCode )
        {
            if( DoesTagHaveModel() == false )
            {
                return notSureTempTagMsg;
            }
            else if( DoesTagSupportTemp() == false )
            {
                return notTempTagMsg;
            }
            else
            {
                if( tempCal.CRCValid == true )
                {
                    if( fromTempCode != -1 )
                    {
                        double tempDegreesC = tempCal.TempCode2TempDegreesC( fromTempCode );
                        string tempAsString = tempDegreesC.ToString( "F2", CultureInfo.InvariantCulture );
                        return tempAsString;
                    }
                    return needTempDataMsg;
                }
                return needCalDataMsg;
            }
        }
        /// <summary>
        /// Resistance from the newest Farsens byte entry, converted using the sub-type derived from
        /// this tag's EPC; -1 when no entry exists.
        /// </summary>
        public double FarsensResistance 
        {
            get
            {
                if( farsensResistanceData.Count > 0 )
                {
                    TagData last = farsensResistanceData.LastOrDefault();
                    if( ( last != null ) &&
                        ( last.IsFarsensResistanceData == true ) )
                    {
                        double resistance = FarsensResistanceFromData( last.FarsensResistanceData );
                        return resistance;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// Public so a caller can convert any byte array with this tag's current sub-type, not only
        /// the stored one.
        /// </summary>
        public double FarsensResistanceFromData(byte[] fromFarsensData)
        {
            // Changing the EPC-derived sub-type changes how the same bytes convert, because
            // GetFarsensModelType is re-evaluated on each call.
            double resistance = SoilMoistureCalculation.Resistance( fromFarsensData, GetFarsensModelType );
            return resistance;
        }
        public string FarsensResistanceStr
        {
            get
            {
                return FarsensResistanceStrFromResistance( FarsensResistance );
            }
        }
        /// <summary>
        /// Formats with two invariant-culture decimals; the -1 sentinel gives an empty string.
        /// </summary>
        public string FarsensResistanceStrFromResistance(double fromResistance)
        {           
            string resistanceAsString = "";
            if( fromResistance != -1 )
            {
                resistanceAsString = fromResistance.ToString( "F2", CultureInfo.InvariantCulture );
            }
            return resistanceAsString;
        }
        /// <summary>
        /// Uses the same newest byte entry as FarsensResistance, so both values describe one
        /// reading.
        /// </summary>
        public double FarsensSoilMoisture
        {
            get
            {
                if( farsensResistanceData.Count > 0 )
                {
                    TagData last = farsensResistanceData.LastOrDefault();
                    if( ( last != null ) &&
                        ( last.IsFarsensResistanceData == true ) )
                    {
                        double soilMoisture = FarsensSoilMoistureFromData( last.FarsensResistanceData );
                        return soilMoisture;
                    }
                }
                return -1;
            }
        }
        /// <summary>
        /// The sub-type passed here is re-derived from the EPC on each call, as in
        /// FarsensResistanceFromData.
        /// </summary>
        public double FarsensSoilMoistureFromData( byte[] fromFarsensData )
        {
            double soilMoistureLevel = SoilMoistureCalculation.SoilMoistureLevel( fromFarsensData, GetFarsensModelType );
            return soilMoistureLevel;
        }
        public string FarsensSoilMoistureStr
        {
            get
            {
                return FarsensSoilMoistureStrFromMoistureLevel( FarsensSoilMoisture );
            }
        }
        /// <summary>
        /// One decimal place in the invariant culture; -1 becomes the empty string.
        /// </summary>
        public string FarsensSoilMoistureStrFromMoistureLevel( double fromMoistureLevel )
        {
            string soilMoistureAsString = "";
            if( fromMoistureLevel != -1 )
            {
                soilMoistureAsString = fromMoistureLevel.ToString( "F1", CultureInfo.InvariantCulture );
            }
            return soilMoistureAsString;
        }
        /// <summary>
        /// Chained from FarsensResistance, so a missing reading (-1) becomes InvalidTempDegC.
        /// </summary>
        public double FarsensTemperature
        {
            get
            {
                return FarsensTemperatureFromResistance(FarsensResistance);
            }
        }
        /// <summary>
        /// Applies T = 247.16 - 24.13 * ln(R). Example: R = 10000 gives ln R of about 9.2103, 24.13
        /// * 9.2103 of about 222.25, and T of about 24.91. Only exactly -1 is treated as missing.
        /// Math.Log returns negative infinity for 0 and NaN for other negative values, and those
        /// results pass straight through.
        /// </summary>
        public double FarsensTemperatureFromResistance(double fromResistance)
        {
            if( fromResistance != -1 )
            {
                double tempLog = Math.Log( fromResistance );
                double tempDegreesC = (24.13 * tempLog * -1) + 247.16;
                return tempDegreesC;
            }
            return InvalidTempDegC;
        }

        /// <summary>
        /// Read count maintained by CreateTag and the Add methods; ClearUpdated does not reset it.
        /// </summary>
        public int Count
        {
            get
            {
                return tagReadCount;
            }
        }
        public string CountStr
        {
            get
            {
                return tagReadCount.ToString();
            }
        }

        /// <summary>
        /// Returns the stored TagData object itself, not a copy. Returns null when the list is
        /// empty or the entry is not flagged as sensor data.
        /// </summary>
        public TagData LatestSensorData()
        {
            TagData last = sensorRssiCodeData.LastOrDefault();
            if( ( last != null ) &&
                ( last.isRssiAndSensorData == true ) )
            {
                return last;
            }
            return null;
        }
        /// <summary>
        /// Same rule for the temperature list, using the isTempData flag.
        /// </summary>
        public TagData LatestTempData()
        {
            TagData last = tempCodeData.LastOrDefault();
            if( ( last != null ) &&
                ( last.isTempData == true ) )
            {
                return last;
            }
            return null;
        }
        /// <summary>
        /// Same rule for the Farsens list, using IsFarsensResistanceData.
        /// </summary>
        public TagData LatestFarsensData()
        {
            TagData last = farsensResistanceData.LastOrDefault();
            if( ( last != null ) &&
                ( last.IsFarsensResistanceData == true ) )
            {
                return last;
            }
            return null;
        }

        /// <summary>
        /// Picks the antenna of the newest source by timestamp. The EPC or model read is the
        /// baseline, and the latest sensor and temperature entries replace it only when strictly
        /// newer, so ties keep the earlier source. Farsens entries are not considered. Example: a
        /// model read at 10:00 on antenna 1, sensor at 10:05 on antenna 2 and temperature at 10:03
        /// on antenna 3 gives "2".
        /// </summary>
        public string Antenna
        {
            get
            {
                DateTime latestDate = modelTimeStamp;
                string latestAntenna = modelAntenna.ToString();

                TagData data = sensorRssiCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isRssiAndSensorData == true ) )
                {
                    // latestDate must be advanced here so the temperature check below compares
                    // against the sensor time. Otherwise a temperature reading older than the
                    // sensor reading could win.
                    if( data.timeStamp > latestDate )
                    {
                        latestAntenna = data.antenna.ToString();
                        latestDate = data.timeStamp;
                    }
                }

                data = tempCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isTempData == true ) )
                {
                    if( data.timeStamp > latestDate )
                    {
                        latestAntenna = data.antenna.ToString();
                    }
                }
                return latestAntenna;
            }
        }
        /// <summary>
        /// Antenna of the latest sensor/RSSI entry only; -1 (no entry) becomes the empty string.
        /// </summary>
        public string AntennaSensorCode
        {
            get
            {
                int code = AntennaSensorCodeInt;
                if( code == -1 )
                {
                    return "";
                }

                return code.ToString();
            }
        }
        /// <summary>
        /// Ignores timestamps; reports the sensor entry's antenna even if a newer temperature
        /// reading exists.
        /// </summary>
        public int AntennaSensorCodeInt
        {
            get
            {
                int temp = -1;
                TagData data = sensorRssiCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isRssiAndSensorData == true ) )
                {
                    temp = data.antenna;
                }
                return temp;
            }
        }
        /// <summary>
        /// Same rule for the latest temperature entry.
        /// </summary>
        public string AntennaTemp
        {
            get
            {
                int code = AntennaTempInt;
                if( code == -1 )
                {
                    return "";
                }
                return code.ToString();
            }
        }
        public int AntennaTempInt
        {
            get
            {
                int temp = -1;
                TagData data = tempCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isTempData == true ) )
                {
                    temp = data.antenna;
                }
                return temp;
            }
        }

        /// <summary>
        /// Uses the same newest-source rule as Antenna: strictly newer wins, ties keep the earlier
        /// source, and Farsens entries are ignored.
        /// </summary>
        public string Frequency
        {
            get
            {
                DateTime latestDate = modelTimeStamp;
                string latestFrequency = modelFreq.ToString();

                TagData data = sensorRssiCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isRssiAndSensorData == true ) )
                {
                    if( data.timeStamp > latestDate )
                    {
                        latestFrequency = data.frequency.ToString();
                        latestDate = data.timeStamp;
                    }
                }

                data = tempCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isTempData == true ) ) 
                {
                    if( data.timeStamp > latestDate )
                    {
                        latestFrequency = data.frequency.ToString();
                    }
                }
                return latestFrequency;
            }
        }
        /// <summary>
        /// Frequency of the latest sensor/RSSI entry; empty string when there is none.
        /// </summary>
        public string FrequencySensorCode
        {
            get
            {
                int code = FrequencySensorCodeInt;
                if( code == -1 )
                {
                    return "";
                }
                return code.ToString();
            }
        }
        public int FrequencySensorCodeInt
        {
            get
            {
                int temp = -1;
                TagData data = sensorRssiCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isRssiAndSensorData == true ) )
                {
                    temp = data.frequency;
                }
                return temp;
            }
        }
        /// <summary>
        /// Frequency of the latest temperature entry; empty string when there is none.
        /// </summary>
        public string FrequencyTemp
        {
            get
            {
                int code = FrequencyTempInt;
                if( code == -1 )
                {
                    return "";
                }
                return code.ToString();
            }
        }
        public int FrequencyTempInt
        {
            get
            {
                int temp = -1;
                TagData data = tempCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isTempData == true ) )
                {
                    temp = data.frequency;
                }
                return temp;
            }
        }

        /// <summary>
        /// These are public static, non-readonly fields, so assigning one changes what every tag
        /// reports. TempCode and TempDegCStrFromTempCode return them in place of values.
        /// </summary>
        public static string needTempDataMsg = "<need temp data>";
        public static string needCalDataMsg = "<need cal data>";
        public static string notTempTagMsg = "NA";
        public static string notSureTempTagMsg = "";

        /// <summary>
        /// Sentinel for a missing temperature. The numeric temperature getters return it where
        /// other getters use -1, and FarsensTempDegCStrFromFarsensTemp compares against it exactly.
        /// </summary>
        public static double InvalidTempDegC = -99999;

        /// <summary>
        /// Formats the overall newest timestamp with no time-zone suffix. No culture is passed, so
        /// the ':' characters follow the current culture's time separator.
        /// </summary>
        public string TimeStampUtc
        {
            get
            {
                return TimeStamp.ToString( "yyyy-MM-ddTHH:mm:ss.fff" );
            }
        }
        public string TimeStampUtcSensorCode
        {
            get
            {
                return TimeStampSensorCode.ToString( "yyyy-MM-ddTHH:mm:ss.fff" );
            }
        }
        public string TimeStampUtcTemp
        {
            get
            {
                return TimeStampTemp.ToString( "yyyy-MM-ddTHH:mm:ss.fff" );
            }
        }
        /// <summary>
        /// Newest of the EPC or model timestamp and the latest entry of each reading list,
        /// including Farsens data. A tag built with new and never read returns default(DateTime).
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                DateTime latestDate = modelTimeStamp;

                TagData data = sensorRssiCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isRssiAndSensorData == true ) )
                {
                    if( data.timeStamp > latestDate )
                    {
                        latestDate = data.timeStamp;
                    }
                }
                data = tempCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isTempData == true ) )
                {
                    if( data.timeStamp > latestDate )
                    {
                        latestDate = data.timeStamp;
                    }
                }
                data = farsensResistanceData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.IsFarsensResistanceData == true ) )
                {
                    if( data.timeStamp > latestDate )
                    {
                        latestDate = data.timeStamp;
                    }
                }

                return latestDate;
            }
        }
        /// <summary>
        /// Falls back to DateTime.UtcNow when there is no sensor entry, so with no data the result
        /// looks current rather than signalling absence.
        /// </summary>
        public DateTime TimeStampSensorCode
        {
            get
            {
                DateTime temp = DateTime.UtcNow;
                TagData data = sensorRssiCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isRssiAndSensorData == true ) )
                {
                    temp = data.timeStamp;
                }

                return temp;
            }
        }
        /// <summary>
        /// Same UtcNow fallback for the temperature list.
        /// </summary>
        public DateTime TimeStampTemp
        {
            get
            {
                DateTime temp = DateTime.UtcNow;
                TagData data = tempCodeData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.isTempData == true ) )
                {
                    temp = data.timeStamp;
                }
                return temp;
            }
        }
        /// <summary>
        /// Same UtcNow fallback for the Farsens list.
        /// </summary>
        public DateTime TimeStampFarsensData
        {
            get
            {
                DateTime temp = DateTime.UtcNow;
                TagData data = farsensResistanceData.LastOrDefault();
                if( ( data != null ) &&
                    ( data.IsFarsensResistanceData == true ) )
                {
                    temp = data.timeStamp;
                }
                return temp;
            }
        }
        #endregion

        /// <summary>
        /// Static acceptance windows shared by all tags, both inclusive: temperature codes
        /// 1500..3500 and RSSI codes 1..31. maxTagDataReadings of 1 makes each reading list hold
        /// only its newest entry.
        /// </summary>
        private static int minTempThreshold = 1500;
        private static int maxTempThreshold = 3500;
        private static int minRssiThreshold = 1;
        private static int maxRssiThreshold = 31;
        private static int maxTagDataReadings = 1;

        /// <summary>
        /// The string form is the full EPC.
        /// </summary>
        public override string ToString()
        {
            return Epc;
        }

        /// <summary>
        /// The only way to set the EPC. It also sets the read baseline and raises the general flag.
        /// With doCount, the count starts at 1, so an AddEpc, AddModel or AddTempCal before the
        /// next clear does not count again.
        /// </summary>
        public static BraviRenTag CreateTag( string newEpc, int newAntenna, int newFreq, DateTime newTimeStamp, bool doCount = true )
        {
            BraviRenTag tag = new BraviRenTag();
            if( tag != null )
            {
                tag.epc = newEpc;
                tag.modelAntenna = newAntenna;
                tag.modelFreq = newFreq;
                tag.modelTimeStamp = newTimeStamp;
                tag.isUpdatedGeneral = true;
                // Raising the general flag here is what stops the next general read from counting
                // twice in the same cycle.
                if( doCount == true )
                {
                    tag.tagReadCount++;
                }
            }
            return tag;
        }
        /// <summary>
        /// Replaces the baseline with this call's values regardless of timestamp order. Counts only
        /// if the general flag was clear, then sets it, and always returns true.
        /// </summary>
        public bool AddEpc( int antenna, int freq, DateTime timeStamp, bool doCount = true )
        {
            modelAntenna = antenna;
            modelFreq = freq;
            modelTimeStamp = timeStamp;
            if( doCount == true )
            {
                if( isUpdatedGeneral == false )
                {
                    tagReadCount++;
                }
            }
            isUpdatedGeneral = true;
            return true;
        }
        /// <summary>
        /// Same as AddEpc, but it also replaces the model, which changes every model-dependent
        /// result at once: ranges, temperature support and names.
        /// </summary>
        public bool AddModel( string addModel, int antenna, int freq, DateTime timeStamp, bool doCount = true )
        {
            model = addModel;
            modelAntenna = antenna;
            modelFreq = freq;
            modelTimeStamp = timeStamp;
            if( doCount == true )
            {
                if( isUpdatedGeneral == false )
                {
                    tagReadCount++;
                }
            }
            isUpdatedGeneral = true;
            return true;
        }
        /// <summary>
        /// Private equivalent of HasModel, used by the temperature getters.
        /// </summary>
        private bool DoesTagHaveModel()
        {
            if( string.IsNullOrWhiteSpace( model ) == false )
            {
                return true;
            }            
            return false;
        }
        /// <summary>
        /// Private equivalent of ModelSupportsTemp: a non-whitespace model starting with modelGen3.
        /// </summary>
        private bool DoesTagSupportTemp()
        {
            if( ( string.IsNullOrWhiteSpace( model ) == false ) &&
                ( string.Compare( model, 0, modelGen3, 0, modelGen3.Length ) == 0 ) )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// These thresholds are static, so setting them on one tag changes the RSSI filter for
        /// every BraviRenTag.
        /// </summary>
        public void SetRssiThresholds( int minThreshold, int maxThreshold )
        {
            // There is no order check. If minThreshold exceeds maxThreshold, every combined and
            // RSSI-only reading is rejected.
            minRssiThreshold = minThreshold;
            maxRssiThreshold = maxThreshold;
        }
        /// <summary>
        /// True only after an AddTempCal call that left the calibration CRC valid.
        /// </summary>
        public bool HasTempCal()
        {
            return tempCal.CRCValid;
        }
        /// <summary>
        /// Hands the two calibration points to TemperatureCalibration and accepts them only if
        /// CRCValid is then true. Calibration shares the general flag and counting gate with EPC
        /// and model reads. On failure it returns false without touching the flag or the count.
        /// </summary>
        public bool AddTempCal( int code1, int temp1, int code2, int temp2, bool doCount = true )
        {
            tempCal.SetTempCal( code1, temp1, code2, temp2 );
            if( tempCal.CRCValid == true )
            {
                if( doCount == true )
                {
                    if( isUpdatedGeneral == false )
                    {
                        tagReadCount++;
                    }
                }
                isUpdatedGeneral = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Hex-word form of the same step. DecodeTempCalHexWords decides CRCValid, and the same
        /// counting rules apply.
        /// </summary>
        public bool AddTempCal( string calWords, bool doCount = true )
        {
            tempCal.DecodeTempCalHexWords( calWords );
            if( tempCal.CRCValid == true )
            {
                if( doCount == true )
                {
                    if( isUpdatedGeneral == false )
                    {
                        tagReadCount++;
                    }
                }
                isUpdatedGeneral = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// RSSI outside the static thresholds is rejected before anything is created, leaving
        /// count, flags and stored data unchanged. Otherwise the single kept entry is replaced and
        /// counted once per sensor-code flag cycle. The sensor code itself is not range-checked.
        /// </summary>
        public bool AddSensorAndRssiReading( int sensorCode, int rssiCode, int antenna, int freq, DateTime timeStamp, bool doCount = true )
        {
            bool returnVal = false;
            if( ( rssiCode < minRssiThreshold ) ||
                ( rssiCode > maxRssiThreshold ) )
            {
                return returnVal;
            }
            TagData data = new TagData();
            if( data != null )
            {
                data.SetSensorAndRssi( sensorCode, rssiCode, antenna, freq, timeStamp );
                // Trimming before Add keeps the list at maxTagDataReadings. With the value 1, the
                // list is emptied and the new entry becomes the only one.
                while( sensorRssiCodeData.Count >= maxTagDataReadings )
                {
                    sensorRssiCodeData.RemoveAt( 0 );
                }
                sensorRssiCodeData.Add( data );
                if( doCount == true )
                {
                    if( isUpdatedSensorCode == false )
                    {
                        tagReadCount++;
                    }
                }
                isUpdatedSensorCode = true;
                returnVal = true;
            }
            return returnVal;
        }
        /// <summary>
        /// Passes -1 as the RSSI and skips the RSSI threshold check entirely. The new entry
        /// replaces any previous sensor/RSSI reading, so an earlier RSSI value is no longer
        /// available.
        /// </summary>
        public bool AddSensorOnlyReading( int sensorCode, int antenna, int freq, DateTime timeStamp, bool doCount = true )
        {
            bool returnVal = false;
            TagData data = new TagData();
            if( data != null )
            {
                data.SetSensorAndRssi( sensorCode, -1, antenna, freq, timeStamp );
                while( sensorRssiCodeData.Count >= maxTagDataReadings )
                {
                    sensorRssiCodeData.RemoveAt( 0 );
                }
                sensorRssiCodeData.Add( data );
                if( doCount == true )
                {
                    if( isUpdatedSensorCode == false )
                    {
                        tagReadCount++;
                    }
                }
                isUpdatedSensorCode = true;
                returnVal = true;
            }
            return returnVal;
        }
        /// <summary>
        /// Passes -1 as the sensor code after the RSSI threshold check. It shares the list and flag
        /// with sensor readings, so it replaces the previous sensor code and counts in the same
        /// cycle as them.
        /// </summary>
        public bool AddRssiOnlyReading( int rssiCode, int antenna, int freq, DateTime timeStamp, bool doCount = true )
        {
            bool returnVal = false;
            if( ( rssiCode < minRssiThreshold ) ||
                ( rssiCode > maxRssiThreshold ) )
            {
                return returnVal;
            }
            TagData data = new TagData();
            if( data != null )
            {
                data.SetSensorAndRssi( -1, rssiCode, antenna, freq, timeStamp );
                while( sensorRssiCodeData.Count >= maxTagDataReadings )
                {
                    sensorRssiCodeData.RemoveAt( 0 );
                }
                sensorRssiCodeData.Add( data );
                if( doCount == true )
                {
                    if( isUpdatedSensorCode == false )
                    {
                        tagReadCount++;
                    }
                }
                isUpdatedSensorCode = true;
                returnVal = true;
            }
            return returnVal;
        }
        /// <summary>
        /// Codes outside minTempThreshold..maxTempThreshold are dropped and return false: 1499 and
        /// 3501 are rejected, while 1500 and 3500 are accepted. Calibration is not needed to store
        /// a code.
        /// </summary>
        public bool AddTempReading( int tempCode, int antenna, int freq, DateTime timeStamp, bool doCount = true )
        {
            bool returnVal = false;
            if( ( tempCode < minTempThreshold ) ||
                ( tempCode > maxTempThreshold ) )
            {
                return returnVal;
            }
            TagData data = new TagData();
            if( data != null )
            {
                data.SetTemp( tempCode, antenna, freq, timeStamp );
                while( tempCodeData.Count >= maxTagDataReadings )
                {
                    tempCodeData.RemoveAt( 0 );
                }
                tempCodeData.Add( data );
                if( doCount == true )
                {
                    if( isUpdatedTemp == false )
                    {
                        tagReadCount++;
                    }
                }
                isUpdatedTemp = true;
                returnVal = true;
            }
            return returnVal;
        }

        /// <summary>
        /// Validation depends on GetFarsensModelType, which is derived from the EPC, so the tag
        /// must already carry its EPC from CreateTag. Invalid data returns false with nothing
        /// stored or counted.
        /// </summary>
        public bool AddFarsensDataReading( byte[] farsensData, int antenna, int freq, DateTime timeStamp, bool doCount = true )
        {
            bool isValidFarsensData = SoilMoistureCalculation.IsValidData( farsensData, GetFarsensModelType );
            if( isValidFarsensData == false )
            {
                return false;
            }
            bool returnVal = false;
            
            TagData data = new TagData();
            if( data != null )
            {
                data.SetFarsensData( farsensData, antenna, freq, timeStamp );
                // LINQ Count() on a List gives the same number as its Count property. Trimming
                // leaves only room for the new entry.
                while( farsensResistanceData.Count() >= maxTagDataReadings )
                {
                    farsensResistanceData.RemoveAt( 0 );
                }
                farsensResistanceData.Add( data );
                if( doCount == true )
                {
                    // Counts once per Farsens flag cycle, independently of the other kinds, so a
                    // cycle with an EPC read, a sensor reading and Farsens data adds 3.
                    if( isUpdatedFarsensData == false )
                    {
                        tagReadCount++;
                    }
                }
                isUpdatedFarsensData = true;
                returnVal = true;
            }
            return returnVal;
        }
    }
}
