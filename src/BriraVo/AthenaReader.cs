using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BriraVo
{
    public class AthenaReader : TagReader
    {
        // String constants for all Athena commands and settings
        private static string readerMfgBriraVo = "ON Semiconductor";
        private static string readerModelAthena = "SPSDEVR1-8";
        private static string readerModelUnknown = "Unknown";
        private static string readerHwIdAthena = "0x0100";

        // Default (actual) Reading time in milliseconds
        private static int DefaultReadTime = 1000;

        // Shared HTTP client for all reader requests
        private static HttpClient httpClient = new HttpClient();

        // Multiplier between the reader's power units (dBm) and centi-dBm
        private const int radioPowerMultiplier = 100;

        // URL path for reader system configuration commands
        private const string configurationReaderConnectPath = "/configuration/readerConnect";
        private const string configurationReaderConnectTrue = "True";
        private const string configurationReaderConnectFalse = "False";
        private const int connectWaitTimeout_ms = 60000;
        private const int connectWaitTime_ms = 100;

        private const string configurationStartReadingPath = "/configuration/startReading";
        private const string configurationStartReadingTrue = "True";
        private const string configurationStartReadingFalse = "False";
        private const string configurationStartReadingResultTrue = "Reading started: True";
        private const string configurationStartReadingResultFalse = "Reading started: False";

        // URL path for reader read configuration commands
        private const string configurationReadTimePath = "/configuration/readTime";
        private const string configurationReadTimeResult = "Set read time:";

        private const string configurationHoppingEnabledPath = "/configuration/hoppingEnabled";
        private const string configurationHoppingEnabledTrue = "True";
        private const string configurationHoppingEnabledFalse = "False";
        private const string configurationHoppingEnabledResultTrue = "Set hopping: True";
        private const string configurationHoppingEnabledResultFalse = "Set hopping: False";

        private const string configurationContinuousModePath = "/configuration/continuousMode";
        private const string configurationContinuousModeTrue = "True";
        private const string configurationContinuousModeFalse = "False";
        private const string configurationContinuousModeResultTrue = "Set continuous mode: True";
        private const string configurationContinuousModeResultFalse = "Set continuous mode: False";

        private const string configurationCertificationModePath = "/configuration/certificationMode";
        private const string configurationCertificationModeTrue = "True";
        private const string configurationCertificationModeFalse = "False";
        private const string configurationCertificationModeResultTrue = "Set Certification Mode to: True";
        private const string configurationCertificationModeResultFalse = "Set Certification Mode to: False";

        private const string configurationReadoutsModePath = "/configuration/readoutsMode";
        private const string configurationReadoutsModeFindAndRead = "FIND_AND_READ";
        private const string configurationReadoutsModeSelectiveReading = "SELECTIVE_READING";
        private const string configurationReadoutsModeResultFindAndRead = "Readout mode changes: FIND_AND_READ";
        private const string configurationReadoutsModeResultSelectiveReading = "Readout mode changes: SELECTIVE_READING";

        private const string configurationRunContinuousWavePath = "/configuration/runContinuousWave";
        private const string configurationRunContinuousWaveTrue = "True";
        private const string configurationRunContinuousWaveFalse = "False";
        private const string configurationRunContinuousWaveResultTrue = "Set Continous wave Mode to: True";
        private const string configurationRunContinuousWaveResultFalse = "Set Continous wave Mode to: False";

        private const string configurationSingleMeasurementModePath = "/configuration/singleMeasurementMode";
        private const string configurationSingleMeasurementModeTrue = "True";
        private const string configurationSingleMeasurementModeFalse = "False";
        private const string configurationSingleMeasurementModeResultTrue = "Set SingleMeasurement Mode to: True";
        private const string configurationSingleMeasurementModeResultFalse = "Set SingleMeasurement Mode to: False";

        private const string configurationRunSingleMeasurementPath = "/configuration/runSingleMeasurement";
        private const string configurationRunSingleMeasurementTrue = "True";
        private const string configurationRunSingleMeasurementFalse = "False";
        private const string configurationRunSingleMeasurementResultTrue = "Set Single Measurement execution to True";
        private const string configurationRunSingleMeasurementResultFalse = "Set Single Measurement execution to False";

        private const string configurationWaitForMeasurementPath = "/configuration/waitForMeasurement";
        private const string configurationWaitForMeasurementTrue = "True";
        private const string configurationWaitForMeasurementResultTrue = "Measurement Done!";

        private const string configurationFreqBandPath = "/configuration/freqBand";
        private const string configurationPowerPath = "/configuration/power";

        private const string configurationSessionPath = "/configuration/session";
        private const int AthenaSessionS0 = 0;
        private const int AthenaSessionS1 = 1;
        private const int AthenaSessionS2 = 2;
        private const int AthenaSessionS3 = 3;

        private const string configurationTargetPath = "/configuration/target";
        private const int AthenaTargetA = 0;
        private const int AthenaTargetB = 1;

        private const string configurationTariPath = "/configuration/tari";
        private const int AthenaTari6_25us = 0;
        private const int AthenaTari12_5us = 1;
        private const int AthenaTari25us = 2;

        private const string configurationEncodePath = "/configuration/encode";
        private const int AthenaEncodeFM0 = 0;
        private const int AthenaEncodeM2 = 1;
        private const int AthenaEncodeM4 = 2;
        /// <summary>
        /// The reader numbers encodings 0..3, and M8 is its default, so it is also the fallback
        /// used below.
        /// </summary>
        private const int AthenaEncodeM8 = 3;    // Different from S2 since M8 is default in Athena, not M2

        private const string configurationLinkFreqPath = "/configuration/linkFreq";
        private const int AthenaBlf40kHz = 0;
        /// <summary>
        /// The codes are the reader's own, not in order of rate: 160 kHz is 6 and 640 kHz is 15.
        /// </summary>
        private const int AthenaBlf80kHz = 3;
        private const int AthenaBlf160kHz = 6;  // Default for Athena reader
        private const int AthenaBlf213kHz = 8;
        private const int AthenaBlf256kHz = 9;
        private const int AthenaBlf320kHz = 12;
        private const int AthenaBlf640kHz = 15;

        private const string configurationQPath = "/configuration/qBegin";
        private const int AthenaQMin = 0;
        private const int AthenaQMax = 15;
        private const int AthenaQDefault = 6;

        private const string configurationAntennaSelectionPath = "/configuration/antennaSelection";
        private const string configurationAntennaSelectionResultSuccess = "Selected antennas:";

        private const string configurationTuneAntennaPath = "/configuration/tuneAntenna";
        private const string configurationTuneAntennaResultSuccess = "Tune reader";

        private const string gpioControlSetPath = "/gpioControl/set";
        private const string gpioControlSetResultSuccess = "OK!";

        private const string configurationGetPath = "/configuration/get";
        // Note about configuration/get information for BriraVo Athena Reader
        // HTTP GET: http://<ReaderIPAddress>/configuration/get
        // ACK JSON Data:
        //  {"frequencyBand":"FCC","readTimeUnit":"MILLISECONDS","frequency":903250,"linkFrequency":160,"encode":3,
        //   "session":2,"tari":2,"q":6,"readTime":1000,"target":0,"listSize":0,"availableAntennas":2,
        //   "continuousWaveTime":5000,"continuousWavePower":2000,
        //   "power":[27,27],"hoppingEnabled":false,"continuousMode":false,"startReading":false,
        //   "singleMeasurementMode":false,"certificationMode":false,"measurementInProgress":false,
        //   "readerConnected":true,"readerUpdating":false,"continuousRandomEnabled":false,
        //   "updatingSW":false,"updatingOS":false,"autotuning":[bool0,...,bool7],
        //   "antennas":[true,false]
        //  }
        //
        //  Response from a query of a reader with a single antenna
        //  {"frequencyBand":"USA","readTimeUnit":"MILLISECONDS","frequency":902750,"linkFrequency":160,"encode":3,"session":2,"tari":2,"q":6,"readTime":500,
        //   "target":0,"listSize":0,"availableAntennas":2,"continuousWaveTime":5000,"continuousWavePower":2000,"power":[22],"hoppingEnabled":false,"continuousMode":false,
        //   "startReading":false,"singleMeasurementMode":false,"certificationMode":false,"measurementInProgress":false,"readerConnected":false,"readerUpdating":false,
        //   "continuousRandomEnabled":false,"updatingSW":false,"updatingOS":false,"autotuning":[false,false,false,false,false,false,false,false],
        //   "antennas":[true]
        //  }

        // Query the available frequency bands
        private const string configurationFreqBandsPath = "/configuration/getFreqBands";

        // Query the power range min and max values
        private const string configurationPowerMinMaxPath = "/configuration/getPowerMinMax";

        // Query the available antenna list - not available, supposedly, or at least not coming back good
        private const string configurationAntennasPath = "/configuration/getAntennas";

        // String constants for sensor reading commands
        private const string sensorsLastPath = "/sensors/last";
        private const string sensorsLastTagTypeTemp = "TEMPERATURE";
        private const string sensorsLastTagTypeMoist = "MOISTURE";
        private const string sensorsLastTagTypeTempAndMoist = "TEMPERATURE_AND_MOISTURE";
        private const string sensorsLastTagTypeUnknown = "UNKNOWN";
        private const string sensorsLastTagTypeEmpty = "EMPTY";
        private const string sensorsLastStatusFound = "FOUND";
        private const string sensorsLastStatusRead = "READ";

        private const string gpioControlGetPath = "/gpioControl/get";

        // The limits of the readtime in milliseconds
        private int readTimeMin = 500;
        private int readTimeMax = 4000;

        private const int stopWaitTimeout_ms = 5000;
        private const int stopWaitTime_ms = 100;

        // Internal variables
        private int radioPowerMin;
        private int radioPowerMax;
        private string currentRegion = "";
        private List<string> supportedRegions;
        private IList<int> availableAntennaPorts;
        private IList<int> connectedAntennaPorts;
        /// <summary>
        /// These are 1-based port numbers with no duplicates. Power writes go only to these ports.
        /// </summary>
        private List<int> selectedAntennaPorts = new List<int>();
        private int requestExceptionCount;

        // Pin definitions
        private int[] GpioOutputs = { 4, 5, 18, 22 };
        private int[] GpioInputs = { 25, 27 };

        public class GpioStatusPins
        {
            public GpioStatus[] pins;
        }

        public class GpioStatus
        {
            // Enumerations
            public enum GpioMode
            {
                GPIO_INPUT,
                GPIO_OUTPUT,
                GPIO_ALT
            }

            public enum GpioPin
            {
                GPIO_PIN_0_,
                GPIO_PIN_1_,
                GPIO_PIN_2_,
                GPIO_PIN_3_,
                GPIO_PIN_4_,
                GPIO_PIN_5_,
                GPIO_PIN_6_,
                GPIO_PIN_7_,
                GPIO_PIN_8_,
                GPIO_PIN_9_,
                GPIO_PIN_10_,
                GPIO_PIN_11_,
                GPIO_PIN_12_,
                GPIO_PIN_13_,
                GPIO_PIN_14_,
                GPIO_PIN_15_,
                GPIO_PIN_16_,
                GPIO_PIN_17_,
                GPIO_PIN_18_,
                GPIO_PIN_19_,
                GPIO_PIN_20_,
                GPIO_PIN_21_,
                GPIO_PIN_22_,
                GPIO_PIN_23_,
                GPIO_PIN_24_,
                GPIO_PIN_25_,
                GPIO_PIN_26_,
                GPIO_PIN_27_,
                GPIO_PIN_INVALID
            }

            public enum GpioPud
            {
                GPIO_PULL_OFF,
                GPIO_PULL_DOWN,
                GPIO_PULL_UP
            }

            public enum GpioValue
            {
                GPIO_VALUE_0_ = 0,
                GPIO_VALUE_1_
            }

            // JSON data names
            public string pin;
            public string value;
            public string mode;
            public string pud;

            public static GpioStatus.GpioMode GetGpioDirection(bool outputDir)
            {
                // Set the GPIO_MODE to the output or input mode.
                GpioStatus.GpioMode gpioMode = GpioMode.GPIO_INPUT;
                if (outputDir == true)
                {
                    gpioMode = GpioMode.GPIO_OUTPUT;
                }

                return gpioMode;
            }

            public static GpioStatus.GpioValue GetGpioValue(bool value)
            {
                // Set the GPIO_VALUE to 0 or 1.
                GpioStatus.GpioValue gpioValue = GpioValue.GPIO_VALUE_0_;
                if (value == true)
                {
                    gpioValue = GpioValue.GPIO_VALUE_1_;
                }

                return gpioValue;
            }

            // Pin # Xlate from provided pin number to what the Athena Pin Definition requires.
            private static GpioPin[] PinXlate = {
                GpioPin.GPIO_PIN_0_,
                GpioPin.GPIO_PIN_1_,
                GpioPin.GPIO_PIN_2_,
                GpioPin.GPIO_PIN_3_,
                GpioPin.GPIO_PIN_4_,
                GpioPin.GPIO_PIN_5_,
                GpioPin.GPIO_PIN_6_,
                GpioPin.GPIO_PIN_7_,
                GpioPin.GPIO_PIN_8_,
                GpioPin.GPIO_PIN_9_,
                GpioPin.GPIO_PIN_10_,
                GpioPin.GPIO_PIN_11_,
                GpioPin.GPIO_PIN_12_,
                GpioPin.GPIO_PIN_13_,
                GpioPin.GPIO_PIN_14_,
                GpioPin.GPIO_PIN_15_,
                GpioPin.GPIO_PIN_16_,
                GpioPin.GPIO_PIN_17_,
                GpioPin.GPIO_PIN_18_,
                GpioPin.GPIO_PIN_19_,
                GpioPin.GPIO_PIN_20_,
                GpioPin.GPIO_PIN_21_,
                GpioPin.GPIO_PIN_22_,
                GpioPin.GPIO_PIN_23_,
                GpioPin.GPIO_PIN_24_,
                GpioPin.GPIO_PIN_25_,
                GpioPin.GPIO_PIN_26_,
                GpioPin.GPIO_PIN_27_
            };

            public static GpioStatus.GpioPin GetGpioPin(int gpio)
            {
                // Translate the pin number, invalid if out of range.
                GpioStatus.GpioPin gpioPin = GpioPin.GPIO_PIN_INVALID;
                // Valid pins are 0..27, the length of PinXlate; anything else, including
                // negatives, maps to GPIO_PIN_INVALID.
                if ((gpio >= 0) && (gpio < PinXlate.Length))
                {
                    gpioPin = PinXlate[gpio];
                }

                return gpioPin;
            }
        }

        public class InventoryParamsBlock
        {
            public bool delayMode;
            public int inventoryDelay;
            public bool qAdjustParamsMode;
            public bool dynamicQ;
            public int adjustmentRounds;
            public int adjustmentUpperThreshold;
            public int adjustmentLowerThreshold;
        }

        public class RssiControlBlock
        {
            public bool autoPowerTune;
            public int rssiMin;
            public int rssiMax;
        }

        public class ConfigurationGetData
        {
            public string frequencyBand;
            public string readTimeUnit;     // "MILLISECONDS"
            public int frequency;           // Which antenna frequency will be used for reading.
            public int linkFrequency;
            public int encode;
            public int session;
            public int tari;
            public int q;                   // Q Value if not dynamic
            public int readTime;
            public int target;
            public int listSize;
            public int availableAntennas;   // Number of Reader Antenna Ports
            public int continuousWaveTime;
            public int continuousWavePower;
            public int[] power;
            public bool hoppingEnabled;
            public bool continuousMode;
            public bool startReading;
            public bool singleMeasurementMode;
            public bool certificationMode;
            public bool measurementInProgress;
            public bool readerConnected;    // Reader connection status
            public bool readerUpdating;
            public bool continuousRandomEnabled;
            public bool updatingSW;
            public bool updatingOS;
            /// <summary>
            /// The reader reports one tune status per antenna port, as an array.
            /// </summary>
            public bool[] autotuning;       // Antenna Tune Status
            /// <summary>
            /// The reply lists one bool per antenna port, and the position plus one gives the
            /// 1-based port number used elsewhere.
            /// </summary>
            public bool[] antennas;         // Antenna Ports Connected (8 ports are reported, but only 2 on reader are real)
            public string readerApiVersion;
            public string restApiVersion;
            public string readerFWVersion;
            public string readerHWVersion;
            public string readerHWId;
            public string readerSerialNumber;
            public string measurementMode;
            public InventoryParamsBlock inventoryParamsBlock;
            public RssiControlBlock rssiControlBlock;
        }

        public class ConfigurationPowerMinMax
        {
            /// <summary>
            /// The names must match the reader's JSON keys MIN and MAX exactly, since the
            /// serializer maps fields by name.
            /// </summary>
            public int MIN;
            public int MAX;
        }

        public class SensorDataArray
        {
            public string timestamp;
            public SensorData[] tags;
            public DateTime timestampConverted;

            public SensorData[] GetTags()
            {
                return tags;
            }

            public bool ConvertTimestamp()
            {
                bool ret = false;
                try
                {
                    // Parsing uses the current culture, so whether a timestamp is accepted depends
                    // on the machine's regional settings.
                    timestampConverted = DateTime.Parse(timestamp);
                    ret = true;
                }
                catch
                {
                }

                return ret;
            }

            public bool HasValidTimestamp()
            {
                if (!String.IsNullOrWhiteSpace(timestamp))
                {
                    return true;
                }
                return false;
            }

            public bool IsValid()
            {
                return true;
            }

            public bool HasData()
            {
                if ((tags != null) && (tags.Length > 0))
                {
                    return true;
                }
                return false;
            }

            public DateTime GetTimestamp()
            {
                return timestampConverted;
            }
        }

        public class SensorData
        {
            public int[] userMemory;
            public int frequency;
            public int[] epc;
            public int[] tid;
            public byte antennaID;
            public string shortEpc;
            public string model;
            public string epcStr;
            public string tidStr;
            public string label;
            public string tagType;
            public short rssi;
            public short sensorCode;
            public short tempCalC1;
            public short tempCalC2;
            public short tempCalT1;
            public short tempCalT2;
            public short tempCode;
            public float temperature;
            public string status;

            public bool IsValid(bool checkModel = false, bool checkTempCal = false)
            {
                if (!String.IsNullOrWhiteSpace(epcStr))
                {
                    if (frequency > 0)
                    {
                        // antennaID is a byte, so this test always passes.
                        if (antennaID >= 0)
                        {
                            if (checkModel == false || !String.IsNullOrWhiteSpace(tidStr))
                            {
                                // Calibration fields are signed shorts, so a negative value here
                                // means the field was missing or invalid, and the tag is then
                                // rejected.
                                if (checkTempCal == false || (tempCalC1 >= 0 && tempCalC2 >= 0 && tempCalT1 >= 0 && tempCalT2 >= 0))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }

            public bool HasTempData()
            {
                // tempCode, sensorCode and rssi treat negative values as absent. A zero value is
                // kept as a real reading.
                if (tempCode >= 0)
                {
                    return true;
                }

                return false;
            }

            public bool HasSensorCode()
            {
                if (sensorCode >= 0)
                {
                    return true;
                }

                return false;
            }

            public bool HasRssiCode()
            {
                if (rssi >= 0)
                {
                    return true;
                }

                return false;
            }

            public string GetEpc()
            {
                if (!String.IsNullOrWhiteSpace(epcStr))
                {
                    return epcStr;
                }
                return null;
            }

            public string GetModel()
            {
                string modelOut = null;
                if(!String.IsNullOrWhiteSpace(tidStr))
                {
                    try
                    {
                        // The model is the 4 characters that start at offset 4 of the TID string,
                        // for example "E2800B12..." gives "0B12". A TID shorter than 8 characters
                        // returns null.
                        modelOut = tidStr.Substring(4, 4);
                    }
                    catch
                    {
                    }
                }

                return modelOut;
            }

            public int GetFrequency()
            {
                return frequency;
            }

            public int GetAntenna()
            {
                return antennaID;
            }

            public int GetTempCalCode1()
            {
                return tempCalC1;
            }

            public int GetTempCalCode2()
            {
                return tempCalC2;
            }

            public int GetTempCalTemp1()
            {
                return tempCalT1;
            }

            public int GetTempCalTemp2()
            {
                return tempCalT2;
            }

            public int GetTempCode()
            {
                return tempCode;
            }

            public int GetSensorCode()
            {
                return sensorCode;
            }

            public int GetRssiCode()
            {
                return rssi;
            }

            public bool IsModel(TagModel tagModel)
            {
                bool ret = false;
                // Only MagnusS2 and MagnusS3 can match. Any other model, or a TID too short to
                // give a model, returns false.
                if ((tagModel == TagModel.MagnusS2) && (BraviRenTag.IsModelBraviRenS2(GetModel())))
                {
                    ret = true;
                }
                else if ((tagModel == TagModel.MagnusS3) && (BraviRenTag.IsModelBraviRenS3(GetModel())))
                {
                    ret = true;
                }

                return ret;
            }
        }

		// Function added here due to inability to share URL stream across methods in async code
        private async Task<string> Athena_PostRequestAsync(string requestPath, HttpContent content)
        {
            string responseString = null;
            try
            {
                // Unlike the sync version, this does not check the status code, so an error page's
                // body is returned as if it were data.
                var response = await httpClient.PostAsync(requestPath, content);
                responseString = await response.Content.ReadAsStringAsync();
            }
            catch
            {
                requestExceptionCount += 1;
            }

            return responseString;
        }

        // HTTP POST request, returning the data returned from the server
        private string Athena_PostRequest(string requestPath, HttpContent content)
        {
            string responseString = null;
            try
            {
                // Running the request through Task.Run and blocking on Result keeps it off any UI
                // synchronization context, so the wait cannot deadlock there. Any failure or
                // non-success status returns null and adds one to requestExceptionCount.
                var response = Task.Run(() => httpClient.PostAsync(requestPath, content)).Result;
                //response.Content.ReadStringAsync().Wait() would also work in addition to response.Result
                //However, need to wrap in try catch otherwise an AggregateEceoption is thrown.  
                response.EnsureSuccessStatusCode();
                responseString = Task.Run(() => response.Content.ReadAsStringAsync()).Result;
            }
            catch
            {
                requestExceptionCount += 1;
            }

            return responseString;
        }

        // Function added here due to inability to share URL stream across methods in async code
        private async Task<string> Athena_GetRequestAsync(string requestPath)
        {
            string responseString = null;
            try
            {
                var response = await httpClient.GetAsync(requestPath);
                response.EnsureSuccessStatusCode();
                responseString = await response.Content.ReadAsStringAsync();
            }
            catch
            {
                requestExceptionCount += 1;
            }

            return responseString;
        }

        private string Athena_GetRequest(string requestPath)
        {
            string responseString = null;
            try
            {
                // A non-success HTTP status also returns null, so callers cannot tell a refused
                // request from a network failure.
                var response = Task.Run(() => httpClient.GetAsync(requestPath)).Result;
                //response.Content.ReadStringAsync().Wait() would also work in addition to response.Result
                //However, need to wrap in try catch otherwise an AggregateEceoption is thrown.  
                response.EnsureSuccessStatusCode();
                responseString = Task.Run(() => response.Content.ReadAsStringAsync()).Result;
            }
            catch
            {
                requestExceptionCount += 1;
            }

            return responseString;
        }

        // readerConnect: Cause the Reader to connect
        private bool Athena_ReaderConnect()
        {
            bool ret = false;
            int retryCount = 0;

            if (String.IsNullOrWhiteSpace(ReaderURI))
            {
                return false;
            }

            // Establish the POST "readerConnect"
            string requestUri = ReaderURI + configurationReaderConnectPath;

            var content = new StringContent(configurationReaderConnectTrue);
            string result = Athena_PostRequest(requestUri, content);
            // The whole reply must equal "Connect to Reader", ignoring case. A null or blank reply
            // fails without any polling.
            if (!String.IsNullOrWhiteSpace(result) && String.Compare(result, "Connect to Reader", true) == 0)
            {
                ret = true;

                // How long will it take to make it to the connected state.  Takes about 4 total seconds to connect.
                // Going to wait up to 1 minute to get the connected string.
                retryCount = 0;
                // The connect reply is accepted before the reader finishes connecting, so
                // readerConnected is polled every 100 ms. 600 polls reach the 60000 ms limit, and
                // then false is returned.
                while (Athena_IsConnected() == false)
                {
                    Thread.Sleep(connectWaitTime_ms);
                    retryCount++;
                    // Only the sleep time counts toward the timeout. Each poll is a blocking GET
                    // of its own, so the real wait can run past 60 s.
                    if (connectWaitTime_ms * retryCount >= connectWaitTimeout_ms)
                    {
                        ret = false;
                        break;
                    }
                }
            }

            return ret;
        }

        // readerConnect: Cause the Reader to disconnect
        private bool Athena_ReaderDisconnect()
        {
            bool ret = false;

            if (String.IsNullOrWhiteSpace(ReaderURI))
            {
                return false;
            }

            // Establish the POST "readerDisconnect"
            string requestUri = ReaderURI + configurationReaderConnectPath;

            var content = new StringContent(configurationReaderConnectFalse);
            string result = Athena_PostRequest(requestUri, content);
            // Disconnect checks for the same reply text as connect, and a null reply compares as
            // unequal.
            if (String.Compare(result, "Connect to Reader", true) == 0)
            {
                ret = true;
            }

            return (ret);
        }

        // Determine if the reader is connected
        private bool Athena_IsConnected()
        {
            bool fRet = false;

            if (String.IsNullOrWhiteSpace(ReaderURI) == false)
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    // A null jsonStr from a failed request makes GetBytes throw, and that is
                    // caught here as a parse failure, leaving the result false.
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if (outDataPkt != null)
                    {
                        fRet = outDataPkt.readerConnected;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return fRet;
        }

        // Get the API version
        private string Athena_GetApiVersion()
        {
            string apiStr = "";

            if (String.IsNullOrWhiteSpace(ReaderURI) == false)
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (String.IsNullOrWhiteSpace(outDataPkt.restApiVersion) == false))
                    {
                        apiStr = outDataPkt.restApiVersion;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return apiStr;
        }

        // Get the FW version
        private string Athena_GetSwVersion()
        {
            string fwStr = "";

            if (String.IsNullOrWhiteSpace(ReaderURI) == false)
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (String.IsNullOrWhiteSpace(outDataPkt.readerFWVersion) == false))
                    {
                        fwStr = outDataPkt.readerFWVersion;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return fwStr;
        }

        // Get the HW version
        private string Athena_GetHwVersion()
        {
            string hwStr = "";

            if (String.IsNullOrWhiteSpace(ReaderURI) == false)
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (String.IsNullOrWhiteSpace(outDataPkt.readerHWVersion) == false))
                    {
                        hwStr = outDataPkt.readerHWVersion;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return hwStr;
        }

        // Get the reader model number
        private string Athena_GetReaderModel()
        {
            string retStr = readerModelUnknown;

            if (String.IsNullOrWhiteSpace(ReaderURI) == false)
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (String.IsNullOrWhiteSpace(outDataPkt.readerHWId) == false))
                    {
                        // The model is known only for this exact hardware ID, ignoring case;
                        // anything else, or no reply, reports "Unknown".
                        if (String.Compare(outDataPkt.readerHWId, readerHwIdAthena, true) == 0)
                        {
                            retStr = readerModelAthena;
                        }
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return retStr;
        }

        // Get the reader Id - BriraVo Athena does not have an id so the serial number is returned
        private string Athena_GetSerialNumber()
        {
            string idStr = "";

            if (String.IsNullOrWhiteSpace(ReaderURI) == false)
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (String.IsNullOrWhiteSpace(outDataPkt.readerSerialNumber) == false))
                    {
                        idStr = outDataPkt.readerSerialNumber;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return idStr;
        }

        // Determine if the antenna is tuning
        private bool? Athena_GetAntennaTuneStatus()
        {
            bool? fRet = null;

            if (String.IsNullOrWhiteSpace(ReaderURI) == false)
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (outDataPkt.autotuning != null))
                    {
                        // Tuning is on while any antenna port reports it.
                        fRet = outDataPkt.autotuning.Contains(true);
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return fRet;
        }

        private bool Athena_InitGpio()
        {
            // 1. Set the GPIOs to whatever directions is listed in the available gpio declarations
            // Initialize the inputs to being inputs
            if (GpioInputs != null)
            {
                foreach(int input in GpioInputs)
                {
                    Athena_SetGpioDirection(input, false);
                }
            }

            // Initilize the outputs to being outputs
            if (GpioOutputs != null)
            {
                foreach (int output in GpioOutputs)
                {
                    Athena_SetGpioDirection(output, true);
                }
            }

            return true;
        }

        // Set the GPIO pin to input or output
        private bool Athena_SetGpioDirection(int gpio, bool outputDir)
        {
            bool ret = false;

            // Set the GPIO_PIN to the output or input mode.
            GpioStatus.GpioPin gpioPin = GpioStatus.GetGpioPin(gpio);

            // Set the pin to pull.  If the output direction is set, the set the pull to 0 and the pin will show low.
            // If the input direction is set, set the pull to down and it will show a low value.
            GpioStatus.GpioPud gpioPud = GpioStatus.GpioPud.GPIO_PULL_DOWN;
            if (outputDir == true)
            {
                gpioPud = GpioStatus.GpioPud.GPIO_PULL_OFF;
            }

            // Create the setting
            GpioStatus oneGpio = new GpioStatus()
            {
                pin = GpioStatus.GpioPin.GPIO_PIN_0_.ToString(),
                value = GpioStatus.GpioValue.GPIO_VALUE_0_.ToString(),
                mode = GpioStatus.GetGpioDirection(outputDir).ToString(),
                pud = gpioPud.ToString()
            };

            // Write the object to a json string
            if (oneGpio != null)
            {
                // An out-of-range pin number is never posted and returns false, so the placeholder
                // pin 0 above is never sent.
                if (gpioPin != GpioStatus.GpioPin.GPIO_PIN_INVALID)
                {
                    oneGpio.pin = gpioPin.ToString();

                    MemoryStream ms = new MemoryStream();
                    DataContractJsonSerializer js = new DataContractJsonSerializer(oneGpio.GetType());
                    js.WriteObject(ms, oneGpio);
                    string writtenData = Encoding.UTF8.GetString(ms.ToArray());

                    if (!String.IsNullOrWhiteSpace(ReaderURI))
                    {
                        string requestUri = ReaderURI + gpioControlSetPath;

                        var content = new StringContent(writtenData.ToString());
                        string result = Athena_PostRequest(requestUri, content);
                        // The reply only has to begin with "OK!", ignoring case. A null reply
                        // sorts before the constant and counts as failure.
                        if (String.Compare(result, 0, gpioControlSetResultSuccess, 0, gpioControlSetResultSuccess.Length, true) == 0)
                        {
                            ret = true;
                        }
                    }
                }
            }

            return ret;
        }

        // Set the GPIO pin output to either 0 or 1
        private bool Athena_SetGpioOutput(int gpio, bool value)
        {
            bool ret = false;

            // Set the GPIO_PIN to the output or input mode.
            GpioStatus.GpioPin gpioPin = GpioStatus.GetGpioPin(gpio);

            // Create the setting
            GpioStatus oneGpio = new GpioStatus()
            {
                pin = GpioStatus.GpioPin.GPIO_PIN_0_.ToString(),
                value = GpioStatus.GetGpioValue(value).ToString(),
                mode = GpioStatus.GpioMode.GPIO_OUTPUT.ToString(),
                pud = GpioStatus.GpioPud.GPIO_PULL_OFF.ToString()
            };

            // Write the object to a json string
            if (oneGpio != null)
            {
                if (gpioPin != GpioStatus.GpioPin.GPIO_PIN_INVALID)
                {
                    oneGpio.pin = gpioPin.ToString();

                    MemoryStream ms = new MemoryStream();
                    DataContractJsonSerializer js = new DataContractJsonSerializer(oneGpio.GetType());
                    js.WriteObject(ms, oneGpio);
                    string writtenData = Encoding.UTF8.GetString(ms.ToArray());

                    if (!String.IsNullOrWhiteSpace(ReaderURI))
                    {
                        string requestUri = ReaderURI + gpioControlSetPath;

                        var content = new StringContent(writtenData.ToString());
                        string result = Athena_PostRequest(requestUri, content);
                        if (String.Compare(result, 0, gpioControlSetResultSuccess, 0, gpioControlSetResultSuccess.Length, true) == 0)
                        {
                            ret = true;
                        }
                    }
                }
            }

            return ret;
        }

        // Get the GPIO pin input which is either 0 or 1
        private bool Athena_GetGpioInput(int gpio)
        {
            bool gpioVal = false;

            if (String.IsNullOrWhiteSpace(ReaderURI) == false)
            {
                // Construct the URI command
                string requestUri = ReaderURI + gpioControlGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    GpioStatusPins outDataPkt = new GpioStatusPins();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as GpioStatusPins;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (outDataPkt.pins != null))
                    {
                        // Find the correct gpio value in the array
                        string gpioStr = GpioStatus.GetGpioPin(gpio).ToString();
                        // The reader reports pins by enum name, so the lookup compares against the
                        // same name text GetGpioPin gives; a pin missing from the reply reads as
                        // false.
                        GpioStatus pinData = outDataPkt.pins.FirstOrDefault(pin => String.Compare(pin.pin, gpioStr) == 0);
                        if (pinData != null)
                        {
                            // The comparison is exact and case-sensitive. Any value other than the
                            // GPIO_VALUE_1_ name, including a missing value, reads as 0.
                            if (String.Compare(pinData.value, GpioStatus.GpioValue.GPIO_VALUE_1_.ToString()) == 0)
                            {
                                gpioVal = true;
                            }
                        }
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return gpioVal;
        }

        // Determine which antennas are available
        private IList<int> Athena_GetAvailableAntenna()
        {
            IList<int> availableAntennas = new List<int>();

            if (availableAntennas != null)
            {
                if (!String.IsNullOrWhiteSpace(ReaderURI))
                {
                    // Construct the URI command
                    string requestUri = ReaderURI + configurationAntennasPath; ;
                    string getString = Athena_GetRequest(requestUri);
                    int avail;
                    Int32.TryParse(getString, out avail);
                    // A reply that is not a number leaves avail at 0 and adds no ports, which
                    // leads to the fallback below. A count of 2 gives ports 1 and 2.
                    for (int index = 1; index < avail + 1; index++)
                    {
                        availableAntennas.Add(index);
                    }

                    // If not available, get the information from the configuration
                    if (availableAntennas.Count <= 0)
                    {
                        requestUri = ReaderURI + configurationGetPath;

                        // Get the configuration data
                        getString = Athena_GetRequest(requestUri);

                        // De-serialize the json string into the class.  If it doesn't parse, processing will just
                        // skip the re-association step because class won't be populated.
                        try
                        {
                            ConfigurationGetData outDataPkt = new ConfigurationGetData();
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(getString));
                            DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                            outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                            ms.Close();

                            // Did we get good data back from the server?
                            if ((outDataPkt != null) && (outDataPkt.antennas != null))
                            {
                                // This counts every entry in the antennas array, connected or not,
                                // so a reply of [true,false] still makes ports 1 and 2 available.
                                for (int index = 1; index <= outDataPkt.antennas.Length; index++)
                                {
                                    availableAntennas.Add(index);
                                }
                            }
                        }
                        catch
                        {
                            // Didn't serialize correctly.  Processing can just skip the additional step.
                        }
                    }
                }
            }

            return availableAntennas;
        }

        // Enable the antennas listed in the list
        private bool Athena_EnableAntenna(List<int> enablesList)
        {
            if (enablesList == null)
            {
                return false;
            }

            // Calculate the bitmap version of the setting
            bool ret = false;
            int antennaSelectionBitmap = 0;
            foreach(int antennaSel in enablesList)
            {
                if (antennaSel > 0)
                {
                    // Port n sets bit n-1, so ports 1 and 2 give 1 | 2 = 3. Entries of zero or
                    // below add no bit, and a duplicate port sets the same bit again.
                    antennaSelectionBitmap |= (int)Math.Pow(2, (antennaSel - 1));
                }
            }

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationAntennaSelectionPath;

                var setVal = antennaSelectionBitmap.ToString();
                var content = new StringContent(setVal);
                string result = Athena_PostRequest(requestUri, content);
                // Only the reply prefix is compared, case-insensitively, because the reader
                // appends the selected ports after it.
                if (String.Compare(result, 0, configurationAntennaSelectionResultSuccess, 0, configurationAntennaSelectionResultSuccess.Length, true) == 0)
                {
                    ret = true;
                }
            }

            return (ret);
        }

        // Determine which antennas are connected
        private IList<int> Athena_GetConnectedAntenna()
        {
            IList<int> connectedAntennas = new List<int>();

            if (connectedAntennas != null)
            {
                if (!String.IsNullOrWhiteSpace(ReaderURI))
                {
                    // Construct the URI command
                    string requestUri = ReaderURI + configurationGetPath;

                    // Get the configuration data
                    string jsonStr = Athena_GetRequest(requestUri);

                    // De-serialize the json string into the class.  If it doesn't parse, processing will just
                    // skip the re-association step because class won't be populated.
                    try
                    {
                        ConfigurationGetData outDataPkt = new ConfigurationGetData();
                        MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                        DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                        outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                        ms.Close();

                        // Did we get good data back from the server?
                        if ((outDataPkt != null) && (outDataPkt.antennas != null))
                        {
                            // Port numbers are the 1-based positions of true entries, so
                            // [true,false] gives only port 1.
                            for (int antIndex = 0; antIndex < outDataPkt.antennas.Length; antIndex++)
                            {
                                if (outDataPkt.antennas[antIndex] != false)
                                {
                                    connectedAntennas.Add(antIndex + 1);
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Didn't serialize correctly.  Processing can just skip the additional step.
                    }
                }
            }

            return connectedAntennas;
        }

        // Determine if the antenna tuning functionality is supported
        private bool Athena_IsAntennaTuningSupported()
        {
            return true;
        }

        // Request to tune the antenna
        private bool Athena_TuneAntenna()
        {
            bool retVal = false;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                // Setup the request for Run Mode
                string requestUri = ReaderURI + configurationTuneAntennaPath;

                var content = new StringContent("");
                string result = Athena_PostRequest(requestUri, content);
                // The result reflects only the tune request's reply prefix, not how the wait below
                // ends.
                if (String.Compare(result, 0, configurationTuneAntennaResultSuccess, 0, configurationTuneAntennaResultSuccess.Length, true) == 0)
                {
                    retVal = true;
                }

                // Wait for the antenna to finish tuning
                bool? fStatus = true;
                // Starts at true so the tune status is read at least once. The loop ends when
                // autotuning is false or the status cannot be read (null), and it has no time
                // limit.
                while (fStatus == true)
                {
                    fStatus = Athena_GetAntennaTuneStatus();
                    if (fStatus != true)
                    {
                        break;
                    }

                    Thread.Sleep(100);
                }
            }

            return retVal;
        }

        // Query what the Reader Temp is in Centigrade, the Constant InvalidReaderTemp is OK, but better to be precise
        private int Athena_GetRadioTemp()
        {
            return InvalidReaderTemp;
        }

        // Query if not reporting the radio temp
        private bool Athena_IsRadioTempSupported()
        {
            return false;
        }

        // Query the region currently set
        private string Athena_GetCurrentRegion()
        {
            string currRegion = "";

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (String.IsNullOrWhiteSpace(outDataPkt.frequencyBand) == false))
                    {
                        currRegion = outDataPkt.frequencyBand;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return currRegion;
        }

        // Set the current region
        private bool Athena_SetCurrentRegion(string setRegion)
        {
            bool ret = false;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                if (setRegion != null)
                {
                    string requestUri = ReaderURI + configurationFreqBandPath;

                    var content = new StringContent(setRegion);
                    try
                    {
                        Athena_PostRequest(requestUri, content);

                        // Verify the value changed as intended to ensure no errors.
                        string verifyRegion = Athena_GetCurrentRegion();
                        if (String.Compare(verifyRegion, setRegion, true) == 0)
                        {
                            ret = true;
                            currentRegion = verifyRegion;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return ret;
        }

        // Query the list of supported regions (frequency bands)
        private List<string> Athena_GetSupportedRegions()
        {
            List<string> ret = null;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationFreqBandsPath;

                try
                {

                    string getStr = Athena_GetRequest(requestUri);
                    if (!String.IsNullOrWhiteSpace(getStr))
                    {
                        // Serialize the individual packets
                        try
                        {
                            // De-serialize the json string into the class.  If it doesn't parse, processing will just
                            // skip the re-association step because class won't be populated.
                            List<string> outDataPkt = new List<string>();
                            MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(getStr));
                            DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                            outDataPkt = js.ReadObject(ms) as List<string>;
                            ms.Close();

                            // Did we get good data back from the server?
                            if (outDataPkt != null)
                            {
                                ret = outDataPkt;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                }
            }

            // If the supported regions could not be determined, simply init the
            // object with an empty list.
            if (ret == null)
            {
                ret = new List<string>();
            }

            return ret;
        }

        // Query the current RF Power settings - two antenna are supported, so power is in []
        private int[] Athena_GetPower()
        {
            int[] powerList = null;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationGetPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationGetData outDataPkt = new ConfigurationGetData();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationGetData;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (outDataPkt.power != null) && (outDataPkt.power.Length > 0))
                    {
                        powerList = outDataPkt.power;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return powerList;
        }

        // Set the current RF Power settings
        private bool Athena_SetPower(int[][] powerList)
        {
            if (powerList == null)
            {
                return false;
            }

            bool fRet = false;

            try
            {
                // Ensure that these antennas are selected - pass this list to a method
                List<int> antList = new List<int>();
                for (int opIndex = 0; opIndex < powerList.Count(); opIndex++)
                {
                    int antIndex = powerList[opIndex][0];
                    antList.Add(antIndex);
                }
                // The selection bitmap is built only from the antenna numbers in this request, so
                // any port not listed here is deselected on the reader before power is written.
                Athena_EnableAntenna(antList);

                // Read the current list
                int[] getPwrList = Athena_GetPower();
                // If the current power cannot be read, nothing is posted and the method returns
                // false, although the antenna selection above has already been sent.
                if ((getPwrList != null) && (getPwrList.Length > 0))
                {
                    // Clone the list so that we can change what we want
                    int[] setPwrList = (int[])getPwrList.Clone();
                    if ((setPwrList != null) && (setPwrList.Length > 0))
                    {
                        // Change the list slightly
                        for (int opIndex = 0; opIndex < powerList.Count(); opIndex++)
                        {
                            int antIndex = powerList[opIndex][0];
                            int pwrIndex = powerList[opIndex][1];
                            // Antenna numbers are 1-based and must fit the array the reader
                            // reported; numbers outside 1..Length are skipped silently, so their
                            // power stays as read.
                            if ((antIndex >= 1) && (antIndex <= setPwrList.Length))
                            {
                                // Incoming power is in centi-dBm and the reader takes whole dBm,
                                // so integer division drops the remainder: 2750 becomes 27 and
                                // 2799 also becomes 27.
                                setPwrList[antIndex - 1] = pwrIndex / radioPowerMultiplier;
                            }
                        }

                        // Build the string to send to the server
                        if (!String.IsNullOrWhiteSpace(ReaderURI))
                        {
                            string requestUri = ReaderURI + configurationPowerPath;

                            // Make the string.
                            string sendStr = "[" + String.Join(",", setPwrList) + "]";

                            // "[27,0]"  one antenna on, one antenna off
                            // "[27,27]"  two antennas on
                            var content = new StringContent(sendStr);
                            // The POST reply is not checked; true only means a request was built
                            // and sent.
                            Athena_PostRequest(requestUri, content);
                            fRet = true;
                        }
                    }
                }
            }
            catch
            {
            }

            return (fRet);
        }

        // Query the minimum power range setting value
        private int Athena_GetPowerMin()
        {
            int minVal = 0;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationPowerMinMaxPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationPowerMinMax outDataPkt = new ConfigurationPowerMinMax();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationPowerMinMax;
                    ms.Close();

                    // Did we get good data back from the server?
                    if (outDataPkt != null)
                    {
                        minVal = outDataPkt.MIN;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            // Configured in dBm, but must return in centidBm
            return (minVal * radioPowerMultiplier);
        }

        // Query the maximum power range setting value
        private int Athena_GetPowerMax()
        {
            int maxVal = 0;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                // Construct the URI command
                string requestUri = ReaderURI + configurationPowerMinMaxPath;

                // Get the configuration data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    ConfigurationPowerMinMax outDataPkt = new ConfigurationPowerMinMax();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as ConfigurationPowerMinMax;
                    ms.Close();

                    // Did we get good data back from the server?
                    if (outDataPkt != null)
                    {
                        maxVal = outDataPkt.MAX;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            // Configured in dBm, but must return in centidBm
            return (maxVal * radioPowerMultiplier);
        }

        // SetSession - see the TagReaderRadioSession enumeration
        private bool Athena_SetSession(TagReaderRadioSession session)
        {
            bool fRet = false;

            // Select the number that matches the AthenaSession values from the setting.
            int sessionVal = 0;
            switch (session)
            {
                case TagReaderRadioSession.S0:
                    {
                        sessionVal = AthenaSessionS0; 
                        break;
                    }
                case TagReaderRadioSession.S1:
                    {
                        sessionVal = AthenaSessionS1; 
                        break;
                    }
                case TagReaderRadioSession.S2:
                    {
                        sessionVal = AthenaSessionS2;
                        break;
                    }
                case TagReaderRadioSession.S3:
                    {
                        sessionVal = AthenaSessionS3;
                        break;
                    }
            }

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationSessionPath;

                // These setters always return true when a URI is set, because the POST reply is
                // never checked.
                var content = new StringContent(sessionVal.ToString());
                Athena_PostRequest(requestUri, content);
                fRet = true;
            }

            return (fRet);
        }

        // SetTarget - see the TagReaderRadioTarget enumeration
        private bool Athena_SetTarget(TagReaderRadioTarget target)
        {
            bool fRet = false;

            // Select the number that matches the AthenaTarget values from the setting
            int targetVal = 0;
            switch (target)
            {
                case TagReaderRadioTarget.A:
                    {
                        targetVal = AthenaTargetA;
                        break;
                    }
                case TagReaderRadioTarget.B:
                    {
                        targetVal = AthenaTargetB;
                        break;
                    }
                case TagReaderRadioTarget.AB:
                case TagReaderRadioTarget.BA:
                    {
                        // A/B or B/A not supported by Athena
                        break;
                    }
            }

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationTargetPath;

                var content = new StringContent(targetVal.ToString());
                Athena_PostRequest(requestUri, content);
                fRet = true;
            }

            return (fRet);
        }

        // SetRadioLinkFrequency will set the frequency at which the reader radio communicates with
        // the tag.  The TagReaderRadioBlf enumeration lists the available frequencies.
        private bool Athena_SetRadioBlf(TagReaderRadioBlf blf)
        {
            bool fRet = false;

            // Select the number that matches the AthenaBlf value from the setting - default AthenaBlf160kHz (6)
            int blfVal = 6;
            switch (blf)
            {
                case TagReaderRadioBlf.Blf160kHz:
                    {
                        blfVal = AthenaBlf160kHz;
                        break;
                    }
                case TagReaderRadioBlf.Blf250kHz:
                    {
                        blfVal = AthenaBlf256kHz;
                        break;
                    }
                case TagReaderRadioBlf.Blf640kHz:
                    {
                        blfVal = AthenaBlf640kHz;
                        break;
                    }
            }

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationLinkFreqPath;

                var content = new StringContent(blfVal.ToString());
                Athena_PostRequest(requestUri, content);
                fRet = true;
            }

            return (fRet);
        }

        // This method will set the encoding used to communicate with tags. The TagReaderRadioEncoding
        // enumeration lists the available encoding settings.
        private bool Athena_SetEncoding(TagReaderRadioEncoding encoding)
        {
            bool fRet = false;

            // Select the number that matches the AthenaEncode values from the setting - default AthenaEncodeM8 (3)
            int encodeVal = 3;
            switch (encoding)
            {
                case TagReaderRadioEncoding.FM0:
                    {
                        encodeVal = AthenaEncodeFM0;
                        break;
                    }
                case TagReaderRadioEncoding.M2:
                    {
                        encodeVal = AthenaEncodeM2;
                        break;
                    }
                case TagReaderRadioEncoding.M4:
                    {
                        encodeVal = AthenaEncodeM4;
                        break;
                    }
                case TagReaderRadioEncoding.M8:
                    {
                        encodeVal = AthenaEncodeM8;
                        break;
                    }
            }

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationEncodePath;

                var content = new StringContent(encodeVal.ToString());
                Athena_PostRequest(requestUri, content);
                fRet = true;
            }

            return (fRet);
        }

        // This method sets the TARI, the default setting is 25 microsec.
        private bool Athena_SetTari(TagReaderRadioTari tari)
        {
            bool fRet = false;

            // Select the number that matches the AthenaTari values from the setting - default AthenaTari25us (2)
            int tariVal = 2;
            switch (tari)
            {
                case TagReaderRadioTari.Tari25us:
                    {
                        tariVal = AthenaTari25us;
                        break;
                    }
                case TagReaderRadioTari.Tari12_5us:
                    {
                        tariVal = AthenaTari12_5us;
                        break;
                    }
                case TagReaderRadioTari.Tari6_25us:
                    {
                        tariVal = AthenaTari6_25us;
                        break;
                    }
            }

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationTariPath;

                var content = new StringContent(tariVal.ToString());
                Athena_PostRequest(requestUri, content);
                fRet = true;
            }

            return (fRet);
        }

        // Sets the Q for the Athena device.  If dynamic Q is used then this setting is ignored.
        // If however it fixed Q, then the setting is allowed between 0 and 15.
        private bool Athena_SetQ(bool useDynamic, int qValue = 0)
        {
            bool fRet = false;
            int qVal = qValue;

            // Select the number that matches the AthenaQ values from the setting - default: dynamic Q (6)
            if (useDynamic == true)
            {
                qVal = AthenaQDefault;
            }
            else
            {
                // A fixed Q is clamped to 0..15: -3 becomes 0 and 20 becomes 15.
                if (qValue < AthenaQMin)
                {
                    qVal = AthenaQMin;
                }
                else if (qValue > AthenaQMax)
                {
                    qVal = AthenaQMax;
                }
            }

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationQPath;

                var content = new StringContent(qVal.ToString());
                Athena_PostRequest(requestUri, content);
                fRet = true;
            }

            return (fRet);
        }

        // Set whether the reader is in Continuous Mode or not
        private bool Athena_SetContinuousMode(bool mode)
        {
            bool fRet = false;

            // Construct the URI command
            string requestUri = ReaderURI + configurationContinuousModePath;

            StringContent content;
            if (mode == true)
            {
                content = new StringContent(configurationContinuousModeTrue);
            }
            else
            {
                content = new StringContent(configurationContinuousModeFalse);
            }
            var result = Athena_PostRequest(requestUri, content);
            if (mode == true)
            {
                // The full reply must match the expected confirmation text, ignoring case; a null
                // reply from a failed request fails.
                if (String.Compare(result, configurationContinuousModeResultTrue, true) == 0)
                {
                    fRet = true;
                }
            }
            else
            {
                if (String.Compare(result, configurationContinuousModeResultFalse, true) == 0)
                {
                    fRet = true;
                }
            }

            return fRet;
        }

        // Set whether the reader is to perform a Single Measurement or not
        private bool Athena_SetSingleMeasurementMode(bool mode)
        {
            bool fRet = false;

            // Construct the URI command
            string requestUri = ReaderURI + configurationSingleMeasurementModePath;

            StringContent content;
            if (mode == true)
            {
                content = new StringContent(configurationSingleMeasurementModeTrue);
            }
            else
            {
                content = new StringContent(configurationSingleMeasurementModeFalse);
            }

            var result = Athena_PostRequest(requestUri, content);
            if (mode == true)
            {
                if (String.Compare(result, configurationSingleMeasurementModeResultTrue, true) == 0)
                {
                    fRet = true;
                }
            }
            else
            {
                if (String.Compare(result, configurationSingleMeasurementModeResultFalse, true) == 0)
                {
                    fRet = true;
                }
            }

            return fRet;
        }

        // Start a single measurement
        private bool Athena_RunSingleMeasurement(bool wait)
        {
            bool ret = false;
            string requestUri;
            StringContent content;

            requestUri = ReaderURI + configurationRunSingleMeasurementPath;
            content = new StringContent(configurationRunSingleMeasurementTrue);
            var result = Athena_PostRequest(requestUri, content);

            // Wait for the last measurement to complete
            if (wait == true)
            {
                requestUri = ReaderURI + configurationWaitForMeasurementPath;
                content = new StringContent(configurationWaitForMeasurementTrue);
                result = Athena_PostRequest(requestUri, content);
                // The reply to the run request itself is not checked; only the wait reply decides
                // the result.
                if (String.Compare(result, configurationWaitForMeasurementResultTrue, true) == 0)
                {
                    ret = true;
                }
            }
            else
            {
                // For non-blocking mode, we just return "true"
                ret = true;
            }

            return ret;
        }

        // Method to retrieve all of the tag data of the last reading query.  Function will return null if
        // data is not usable or valid.  Otherwise, contains SensorDataArray containing SensorData in it.
        private SensorDataArray Athena_GetLastReadData()
        {
            SensorDataArray lastData = null;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                // Construct the URI command
                string requestUri = ReaderURI + sensorsLastPath;

                // Get the sensor data
                string jsonStr = Athena_GetRequest(requestUri);

                // De-serialize the json string into the class.  If it doesn't parse, processing will just
                // skip the re-association step because class won't be populated.
                try
                {
                    SensorDataArray outDataPkt = new SensorDataArray();
                    MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonStr));
                    DataContractJsonSerializer js = new DataContractJsonSerializer(outDataPkt.GetType());
                    outDataPkt = js.ReadObject(ms) as SensorDataArray;
                    ms.Close();

                    // Did we get good data back from the server?
                    if ((outDataPkt != null) && (outDataPkt.HasData() == true) && (outDataPkt.HasValidTimestamp()) &&
                            (outDataPkt.ConvertTimestamp() == true))
                    {
                        lastData = outDataPkt;
                    }
                }
                catch
                {
                    // Didn't serialize correctly.  Processing can just skip the additional step.
                }
            }

            return (lastData);
        }

        // Private function to encapsulate the shared setup data between the two reading types
        private bool Athena_InitReading()
        {
            bool ret = false;
            bool ok1 = false, ok2 = false, ok3 = false, ok4 = false, ok5 = false;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                // Setup the request for Hopping Mode
                ok1 = true;
                string requestUri = ReaderURI + configurationHoppingEnabledPath;
                var content = new StringContent(configurationHoppingEnabledTrue);
                var result = Athena_PostRequest(requestUri, content);
                if (String.Compare(result, configurationHoppingEnabledResultTrue, true) == 0)
                {
                    // Good to go
                    ok2 = true;
                }

                // Setup the request for Query Mode - FIND_AND_READ.
                ok3 = true;
                requestUri = ReaderURI + configurationReadoutsModePath;
                content = new StringContent(configurationReadoutsModeFindAndRead);
                result = Athena_PostRequest(requestUri, content);
                if (String.Compare(result, configurationReadoutsModeResultFindAndRead, true) == 0)
                {
                    // Good to go
                    ok4 = true;
                }

                // Setup the request for Run Mode
                requestUri = ReaderURI + configurationRunContinuousWavePath;
                content = new StringContent(configurationRunContinuousWaveFalse);
                result = Athena_PostRequest(requestUri, content);
                if (String.Compare(result, configurationRunContinuousWaveResultFalse, true) == 0)
                {
                    ok5 = true;
                }

                // ok1 and ok3 are always true once a URI is set, so the result depends on the
                // three reply checks.
                if (ok1 && ok2 && ok3 && ok4 && ok5)
                {
                    ret = true;
                }
            }

            return ret;
        }

        // Method to start continuous reading
        private bool Athena_StartContinuousReading()
        {
            bool ret = false;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationStartReadingPath;

                var content = new StringContent(configurationStartReadingTrue);
                var result = Athena_PostRequest(requestUri, content);
                if (String.Compare(result, configurationStartReadingResultTrue, true) == 0)
                {
                    ret = true;
                }
            }

            return ret;
        }

        // Method to stop continuous reading
        private bool Athena_StopContinuousReading()
        {
            bool ret = false;

            if (!String.IsNullOrWhiteSpace(ReaderURI))
            {
                string requestUri = ReaderURI + configurationStartReadingPath;

                var content = new StringContent(configurationStartReadingFalse);
                var result = Athena_PostRequest(requestUri, content);
                if (String.Compare(result, configurationStartReadingResultFalse, true) == 0)
                {
                    ret = true;
                }
            }

            return ret;
        }

        ///////////////////////////  Class TagReader overrides ///////////////////////////

        // Static factory method
        public static TagReader Reader_CreateAndInitialize(TagReaderPortType portType, string portName)
        {
            AthenaReader newReader = new AthenaReader();
            bool validRead = false;

            if (portType == TagReaderPortType.Ip)
            {
                // Create the URI of the reader.  Note, reader does not respond to http://ip/ , but does for http://ip address/configuration/get
                // In addition, AthenaReaders are known as Long Range Readers.
                newReader.readerURI = "http://" + portName;

                // Execute the init steps.  Connect to the reader
                bool fConnect = newReader.Athena_ReaderConnect();
                if (fConnect == true)
                {
                    validRead = true;
                }

            }

            // Reader details are filled in only after a good connect. A failed connect returns
            // null, and the reader is not told to disconnect.
            if ((newReader != null) && (validRead != false))
            {
                newReader.readerMfg = readerMfgBriraVo;
                newReader.readerPort = portName;
                newReader.readerPortType = portType;
                newReader.readerType = TagReaderType.BriraVo;
                newReader.radioReadTimeSetting = DefaultReadTime;

                newReader.Athena_InitGpio();

                newReader.availableAntennaPorts = newReader.Athena_GetAvailableAntenna();
                newReader.connectedAntennaPorts = newReader.Athena_GetConnectedAntenna();
                newReader.readerRadioTemp = newReader.Athena_GetRadioTemp();
                newReader.currentRegion = newReader.Athena_GetCurrentRegion();
                newReader.supportedRegions = newReader.Athena_GetSupportedRegions();
                newReader.readerModel = newReader.Athena_GetReaderModel();
                // The serial number is used as the reader ID, and it is empty if the query fails.
                newReader.readerId = newReader.Athena_GetSerialNumber();    // Athena does not have an ID so uses the serial number
                newReader.apiVersion = newReader.Athena_GetApiVersion();
                newReader.softwareVersion = newReader.Athena_GetSwVersion();
                newReader.hardwareVersion = newReader.Athena_GetHwVersion();
            }
            else if ((newReader != null) && !validRead)
            {
                newReader = null;
            }

            return newReader;
        }

        // Shutdown any connections and references
        protected override void Reader_Close()
        {
            Athena_ReaderDisconnect();
        }

        // Athena's radio read time
        protected override int Reader_GetDefaultRadioReadTime()
        {
            return DefaultReadTime;
        }

        // Set the radio power from the handler
        protected override void Reader_SetReaderPower(RadioPowerHandler radioPowerHandler)
        {
            if (radioPowerHandler == null)
            {
                return;
            }
            // With no port selected, nothing is sent; the global power only reaches ports chosen
            // through Reader_SelectAntenna.
            if (selectedAntennaPorts.Count > 0)
            {
                int[][] pwrList = new int[selectedAntennaPorts.Count][];

                // Generate the power setting list
                for(int antIndex = 0; antIndex < selectedAntennaPorts.Count; antIndex++)
                {
                    // Get the nth antenna
                    int antNum = selectedAntennaPorts[antIndex];

                    // Get its power setting
                    int antPwr = radioPowerHandler.GetRadioPower(antNum);

                    // Build the power setting.
                    pwrList[antIndex] = new int[] { antNum, antPwr };
                }

                // Send the block
                Athena_SetPower(pwrList);
            }
        }

        // Set the radio power to the value provided
        protected override void Reader_SetReaderPower(int radioPower)
        {
            // Build the list
            if (selectedAntennaPorts.Count > 0)
            {
                int[][] pwrList = new int[selectedAntennaPorts.Count][];
                for (int antIndex = 0; antIndex < selectedAntennaPorts.Count; antIndex++)
                {
                    int antNum = selectedAntennaPorts[antIndex];

                    pwrList[antIndex] = new int[] { antNum, radioPower };
                }

                Athena_SetPower(pwrList);
            }
        }

        // Query the minimum radio power
        protected override int Reader_RadioPowerMin()
        {
            return radioPowerMin;
        }

        // Query the maximum radio power
        protected override int Reader_RadioPowerMax()
        {
            return radioPowerMax;
        }

        // Query and update the radio power minimum and maximum values
        protected override bool Reader_UpdateRadioPowerMinMax()
        {
            // Initialize.  If failed, values will be default.
            bool ret = false;
            radioPowerMin = 0;
            radioPowerMax = 0;

            // Power limits are queried only once a region is known; until then both stay 0 and
            // false is returned.
            if (!String.IsNullOrWhiteSpace(currentRegion))
            {
                radioPowerMin = Athena_GetPowerMin();
                radioPowerMax = Athena_GetPowerMax();
                ret = true;
            }

            return ret;
        }

        // Is the radio temp supported
        protected override bool Reader_IsRadioTempSupported()
        {
            return Athena_IsRadioTempSupported();
        }

        // Is the read time supported.  ON Semi Athena's readTime is per collection not per tag
        protected override bool Reader_IsReadTimeSupported()
        {
            return false;
        }

        // Query the radio read time minimum
        protected override int Reader_ReadTimeMin()
        {
            return (readTimeMin);
        }

        // Query the radio read time maximum
        protected override int Reader_ReadTimeMax()
        {
            return (readTimeMax);
        }

        protected override bool Reader_IsContinuousReadSupported()
        {
            return false;
        }

        // Query the region currently set
        protected override string Reader_GetCurrentRegion()
        {
            // This returns the cached value from creation or the last confirmed set; it does not
            // query the reader.
            return this.currentRegion;
        }

        // Set the current region
        protected override bool Reader_SetCurrentRegion(string setRegion)
        {
            bool ret = false;

            if (supportedRegions != null)
            {
                // Asking for the region already set returns false and sends nothing.
                if (String.Compare(setRegion, currentRegion, true) != 0)
                {
                    // The region is looked up in the reader's own list ignoring case, and the
                    // spelling from that list is what gets sent.
                    string selectRegion = supportedRegions.FirstOrDefault(item => String.Compare(item, setRegion, true) == 0);
                    if (selectRegion != null)
                    {
                        ret = Athena_SetCurrentRegion(selectRegion);
                    }
                }
            }

            return ret;
        }

        // Get the available regions
        protected override List<string> Reader_GetAvailableRegions()
        {
            // Somehow, this method gets called too early sometimes and the supported regions list is empty.
            // As a work around, check for the list to come back empty, and retry the query once.
            if ((supportedRegions == null) || (supportedRegions.Count <= 0))
            {
                supportedRegions = Athena_GetSupportedRegions();
            }

            return supportedRegions;
        }

        // Determine if an index is among the available antennas ports.  Notice, port indexes are 1-based not 0-based.
        protected override bool Reader_IsAntennaAvailable(int index)
        {
            bool ret = false;

            if (availableAntennaPorts != null)
            {
                if (availableAntennaPorts.Contains(index) == true)
                {
                    ret = true;
                }
            }

            return ret;
        }

        // Determine if an index is among the connected antennas ports.  Notice, port indexes are 1-based not 0-based.
        protected override bool Reader_IsAntennaConnected(int index)
        {
            bool ret = false;

            if (connectedAntennaPorts != null)
            {
                if (connectedAntennaPorts.Contains(index) == true)
                {
                    ret = true;
                }
            }

            return ret;
        }

        // Set which antenna port index is to be used for reading.
        protected override void Reader_SelectAntenna(int index, bool setting)
        {
            // The list never holds the same port twice, and selecting or removing a port that is
            // already in that state does nothing.
            if (selectedAntennaPorts.Contains(index) == true)
            {
                if (setting == false)
                {
                    selectedAntennaPorts.Remove(index);
                }
            }
            else
            {
                if (setting == true)
                {
                    selectedAntennaPorts.Add(index);
                }
            }
        }

        // Detect if the antenna tuning functionality is supported
        protected override bool Reader_IsAntennaTuningSupported()
        {
            return Athena_IsAntennaTuningSupported();
        }

        // Request to tune the antenna
        protected override bool Reader_TuneAntenna()
        {
            return (Athena_TuneAntenna());
        }

        // Get the GPIO values for the outputs
        protected override int[] Reader_GetAvailableGpioOutputs()
        {
            // A copy is returned so callers cannot change the pin lists used to check GPIO
            // requests.
            int[] outputs = (int[])GpioOutputs.Clone();
            return outputs;
        }

        // Set GPIO pins (Run another command after this)
        protected override bool Reader_SetGpioOutput(int gpio, bool value)
        {
            bool ret = false;

            // Make sure the pin is included in the list of available pins.
            if (GpioOutputs.Contains(gpio))
            {
                ret = Athena_SetGpioOutput(gpio, value);
            }

            return ret;
        }

        // Get the available GPIO input values
        protected override int[] Reader_GetAvailableGpioInputs()
        {
            int[] inputs = (int[])GpioInputs.Clone();
            return inputs;
        }

        // Get GPIO pin values (Run another command after this)
        protected override bool Reader_GetGpioInput(int gpio)
        {
            bool ret = false;

            // Make sure the pin is included in the list of available pins.
            if (GpioInputs.Contains(gpio))
            {
                ret = Athena_GetGpioInput(gpio);
            }

            return ret;
        }

        // Read with a Scan (RSSI Only)
        protected override bool Reader_ScanForTags(int readTime)
        {
            bool ret = false;

            // Note: Doesn't ever track # of successful tag scans
            if (Athena_RunSingleMeasurement(true) == true)
            {
                // Get the data
                SensorDataArray lastData = Athena_GetLastReadData();
                // True means the reader returned usable data, even if no tag passed the checks
                // below.
                if (lastData != null)
                {
                    ret = true;
                }


                if ((lastData != null) && lastData.IsValid() && lastData.HasData())
                {
                    foreach (SensorData tag in lastData.GetTags())
                    {
                        if (tag.IsValid())
                        {
                            string epc = tag.GetEpc();
                            int freq = tag.GetFrequency();
                            int antenna = tag.GetAntenna();
                            DateTime ts = lastData.GetTimestamp();
                            tagManager.UpdateTagWithEpc(epc, antenna, freq, ts);
                        }
                    }
                }
            }

            return ret;
        }

        // Read with just a query for model number
        protected override bool Reader_ReadModelNumber(int readTime)
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            // Get the last data read
            SensorDataArray lastData = Athena_GetLastReadData();
            if (lastData != null)
            {
                ret = true;
            }

            if ((lastData != null) && lastData.IsValid() && lastData.HasData())
            {
                foreach (SensorData tag in lastData.GetTags())
                {
                    // Validify that the packet is good
                    if (tag.IsValid(checkModel: true, checkTempCal: false))
                    {
                        string model = tag.GetModel();
                        string epc = tag.GetEpc();
                        int freq = tag.GetFrequency();
                        int antenna = tag.GetAntenna();
                        DateTime ts = lastData.GetTimestamp();
                        if (model != null)
                        {
                            // Process the model data
                            tagManager.UpdateTagWithModel(model, epc, antenna, freq, ts);
                        }
                    }
                }
            }

            return ret;
        }

        // Read with a Query for the Temperature Calibration
        protected override bool Reader_ReadTempCal(int readTime)
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            // Get the data
            SensorDataArray lastData = Athena_GetLastReadData();
            if (lastData != null)
            {
                ret = true;
            }
            if ((lastData != null) && lastData.IsValid() && lastData.HasData())
            {
                foreach (SensorData tag in lastData.GetTags())
                {
                    if (tag.IsValid(checkModel: false, checkTempCal: true))
                    {
                        int tempCalC1 = tag.GetTempCalCode1();
                        int tempCalC2 = tag.GetTempCalCode2();
                        int tempCalT1 = tag.GetTempCalTemp1();
                        int tempCalT2 = tag.GetTempCalTemp2();
                        string epc = tag.GetEpc();
                        int freq = tag.GetFrequency();
                        int antenna = tag.GetAntenna();
                        DateTime ts = lastData.GetTimestamp();
                        tagManager.UpdateTagWithTempCalibration(tempCalC1, tempCalT1, tempCalC2, tempCalT2, epc, antenna, freq, ts);
                    }
                }
            }

            return ret;
        }

        // Read with a Query for the Temperature
        protected override bool Reader_ReadTemp(int readTime)
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            // Get the data
            SensorDataArray lastData = Athena_GetLastReadData();
            if (lastData != null)
            {
                ret = true;
            }
            if ((lastData != null) && lastData.IsValid() && lastData.HasData())
            {
                foreach (SensorData tag in lastData.GetTags())
                {
                    if (tag.IsValid() && tag.HasTempData())
                    {
                        int tempCode = tag.GetTempCode();
                        string epc = tag.GetEpc();
                        int freq = tag.GetFrequency();
                        int antenna = tag.GetAntenna();
                        DateTime ts = lastData.GetTimestamp();
                        tagManager.UpdateTagWithTemperature(tempCode, epc, antenna, freq, ts);
                    }
                }
            }

            return ret;
        }

        // Read sensor + RSSI
        protected override bool Reader_ReadSensorAndRssi(int readTime, TagModel tagModel)
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            // Get the data
            SensorDataArray lastData = Athena_GetLastReadData();
            if (lastData != null)
            {
                ret = true;
            }
            if ((lastData != null) && lastData.IsValid() && lastData.HasData())
            {
                foreach (SensorData tag in lastData.GetTags())
                {
                    // A tag is passed on only if it has a valid identity, matches the requested
                    // model, and has both codes. If the model is neither S2 nor S3, nothing is
                    // updated.
                    if (tag.IsValid() && tag.IsModel(tagModel) && tag.HasSensorCode() && tag.HasRssiCode())
                    {
                        int sensorCode = tag.GetSensorCode();
                        int rssiCode = tag.GetRssiCode();
                        string epc = tag.GetEpc();
                        int freq = tag.GetFrequency();
                        int antenna = tag.GetAntenna();
                        DateTime ts = lastData.GetTimestamp();
                        if (tagModel == TagModel.MagnusS2)
                        {
                            tagManager.UpdateTagWithSensorAndRssiS2(sensorCode, rssiCode, epc, antenna, freq, ts);
                        }
                        else if (tagModel == TagModel.MagnusS3)
                        {
                            tagManager.UpdateTagWithSensorAndRssiS3(sensorCode, rssiCode, epc, antenna, freq, ts);
                        }
                    }
                }
            }

            return ret;
        }

        // Read sensor only
        protected override bool Reader_ReadSensorCodeOnly(int readTime, TagModel tagModel)
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            // Get the data
            SensorDataArray lastData = Athena_GetLastReadData();
            if (lastData != null)
            {
                ret = true;
            }
            if ((lastData != null) && lastData.IsValid() && lastData.HasData())
            {
                foreach (SensorData tag in lastData.GetTags())
                {
                    if (tag.IsValid() && tag.IsModel(tagModel) && tag.HasSensorCode())
                    {
                        int sensorCode = tag.GetSensorCode();
                        string epc = tag.GetEpc();
                        int freq = tag.GetFrequency();
                        int antenna = tag.GetAntenna();
                        DateTime ts = lastData.GetTimestamp();
                        if (tagModel == TagModel.MagnusS2)
                        {
                            tagManager.UpdateTagWithSensorOnlyS2(sensorCode, epc, antenna, freq, ts);
                        }
                        else if (tagModel == TagModel.MagnusS3)
                        {
                            tagManager.UpdateTagWithSensorOnlyS3(sensorCode, epc, antenna, freq, ts);
                        }
                    }
                }
            }

            return ret;
        }

        // Read RSSI only
        protected override bool Reader_ReadRssiCodeOnly(int readTime, TagModel tagModel)
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            // Get the data
            SensorDataArray lastData = Athena_GetLastReadData();
            if (lastData != null)
            {
                ret = true;
            }
            if ((lastData != null) && lastData.IsValid() && lastData.HasData())
            {
                foreach (SensorData tag in lastData.GetTags())
                {
                    if (tag.IsValid() && tag.IsModel(tagModel) && tag.HasRssiCode())
                    {
                        int rssiCode = tag.GetRssiCode();
                        string epc = tag.GetEpc();
                        int freq = tag.GetFrequency();
                        int antenna = tag.GetAntenna();
                        DateTime ts = lastData.GetTimestamp();
                        if (tagModel == TagModel.MagnusS2)
                        {
                            tagManager.UpdateTagWithRssiOnlyS2(rssiCode, epc, antenna, freq, ts);
                        }
                        else if (tagModel == TagModel.MagnusS3)
                        {
                            tagManager.UpdateTagWithRssiOnlyS3(rssiCode, epc, antenna, freq, ts);
                        }
                    }
                }
            }

            return ret;
        }

        protected override bool Reader_ReadFarsensAndyData(int readTime)
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            return ret;
        }

        protected override bool Reader_ReadFarsensRockyData(int readTime)
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            return ret;
        }

        // Function to stand up radio in base not-in-operation mode
        protected override bool Reader_InitReading(TagReaderReadMode readerReadMode)
        {
            bool ret = true;
 
            Athena_SetSession(ReaderSession);
            Athena_SetTarget(ReaderTarget);

            Athena_SetRadioBlf(ReaderBlf);
            Athena_SetEncoding(ReaderEncoding);
            Athena_SetTari( ReaderTari);
            // Dynamic Q is always requested here, so the 0 passed is ignored and qBegin is sent as
            // 6.
            Athena_SetQ( true, 0);
            // Radio link settings are posted first and their replies are ignored; only the
            // hopping, readout mode, continuous-wave and, for timed reads, single measurement
            // mode replies affect the result.
            if (!Athena_InitReading())
            {
                ret = false;
            }

            // Notice, Inter-Quey delay is not implemented.
            if (readerReadMode == TagReaderReadMode.Timed)
            {
                Athena_SetContinuousMode(false);
                if (!Athena_SetSingleMeasurementMode(true))
                {
                    ret = false;
                }
            }
            else if (readerReadMode == TagReaderReadMode.Continuous)
            {
                Athena_SetContinuousMode(true);
                Athena_SetSingleMeasurementMode(false);
            }

            return ret;
        }

        // Function to shutdown radio
        protected override bool Reader_DeinitReading(TagReaderReadMode readerReadMode)
        {
            bool ret = true;

            return ret;
        }

        // Function to start a continuous read operation
        protected override bool Reader_StartContinuousReading()
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            if (Athena_StartContinuousReading() == true)
            {
                ret = true;
            }

            return ret;
        }

        // Function to stop a continuous read operation
        protected override bool Reader_StopContinuousReading()
        {
            // Note: Doesn't ever track # of successful tag scans
            bool ret = false;

            if (Athena_StopContinuousReading() == true)
            {
                ret = true;
            }

            return ret;
        }

        protected override bool Reader_IsTargetABSupported()
        {
            return false;
        }

        protected override bool Reader_IsTargetBASupported()
        {
            return false;
        }

        protected override TagReaderRadioBlf Reader_MaxSensitivityLinkFrequency()
        {
            return TagReaderRadioBlf.Blf160kHz;
        }

        protected override TagReaderRadioBlf Reader_MidSensitivityLinkFrequency()
        {
            return TagReaderRadioBlf.Blf160kHz;
        }

        protected override TagReaderRadioBlf Reader_MaxRateLinkFrequency()
        {
            return TagReaderRadioBlf.Blf250kHz;
        }

        protected override bool Reader_IsFarsensSupported()
        {
            return false;
        }
    }
}
