/*
 * Adapts a Mercury API Reader to the TagReader base class. Reader_CreateAndInitialize connects the
 * reader and records its ports, region and version details in fields the other methods read back.
 * The read-plan fields stay null until Reader_InitReading builds them from the antenna selection
 * and applies the Gen2 radio settings. Each synchronous read method swaps one of those plans into
 * the reader, blocks for the read time and passes decoded values to tagManager. Continuous reading
 * instead attaches ContinuousTagRead, picks one plan from readerDataTypes and lets the reader's
 * background reads decode and enqueue data under syncRoot until Reader_StopContinuousReading
 * detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ThingMagic;
using System.ComponentModel;
using System.Threading;

using System.Collections;

namespace BriraVo
{
    /// <summary>
    /// Implements the TagReader hooks on one reader held in tmReader. The public constructor leaves
    /// tmReader null, so usable instances come from Reader_CreateAndInitialize.
    /// </summary>
    public class ThingMagicReader : TagReader
    {
        /// <summary>
        /// Only Reader_UpdateRadioPowerMinMax sets these. It zeroes both before querying, so they
        /// read 0 until a region is known and the query succeeds.
        /// </summary>
        private int tmRadioPowerMin; 
        private int tmRadioPowerMax; 
        /// <summary>
        /// Fixed bounds returned by Reader_ReadTimeMin and Reader_ReadTimeMax. Read times passed to
        /// tmReader.Read are milliseconds, so the range is 50 to 4000 ms.
        /// </summary>
        private int tmReadTimeMin = 50;
        private int tmReadTimeMax = 4000;

        private const int stopWaitTimeout_ms = 5000;
        private const int stopWaitTime_ms = 100;

        private Reader tmReader = null; 
        /// <summary>
        /// UNSPEC also serves as "unknown". It stays when the factory's region query fails, and
        /// then Reader_GetCurrentRegion returns null and Reader_UpdateRadioPowerMinMax skips its
        /// query.
        /// </summary>
        private Reader.Region currentRegion = Reader.Region.UNSPEC;
        /// <summary>
        /// Stays null when the factory's query fails, and then Reader_SetCurrentRegion and
        /// Reader_GetAvailableRegions do nothing.
        /// </summary>
        private IList<Reader.Region> supportedRegions = null;
        /// <summary>
        /// Captured once at creation and never refreshed, so the antenna checks answer from that
        /// snapshot. If the query failed they report false for every port.
        /// </summary>
        private IList<int> availableAntennaPorts = null;
        private IList<int> connectedAntennaPorts = null;
        /// <summary>
        /// Ports the caller chose, in the order chosen and without duplicates. This order sets the
        /// order of the power list and of the sub-plans built by CreateReadPlans.
        /// </summary>
        private List<int> selectedAntennaPorts = new List<int>();

        /// <summary>
        /// Counts the parameter queries in Reader_CreateAndInitialize that threw.
        /// </summary>
        private int getParamExceptionCount = 0;

        /// <summary>
        /// Copied to the reader's asyncOnTime and asyncOffTime at each continuous start. With an
        /// off time of 0, the 1000 ms read cycles follow one another without a pause.
        /// </summary>
        private int tmAsyncReadOnTime = 1000;
        private int tmAsyncReadOffTime = 0;

        private static string readerMfgThingMagic = "ThingMagic";
        /// <summary>
        /// Compared with ReaderModel in Reader_SetGpioOutput to decide whether the output level is
        /// inverted.
        /// </summary>
        private static string readerModelM6Str = "Mercury6";
        private static string readerMercuryApi = "Mercury API";
        private static int tmDefaultReadTime = 150; // 150 ms read window time.

        /// <summary>
        /// Reader_InitReading builds each plan from the antenna selection at that moment. Changing
        /// the selection later does not alter these plans until Reader_InitReading runs again.
        /// </summary>
        private ReadPlan epcOnlyReadPlans = null;
        private ReadPlan modelNumberReadPlans = null;
        private ReadPlan tempCalReadPlans = null;
        private ReadPlan sensorS2ReadPlans = null;
        private ReadPlan rssiS2ReadPlans = null;
        private ReadPlan rssiSensorS3ReadPlans = null;
        private ReadPlan sensorS3ReadPlans = null;
        private ReadPlan rssiS3ReadPlans = null;
        private ReadPlan tempReadPlans = null;
        private ReadPlan farsensAndyDataReadPlans = null;
        private ReadPlan farsensRockyDataReadPlans = null;

        /// <summary>
        /// Used by the two per-tag data reads. Each reads 4 USER-bank words (8 bytes), at word 0x06
        /// and word 0x100, which matches the 16 hex characters those methods accept.
        /// </summary>
        static TagOp farsensAndyRMeterOp = new Gen2.ReadData(Gen2.Bank.USER, 0x06, 4);
        static TagOp farsensRockyRMeterOp = new Gen2.ReadData(Gen2.Bank.USER, 0x100, 4);

        private object syncRoot = new object(); // mutex to prevent inconsistent operations

        public ThingMagicReader()
        {

        }

        #region Functions
        /// <summary>
        /// Builds the URI from the port type, then creates, connects and configures the reader. It
        /// returns null for an unknown port type or when create, connect or the first ParamSet
        /// calls fail. After that point each parameter query has its own try, so a failing query
        /// only leaves its field at its default and increments getParamExceptionCount.
        /// </summary>
        public static TagReader Reader_CreateAndInitialize(TagReaderPortType portType, String portName)
        {
            ThingMagicReader rdr = null;
            String uriString = null;

            
            if (portType == TagReaderPortType.Serial)
            {
                uriString = "tmr:///" + portName;
            }
            else if (portType == TagReaderPortType.Ip)
            {
                uriString = "tmr://" + portName;
            }
            else
            {
                return null;
            }

            // Declared outside the try so the catch blocks can release a reader that was created
            // but then failed to connect or configure.
            Reader reader = null;

            try
            {
                reader = Reader.Create(uriString);
                reader.Connect();

                //Initalize ThingMagic Reader.
                rdr = new ThingMagicReader();
                rdr.tmReader = reader;

                // The rest of the program reads these base-class fields back.
                // Reader_ReadRssiCodeOnly also tests readerType.
                rdr.readerMfg = readerMfgThingMagic;
                rdr.readerURI = uriString;
                rdr.readerPort = portName;
                rdr.readerPortType = portType;
                rdr.readerType = TagReaderType.ThingMagic;
#pragma warning disable CS0618 // Type or member is obsolete
                rdr.apiVersion = readerMercuryApi + " " +  System.Reflection.Assembly.GetAssembly(typeof(Reader)).GetName().Version.ToString();
#pragma warning restore CS0618 // Type or member is obsolete

                // Starts the read time at the same 150 ms that Reader_GetDefaultRadioReadTime
                // returns.
                rdr.radioReadTimeSetting = tmDefaultReadTime;

                reader.ParamSet("/reader/transportTimeout", 6000); // set command timeout greater than default polling time...
                reader.ParamSet("/reader/commandTimeout", 2000); // set command timeout greater than default polling time...
                // This give the host an indefinite time to stop continous reading. 
                // It is more or less equivalent of C# Thread.Interrupt()
                reader.ParamSet("/reader/read/asyncOffTime", 0);
            }
            catch (OutOfMemoryException)
            {
                // An out-of-memory failure releases the reader with Destroy, and every other
                // failure goes through Dispose. Both paths return null, so a caller never receives
                // a half-configured instance.
                if (reader != null)
                {
                    reader.Destroy();
                }
                return null;
            }
            catch
            {
                if (reader != null)
                {
                    ((Disposable)reader).Dispose();
                }
                return null;
            }

            try
            {
                // The cast assumes the parameter's type. A different type throws
                // InvalidCastException, which the catch counts like any other failure.
                rdr.availableAntennaPorts = (IList<int>)rdr.tmReader.ParamGet("/reader/antenna/portList");
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            try
            {
                rdr.connectedAntennaPorts = (IList<int>)rdr.tmReader.ParamGet("/reader/antenna/connectedPortList");
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            try
            {
                // Read only here; nothing in this class refreshes readerRadioTemp later.
                rdr.readerRadioTemp = (int)rdr.tmReader.ParamGet("/reader/radio/temperature");
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            try
            {
                rdr.currentRegion = (Reader.Region)rdr.tmReader.ParamGet("/reader/region/id");
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            // Getting supported regions may fail, but that's OK.
            try
            {
                // The reader returns an array, stored through the IList interface that arrays
                // implement.
                rdr.supportedRegions = (Reader.Region[])rdr.tmReader.ParamGet("/reader/region/supportedRegions");
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            try
            {
                rdr.hardwareVersion = (rdr.tmReader.ParamGet("/reader/version/hardware")).ToString();
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            try
            {
                rdr.readerModel = (rdr.tmReader.ParamGet("/reader/version/model")).ToString();
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            try
            {
                // Unlike the other version queries, this one tolerates a null result and leaves
                // readerGroup unchanged. The others would throw NullReferenceException on
                // ToString, and that is counted.
                object pgObj = rdr.tmReader.ParamGet("/reader/version/productGroup");
                if (pgObj != null)
                {
                    rdr.readerGroup = pgObj.ToString();
                }
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            try
            {
                rdr.readerId = (rdr.tmReader.ParamGet("/reader/version/serial")).ToString();
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            try
            {
                rdr.softwareVersion = (rdr.tmReader.ParamGet("/reader/version/software")).ToString();
            }
            catch
            {
                rdr.getParamExceptionCount++;
            }

            // Returned even when every query after connecting failed; only getParamExceptionCount
            // records that.
            return rdr;
        }

        /// <summary>
        /// Destroy releases the connection, and setting tmReader to null makes a second call a
        /// no-op. Afterwards only Reader_ReadTag, Reader_WriteTag and Reader_WriteTagEpc check
        /// tmReader for null before using it.
        /// </summary>
        protected override void Reader_Close()
        {
            if (tmReader != null)
            {
                tmReader.Destroy();
                tmReader = null;
            }
        }

        protected override int Reader_GetDefaultRadioReadTime()
        {
            return tmDefaultReadTime;
        }

        /// <summary>
        /// Sends one {port, power} pair per selected port, asking the handler for each port's
        /// value. With ports 1 and 3 selected and the handler returning 2000 and 1500, the list is
        /// {{1,2000},{3,1500}}. With no ports selected nothing is sent. A ReaderCodeException is
        /// swallowed, and other exceptions reach the caller.
        /// </summary>
        protected override void Reader_SetReaderPower(RadioPowerHandler radioPowerHandler)
        {
            if (radioPowerHandler == null)
            {
                return;
            }

            if (selectedAntennaPorts.Count > 0)
            {
                int[][] antennaRadioSettings = new int[selectedAntennaPorts.Count][];

                for (int index = 0; index < selectedAntennaPorts.Count; index++)
                {
                    int antennaPort = selectedAntennaPorts[index];
                    int power = radioPowerHandler.GetRadioPower(antennaPort);
                    antennaRadioSettings[index] = new int[] { antennaPort, power };
                }

                try
                {
                    tmReader.ParamSet("/reader/radio/portReadPowerList", antennaRadioSettings);
                }
                catch (ReaderCodeException)
                { }
            }
        }

        /// <summary>
        /// Builds the same list as the handler overload but gives every selected port the same
        /// power. For example, ports 1 and 3 at 2500 give {{1,2500},{3,2500}}.
        /// </summary>
        protected override void Reader_SetReaderPower(int radioPower)
        {
            if (selectedAntennaPorts.Count > 0)
            {
                int[][] antennaRadioSettings = new int[selectedAntennaPorts.Count][];

                for (int index = 0; index < selectedAntennaPorts.Count; index++)
                {
                    int antennaPort = selectedAntennaPorts[index];
                    antennaRadioSettings[index] = new int[] { antennaPort, radioPower };
                }

                try
                {
                    tmReader.ParamSet("/reader/radio/portReadPowerList", antennaRadioSettings);
                }
                catch (ReaderCodeException)
                { }
            }
        }

        protected override int Reader_RadioPowerMin()
        {
            return tmRadioPowerMin;
        }

        protected override int Reader_RadioPowerMax()
        {
            return tmRadioPowerMax;
        }

        /// <summary>
        /// Returns true only when both limits were read. Both are zeroed first, so an unknown
        /// region or a failed query leaves 0. If powerMin succeeds and powerMax throws, min keeps
        /// its new value while max stays 0.
        /// </summary>
        protected override bool Reader_UpdateRadioPowerMinMax()
        {
            bool retVal = false;

            tmRadioPowerMin = 0;
            tmRadioPowerMax = 0;

            if (currentRegion != Reader.Region.UNSPEC)
            {
                try
                {
                    tmRadioPowerMin = (int)tmReader.ParamGet("/reader/radio/powerMin");
                    tmRadioPowerMax = (int)tmReader.ParamGet("/reader/radio/powerMax");
                    retVal = true;
                }
                catch
                { }
            }

            return retVal;
        }

        protected override int Reader_ReadTimeMin()
        {
            return tmReadTimeMin;
        }

        protected override int Reader_ReadTimeMax()
        {
            return tmReadTimeMax;
        }

        /// <summary>
        /// Returns the enum name, or null while the region is unknown.
        /// </summary>
        protected override String Reader_GetCurrentRegion()
        {
            String retVal = null;

            if (currentRegion != Reader.Region.UNSPEC)
            {
                retVal = currentRegion.ToString();
            }

            return retVal;
        }

        /// <summary>
        /// Returns false without contacting the reader when the supported list is missing or the
        /// requested name already equals the current region's name. Names are matched with a
        /// case-sensitive string.Compare. True means the reader accepted the new region id.
        /// </summary>
        protected override bool Reader_SetCurrentRegion(String setRegion)
        {
            bool retVal = false;

            if (supportedRegions != null && string.Compare(setRegion, currentRegion.ToString()) != 0)
            {
                // Find an Reader.Region that matches string!
                currentRegion = supportedRegions.FirstOrDefault(item => string.Compare(item.ToString(), setRegion) == 0);
                // If no supported region has that name, FirstOrDefault yields
                // default(Reader.Region), and currentRegion now holds that value.
                if (currentRegion != Reader.Region.UNSPEC)
                {
                    try
                    {
                        tmReader.ParamSet("/reader/region/id", currentRegion);
                        retVal = true;
                    }
                    catch { }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null rather than an empty list when no regions are known, so callers must check
        /// for null.
        /// </summary>
        protected override List<String> Reader_GetAvailableRegions()
        {
            List<String> retVal = null;

            if (supportedRegions != null && supportedRegions.Count() > 0)
            {
                retVal = new List<string>();
                foreach (Reader.Region region in supportedRegions)
                {
                    retVal.Add(region.ToString());
                }
            }

            return retVal;
        }

        /// <summary>
        /// Tests membership in the port list captured at creation; a null list makes every port
        /// report false.
        /// </summary>
        protected override bool Reader_IsAntennaAvailable(int index)
        {
            bool retVal = false;

            if (availableAntennaPorts != null)
            {
                if (availableAntennaPorts.Contains(index))
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        protected override bool Reader_IsAntennaConnected(int index)
        {
            bool retVal = false;

            if (connectedAntennaPorts != null)
            {
                if (connectedAntennaPorts.Contains(index))
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Adds a port only when it is absent and removes it only when it is present, so repeated
        /// calls change nothing. The new selection affects the next power setting, the next
        /// Reader_InitReading and the per-tag data reads.
        /// </summary>
        protected override void Reader_SelectAntenna(int index, bool setting)
        {
            if (selectedAntennaPorts.Contains(index))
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

        /// <summary>
        /// Returns null on any failure, including a parameter value that is not an int array.
        /// </summary>
        protected override int[] Reader_GetAvailableGpioOutputs()
        {
            int[] retVal = null;

            try
            {
                retVal = (int[])tmReader.ParamGet("/reader/gpio/outputList");
            }
            catch { }

            return retVal;
        }

        /// <summary>
        /// On a reader whose model string is exactly Mercury6, the requested level is flipped
        /// before GpoSet, so passing true sets the pin to false there. Returns true when GpoSet did
        /// not throw.
        /// </summary>
        protected override bool Reader_SetGpioOutput(int gpio, bool value)
        {
            bool retVal = false;

            if (String.Compare(ReaderModel, readerModelM6Str) == 0)
            {
                value = !value;
            }

            try
            {
                tmReader.GpoSet(new GpioPin[] { new GpioPin(gpio, value) });
                retVal = true;
            }
            catch { }

            return retVal;
        }

        protected override int[] Reader_GetAvailableGpioInputs()
        {
            int[] retVal = null;

            try
            {
                retVal = (int[])tmReader.ParamGet("/reader/gpio/inputList");
            }
            catch { }

            return retVal;
        }

        /// <summary>
        /// Reads all inputs and picks the pin with the matching Id. A low pin, an unknown pin and a
        /// failed read all return false, so callers cannot tell them apart.
        /// </summary>
        protected override bool Reader_GetGpioInput(int gpio)
        {
            bool retVal = false;

            try
            {
                GpioPin[] gpioList = tmReader.GpiGet();
                if (gpioList != null)
                {
                    // Find an the specified GPIO setting!
                    GpioPin gpioPin = gpioList.FirstOrDefault(pin => pin.Id == gpio);
                    if (gpioPin != null)
                    {
                        retVal = gpioPin.High;
                    }
                }
            }
            catch { }

            return retVal;
        }

        /// <summary>
        /// Uses a SimpleReadPlan when exactly one port is given. Otherwise it wraps one
        /// SimpleReadPlan per port in a MultiReadPlan, so ports [1,2] become Multi{Simple[1],
        /// Simple[2]}. Every sub-plan gets the same weight, so the weights never favour one port.
        /// An empty port list takes the else branch and builds a MultiReadPlan with no sub-plans.
        /// </summary>
        private ReadPlan CreateReadPlans(List<int> antennaList, TagProtocol protocol, TagFilter filter, TagOp op, int weight)
        {
            ReadPlan retVal = null;

            if (antennaList.Count == 1)
            {
                retVal = new SimpleReadPlan(antennaList, protocol, filter, op, weight);
            }
            else
            {
                List<ReadPlan> readPlans = new List<ReadPlan>();

                for (int index = 0; index < antennaList.Count; index++)
                {
                    ReadPlan readPlan = new SimpleReadPlan(new List<int>() { antennaList[index] }, protocol, filter, op, weight);
                    readPlans.Add(readPlan);
                }

                retVal = new MultiReadPlan(readPlans);
            }

            return retVal;
        }

        /// <summary>
        /// Swaps in the EPC-only plan and blocks in Read for readTime ms. True means Read returned,
        /// even if it found no tags. Any exception is swallowed, and one thrown by a tag update
        /// after Read still leaves true. Synchronous reads pass false as the last update argument,
        /// while ContinuousTagRead passes true.
        /// </summary>
        protected override bool Reader_ScanForTags(int readTime)
        {
            bool retVal = false;

            try
            {
                tmReader.ParamSet("/reader/read/plan", epcOnlyReadPlans);
                TagReadData[] reads = tmReader.Read(readTime);
                retVal = true;
                string epc;
                int antenna, frequency;
                DateTime time;

                foreach (TagReadData re in reads)
                {
                    // ToHex with an empty prefix and separator gives two hex characters per byte.
                    // The length checks in the other read methods rely on this: one word is 4
                    // characters and four words are 16.
                    epc = ByteFormat.ToHex(re.Epc, "", "");
                    string dataString = ByteFormat.ToHex(re.Data, "", "");
                    antenna = re.Antenna;
                    frequency = re.Frequency;
                    // Every read path converts the reader's timestamp to UTC before handing it to
                    // tagManager.
                    time = re.Time.ToUniversalTime();

                    tagManager.UpdateTagWithEpc(epc, antenna, frequency, time, false);
                }
            }
            catch
            { }

            return retVal;
        }

        /// <summary>
        /// The model plan reads one TID word, so a full read is 2 bytes, or 4 hex characters. Reads
        /// of any other length are skipped, and true still means only that Read returned.
        /// </summary>
        protected override bool Reader_ReadModelNumber(int readTime)
        {
            bool retVal = false;

            try
            {
                tmReader.ParamSet("/reader/read/plan", modelNumberReadPlans);
                TagReadData[] reads = tmReader.Read(readTime);
                retVal = true;
                string epc, data;
                int antenna, frequency;
                DateTime time;
                string modelString;

                foreach (TagReadData re in reads)
                {
                    epc = ByteFormat.ToHex(re.Epc, "", "");
                    data = ByteFormat.ToHex(re.Data, "", "");
                    antenna = re.Antenna;
                    frequency = re.Frequency;
                    time = re.Time.ToUniversalTime();

                    if (data.Length == 4)
                    {
                        // This is the same hex text already held in data.
                        modelString = ByteFormat.ToHex(re.Data, "", "");
                        tagManager.UpdateTagWithModel(modelString, epc, antenna, frequency, time, false);
                    }
                }
            }
            catch
            { }

            return retVal;
        }

        /// <summary>
        /// The calibration plan reads four USER words. A full read is 16 hex characters, regrouped
        /// into four space-separated words, so 0011223344556677 becomes "0011 2233 4455 6677". The
        /// final null argument is passed only on this synchronous path.
        /// </summary>
        protected override bool Reader_ReadTempCal(int readTime)
        {
            bool retVal = false;

            try
            {
                tmReader.ParamSet("/reader/read/plan", tempCalReadPlans);
                TagReadData[] reads = tmReader.Read(readTime);
                retVal = true;
                string epc, data;
                int antenna, frequency;
                DateTime time;
                string calString;

                foreach (TagReadData re in reads)
                {
                    epc = ByteFormat.ToHex(re.Epc, "", "");
                    data = ByteFormat.ToHex(re.Data, "", "");
                    antenna = re.Antenna;
                    frequency = re.Frequency;
                    time = re.Time.ToUniversalTime();

                    if (data.Length == (8 * 2))
                    {
                        calString = data.Substring(0, 4) + " " + data.Substring(4, 4) + " "
                                + data.Substring(8, 4) + " " + data.Substring(12, 4);
                        tagManager.UpdateTagWithTempCalibration(calString, epc, antenna, frequency, time, false, null);
                    }
                }
            }
            catch
            { }

            return retVal;
        }

        /// <summary>
        /// The temperature plan reads one RESERVED word at 0xE through its own select filter. The
        /// whole word is taken as an unsigned number, so the value ranges from 0 to 65535.
        /// </summary>
        protected override bool Reader_ReadTemp(int readTime)
        {
            bool retVal = false;

            try
            {
                tmReader.ParamSet("/reader/read/plan", tempReadPlans);
                TagReadData[] reads = tmReader.Read(readTime);
                retVal = true;
                string epc, data;
                int antenna, frequency;
                DateTime time;
                int temp;

                foreach (TagReadData re in reads)
                {
                    epc = ByteFormat.ToHex(re.Epc, "", "");
                    data = ByteFormat.ToHex(re.Data, "", "");
                    antenna = re.Antenna;
                    frequency = re.Frequency;
                    time = re.Time.ToUniversalTime();

                    if (data.Length == (2 * 2))
                    {
                        // Base-16 parsing of the 4 characters, for example 01A4 gives 420.
                        temp = (int)(Convert.ToUInt32(data, 16));
                        tagManager.UpdateTagWithTemperature(temp, epc, antenna, frequency, time, false);
                    }
                }
            }
            catch
            { }

            return retVal;
        }

        /// <summary>
        /// For S2 it runs two separate reads, sensor then RSSI, each lasting readTime, so the call
        /// takes about twice readTime. S3 needs only one read because a single 2-word operation
        /// returns both codes. Any other model returns false without reading.
        /// </summary>
        protected override bool Reader_ReadSensorAndRssi(int readTime, TagModel tagModel)
        {
            bool retVal = false;

            try
            {
                if (tagModel == TagModel.MagnusS2)
                {
                    tmReader.ParamSet("/reader/read/plan", sensorS2ReadPlans);
                    TagReadData[] reads = tmReader.Read(readTime);
                    // Replacing the plan between the two reads means the RSSI read uses the S2
                    // select filter, while the sensor read has no filter.
                    tmReader.ParamSet("/reader/read/plan", rssiS2ReadPlans);
                    TagReadData[] readsRssi = tmReader.Read(readTime);
                    retVal = true;
                    string epc, data;
                    int antenna, frequency;
                    DateTime time;
                    int rssi, sensor;

                    foreach (TagReadData readRssiData in readsRssi)
                    {
                        // Pairs the two reads by EPC text. Tags seen in the RSSI read but not in
                        // the sensor read are dropped, and if a tag appears several times in the
                        // sensor read only its first entry is used. One update is made per RSSI
                        // entry, so a tag read twice there is updated twice.
                        TagReadData readSensorData = reads.FirstOrDefault(tag => tag.EpcString == readRssiData.EpcString);

                        if (readSensorData != null)
                        {
                            epc = ByteFormat.ToHex(readSensorData.Epc, "", "");
                            data = ByteFormat.ToHex(readSensorData.Data, "", "");
                            // Antenna, frequency and time come from the sensor read, not the RSSI
                            // read.
                            antenna = readSensorData.Antenna;
                            frequency = readSensorData.Frequency;
                            time = readSensorData.Time.ToUniversalTime();

                            string rssiString = ByteFormat.ToHex(readRssiData.Data, "", "");

                            if (rssiString.Length == (2 * 2) && data.Length == (2 * 2))
                            {
                                // The length check has already fixed both strings at 4 characters,
                                // so Substring(0, 4) takes the whole word.
                                rssi = (int)(Convert.ToUInt32(rssiString.Substring(0, 4), 16));
                                sensor = (int)(Convert.ToUInt32(data.Substring(0, 4), 16));

                                tagManager.UpdateTagWithSensorAndRssiS2(sensor, rssi, epc, antenna, frequency, time, false);
                            }
                        }
                    }
                }
                else if (tagModel == TagModel.MagnusS3)
                {
                    tmReader.ParamSet("/reader/read/plan", rssiSensorS3ReadPlans);
                    TagReadData[] reads = tmReader.Read(readTime);
                    retVal = true;
                    string epc, data;
                    int antenna, frequency;
                    DateTime time;
                    int rssi, sensor;

                    foreach (TagReadData re in reads)
                    {
                        epc = ByteFormat.ToHex(re.Epc, "", "");
                        data = ByteFormat.ToHex(re.Data, "", "");
                        antenna = re.Antenna;
                        frequency = re.Frequency;
                        time = re.Time.ToUniversalTime();

                        // Two words give 8 hex characters. The first word is the sensor code and
                        // the second the RSSI code, so 01230456 yields sensor 291 and RSSI 1110.
                        if (data.Length == (4 * 2))
                        {
                            sensor = (int)(Convert.ToUInt32(data.Substring(0, 4), 16));
                            rssi = (int)(Convert.ToUInt32(data.Substring(4, 4), 16));

                            tagManager.UpdateTagWithSensorAndRssiS3(sensor, rssi, epc, antenna, frequency, time, false);
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            { }

            return retVal;
        }

        /// <summary>
        /// Uses one read with a one-word plan per model and keeps only 4-character results. The S3
        /// sensor plan reads word 0xC without the select filter that the S3 RSSI plans apply. True
        /// again means only that Read returned.
        /// </summary>
        protected override bool Reader_ReadSensorCodeOnly(int readTime, TagModel tagModel)
        {
            bool retVal = false;

            try
            {
                if (tagModel == TagModel.MagnusS2)
                {
                    tmReader.ParamSet("/reader/read/plan", sensorS2ReadPlans);
                    TagReadData[] reads = tmReader.Read(readTime);
                    retVal = true;
                    string epc, data;
                    int antenna, frequency;
                    DateTime time;
                    int sensor;

                    foreach (TagReadData re in reads)
                    {
                        epc = ByteFormat.ToHex(re.Epc, "", "");
                        data = ByteFormat.ToHex(re.Data, "", "");
                        antenna = re.Antenna;
                        frequency = re.Frequency;
                        time = re.Time.ToUniversalTime();

                        if (data.Length == (2 * 2))
                        {
                            sensor = (int)(Convert.ToUInt32(data.Substring(0, 4), 16));

                            tagManager.UpdateTagWithSensorOnlyS2(sensor, epc, antenna, frequency, time, false);
                        }
                    }
                }
                else if (tagModel == TagModel.MagnusS3)
                {
                    tmReader.ParamSet("/reader/read/plan", sensorS3ReadPlans);
                    TagReadData[] reads = tmReader.Read(readTime);
                    retVal = true;
                    string epc, data;
                    int antenna, frequency;
                    DateTime time;
                    int sensor;

                    foreach (TagReadData re in reads)
                    {
                        epc = ByteFormat.ToHex(re.Epc, "", "");
                        data = ByteFormat.ToHex(re.Data, "", "");
                        antenna = re.Antenna;
                        frequency = re.Frequency;
                        time = re.Time.ToUniversalTime();

                        if (data.Length == (2 * 2))
                        {
                            sensor = (int)(Convert.ToUInt32(data.Substring(0, 4), 16));

                            tagManager.UpdateTagWithSensorOnlyS3(sensor, epc, antenna, frequency, time, false);
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch
            { }

            return retVal;
        }

        /// <summary>
        /// Runs only when readerType is ThingMagic, which the factory sets; otherwise it returns
        /// false. Both RSSI plans read RESERVED word 0xD through a select filter, so tags not
        /// matching it do not answer.
        /// </summary>
        protected override bool Reader_ReadRssiCodeOnly(int readTime, TagModel tagModel)
        {
            bool retVal = false;

            if (readerType == TagReaderType.ThingMagic)
            {
                try
                {
                    if (tagModel == TagModel.MagnusS2)
                    {
                        tmReader.ParamSet("/reader/read/plan", rssiS2ReadPlans);
                        TagReadData[] reads = tmReader.Read(readTime);
                        retVal = true;
                        string epc, data;
                        int antenna, frequency;
                        DateTime time;
                        int rssi;

                        foreach (TagReadData re in reads)
                        {
                            epc = ByteFormat.ToHex(re.Epc, "", "");
                            data = ByteFormat.ToHex(re.Data, "", "");
                            antenna = re.Antenna;
                            frequency = re.Frequency;
                            time = re.Time.ToUniversalTime();

                            if (data.Length == (2 * 2))
                            {
                                rssi = (int)(Convert.ToUInt32(data.Substring(0, 4), 16));

                                tagManager.UpdateTagWithRssiOnlyS2(rssi, epc, antenna, frequency, time, false);
                            }
                        }
                    }
                    else if (tagModel == TagModel.MagnusS3)
                    {
                        tmReader.ParamSet("/reader/read/plan", rssiS3ReadPlans);
                        TagReadData[] reads = tmReader.Read(readTime);
                        retVal = true;
                        string epc, data;
                        int antenna, frequency;
                        DateTime time;
                        int rssi;

                        foreach (TagReadData re in reads)
                        {
                            epc = ByteFormat.ToHex(re.Epc, "", "");
                            data = ByteFormat.ToHex(re.Data, "", "");
                            antenna = re.Antenna;
                            frequency = re.Frequency;
                            time = re.Time.ToUniversalTime();

                            if (data.Length == (2 * 2))
                            {
                                rssi = (int)(Convert.ToUInt32(data.Substring(0, 4), 16));

                                tagManager.UpdateTagWithRssiOnlyS3(rssi, epc, antenna, frequency, time, false);
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                { }
            }

            return retVal;
        }

        /// <summary>
        /// Unlike the other reads, this builds a fresh plan for each tag. For every Andy_RMeter tag
        /// in tagManager.tagList it filters on that tag's EPC over the selected ports and reads for
        /// readTime, so the call lasts about readTime times the number of such tags. Returns true
        /// if at least one per-tag read completed. A failure for one tag is swallowed and the loop
        /// continues. With no matching tags the reader is never touched and the result is false.
        /// </summary>
        protected override bool Reader_ReadFarsensAndyData(int readTime)
        {
            bool retVal = false;

            foreach (BraviRenTag tag in tagManager.tagList)
            { 
                if((tag.ModelIsFarsens == true) && (tag.GetFarsensModelType == BraviRenTag.FarsensModelType.Andy_RMeter))
                { 
                    TagFilter tmEpcFilter = new ThingMagic.TagData(tag.Epc);
                    ReadPlan tagReadPlan = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, tmEpcFilter, farsensAndyRMeterOp, 1000);

                    try
                    {
                        tmReader.ParamSet("/reader/read/plan", tagReadPlan);
                        TagReadData[] reads = tmReader.Read(readTime);
                        retVal = true;
                        string epc, data;
                        int antenna, frequency;
                        DateTime time;
                        byte[] farsensData;

                        foreach (TagReadData re in reads)
                        {
                            epc = ByteFormat.ToHex(re.Epc, "", "");
                            data = ByteFormat.ToHex(re.Data, "", "");
                            antenna = re.Antenna;
                            frequency = re.Frequency;
                            time = re.Time.ToUniversalTime();

                            if (data.Length == (8 * 2))
                            {
                                // The 16 hex characters become the 8 bytes passed to
                                // UpdateTagWithFarsens.
                                farsensData = HexStringConversion.ToByteArray(data);
                                tagManager.UpdateTagWithFarsens(farsensData, epc, antenna, frequency, time, false);
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Runs the same per-tag loop as Reader_ReadFarsensAndyData, but for Rocky_RMeter_RM tags
        /// and the word-0x100 operation.
        /// </summary>
        protected override bool Reader_ReadFarsensRockyData(int readTime)
        {
            bool retVal = false;

            foreach (BraviRenTag tag in tagManager.tagList)
            {
                if ((tag.ModelIsFarsens == true) && (tag.GetFarsensModelType == BraviRenTag.FarsensModelType.Rocky_RMeter_RM))
                {
                    TagFilter tmEpcFilter = new ThingMagic.TagData(tag.Epc);
                    ReadPlan tagReadPlan = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, tmEpcFilter, farsensRockyRMeterOp, 1000);

                    try
                    {
                        tmReader.ParamSet("/reader/read/plan", tagReadPlan);
                        TagReadData[] reads = tmReader.Read(readTime);
                        retVal = true;
                        string epc, data;
                        int antenna, frequency;
                        DateTime time;
                        byte[] farsensData;

                        foreach (TagReadData re in reads)
                        {
                            epc = ByteFormat.ToHex(re.Epc, "", "");
                            data = ByteFormat.ToHex(re.Data, "", "");
                            antenna = re.Antenna;
                            frequency = re.Frequency;
                            time = re.Time.ToUniversalTime();

                            if (data.Length == (8 * 2))
                            {
                                farsensData = HexStringConversion.ToByteArray(data);
                                tagManager.UpdateTagWithFarsens(farsensData, epc, antenna, frequency, time, false);
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            return retVal;
        }


        private void ReadWorkerUpdate(object sender, ProgressChangedEventArgs e)
        {

        }

        private void ReadWorkerStopped(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        /// <summary>
        /// Called for each tag read while continuous reading runs, and holds syncRoot so reads are
        /// processed one at a time. The else-if chain picks the first set flag of readerDataTypes
        /// and decodes the data only for that kind. If the data length is wrong for that kind,
        /// nothing is recorded, not even the EPC. The EPC-only update runs only when none of the
        /// listed flags is set. newReadData is handed to the update and enqueued only when the
        /// update returns true.
        /// </summary>
        private void ContinuousTagRead(object sender, TagReadDataEventArgs e)
        {
            lock (syncRoot) // lock until we're done processing this tag data
            {
                if (e.TagReadData != null)
                {
                    string epc = ByteFormat.ToHex(e.TagReadData.Epc, "", ""); // invoked repeatedly when scanning
                    string dataString = ByteFormat.ToHex(e.TagReadData.Data, "", "");
                    int antenna = e.TagReadData.Antenna;
                    int frequency = e.TagReadData.Frequency;
                    DateTime time = e.TagReadData.Time.ToUniversalTime();
                    // A new TagData is created per callback, so every enqueued entry is a separate
                    // object.
                    TagData newReadData = new TagData();

                    if ((readerDataTypes & TagReaderReadDataType.Model) == TagReaderReadDataType.Model)
                    {
                        // Uses the same 4-character length as Reader_ReadModelNumber, that is one
                        // TID word.
                        if (dataString.Length == (2 * 2))
                        {
                            string modelString = ByteFormat.ToHex(e.TagReadData.Data, "", "");
                            if (tagManager.UpdateTagWithModel(modelString, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if ((readerDataTypes & TagReaderReadDataType.Temperature) == TagReaderReadDataType.Temperature)
                    {
                        if (dataString.Length == (2 * 2))
                        {
                            int temp = (int)(Convert.ToUInt32(dataString, 16));
                            if (tagManager.UpdateTagWithTemperature(temp, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if ((readerDataTypes & TagReaderReadDataType.RssiCodeS2) == TagReaderReadDataType.RssiCodeS2)
                    {
                        if (dataString.Length == (2 * 2))
                        {
                            int rssi = (int)(Convert.ToUInt32(dataString.Substring(0, 4), 16));
                            if (tagManager.UpdateTagWithRssiOnlyS2(rssi, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if ((readerDataTypes & TagReaderReadDataType.SensorCodeS2) == TagReaderReadDataType.SensorCodeS2)
                    {
                        if (dataString.Length == (2 * 2))
                        {
                            int sensor = (int)(Convert.ToUInt32(dataString.Substring(0, 4), 16));
                            if (tagManager.UpdateTagWithSensorOnlyS2(sensor, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if ((readerDataTypes & TagReaderReadDataType.RssiCodeS3) == TagReaderReadDataType.RssiCodeS3)
                    {
                        if (dataString.Length == (2 * 2))
                        {
                            int rssi = (int)(Convert.ToUInt32(dataString.Substring(0, 4), 16));
                            if (tagManager.UpdateTagWithRssiOnlyS3(rssi, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if ((readerDataTypes & TagReaderReadDataType.SensorCodeS3) == TagReaderReadDataType.SensorCodeS3)
                    {
                        if (dataString.Length == (2 * 2))
                        {
                            int sensor = (int)(Convert.ToUInt32(dataString.Substring(0, 4), 16));
                            if (tagManager.UpdateTagWithSensorOnlyS3(sensor, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if ((readerDataTypes & TagReaderReadDataType.TempCalibration) == TagReaderReadDataType.TempCalibration)
                    {
                        // Applies the same four-word regrouping as Reader_ReadTempCal.
                        if (dataString.Length == (8 * 2))
                        {
                            string calString = dataString.Substring(0, 4) + " " + dataString.Substring(4, 4) + " "
                                                + dataString.Substring(8, 4) + " " + dataString.Substring(12, 4);
                            if (tagManager.UpdateTagWithTempCalibration(calString, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if ((readerDataTypes & TagReaderReadDataType.FarsensAndyData) == TagReaderReadDataType.FarsensAndyData)
                    {
                        if (dataString.Length == (8 * 2))
                        {
                            // Decodes the 8 bytes in the same way as the synchronous per-tag
                            // reads.
                            byte[] farsensData = HexStringConversion.ToByteArray(dataString);
                            if (tagManager.UpdateTagWithFarsens(farsensData, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if ((readerDataTypes & TagReaderReadDataType.FarsensRockyData) == TagReaderReadDataType.FarsensRockyData)
                    {
                        if (dataString.Length == (8 * 2))
                        {
                            byte[] farsensData = HexStringConversion.ToByteArray(dataString);
                            if (tagManager.UpdateTagWithFarsens(farsensData, epc, antenna, frequency, time, true, newReadData))
                            {
                                EnqueueContinuousReadData(newReadData);
                            }
                        }
                    }
                    else if (tagManager.UpdateTagWithEpc(epc, antenna, frequency, time, true, newReadData))
                    {
                        EnqueueContinuousReadData(newReadData);
                    }
                }
            }
        }

        /// <summary>
        /// Attached and detached together with ContinuousTagRead. Its empty body means read
        /// exceptions raised during continuous reading are not acted on here.
        /// </summary>
        private void ContinuousReadException(object sender, ReaderExceptionEventArgs e)
        {
        }

        /// <summary>
        /// Builds every read plan from the current antenna selection, then sets the Gen2 radio
        /// parameters from the base-class properties. The plans are built before the try, so they
        /// exist even when a radio setting fails. The result is true only when every parameter call
        /// inside the try succeeded.
        /// </summary>
        protected override bool Reader_InitReading(TagReaderReadMode readerReadMode)
        {
            bool retVal = false;
            // This one-byte mask is shared by both RSSI select filters below.
            byte[] tidFilter = new byte[] { Convert.ToByte("1F", 16) };

            TagOp modelReadOp = new Gen2.ReadData(Gen2.Bank.TID, 0x1, 1); // get model stored in TID address 0x1, 1 word
            TagOp tempCalReadOp = new Gen2.ReadData(Gen2.Bank.USER, 0x8, 4); // get cal stored in USER bank

            TagOp magnus2RssiReadOp = new Gen2.ReadData(Gen2.Bank.RESERVED, 0xD, 1); // get rssi code stored in RESERVED address 0xD, 1 word
            TagOp magnus2SensorReadOp = new Gen2.ReadData(Gen2.Bank.RESERVED, 0xB, 1); // get sensor code stored in RESERVED address 0xB, 1 word
            TagOp magnus3RssiSensorReadOp = new Gen2.ReadData(Gen2.Bank.RESERVED, 0xC, 2); // get sensor and rssi codes stored in RESERVED address 0xC, 2 words
            TagOp magnus3RssiReadOp = new Gen2.ReadData(Gen2.Bank.RESERVED, 0xD, 1); // get rssi code stored in RESERVED address 0xD, 1 word
            TagOp magnus3SensorReadOp = new Gen2.ReadData(Gen2.Bank.RESERVED, 0xC, 1); // get sensor code stored in RESERVED address 0xC, 1 word
            TagOp magnus3TempReadOp = new Gen2.ReadData(Gen2.Bank.RESERVED, 0xE, 1); // get temp stored in RESERVED address 0xE, 1 word

            TagOp farsensAndyDataReadOp = new Gen2.ReadData(Gen2.Bank.USER, 0x06, 4); // get Farsens data stored in USER address 0x06
            TagOp farsensRockyDataReadOp = new Gen2.ReadData(Gen2.Bank.USER, 0x100, 4); // get Farsens data stored in USER address 0x100

            // These selects match USER-bank bits at the given bit offset and length against the
            // mask. The first two use 8 bits of tidFilter, and the temperature one uses length 0
            // with no mask bytes.
            Gen2.Select hooper_RssiTagModelFilter = new Gen2.Select(false, Gen2.Bank.USER, 160, 8, tidFilter);
            Gen2.Select hooper_RssiSensorTagModelFilter = new Gen2.Select(false, Gen2.Bank.USER, 208, 8, tidFilter);
            Gen2.Select hooper_TempTagModelFilter = new Gen2.Select(false, Gen2.Bank.USER, 224, 0, new byte[0]);

            // Weights only matter between sibling sub-plans of a MultiReadPlan. CreateReadPlans
            // gives all siblings the same weight, so 100 versus 1000 here does not change how time
            // is split across ports.
            modelNumberReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, null, modelReadOp, 100);
            tempCalReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, null, tempCalReadOp, 1000);

            rssiS2ReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, hooper_RssiTagModelFilter, magnus2RssiReadOp, 1000);
            sensorS2ReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, null, magnus2SensorReadOp, 1000);


            rssiSensorS3ReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, hooper_RssiSensorTagModelFilter, magnus3RssiSensorReadOp, 100);
            sensorS3ReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, null, magnus3SensorReadOp, 1000);
            rssiS3ReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, hooper_RssiSensorTagModelFilter, magnus3RssiReadOp, 1000);

            tempReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, hooper_TempTagModelFilter, magnus3TempReadOp, 1000);

            farsensAndyDataReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, null, farsensAndyDataReadOp, 1000);
            farsensRockyDataReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, null, farsensRockyDataReadOp, 1000);

            // With no TagOp this plan carries no data operation, so reads return EPCs only.
            // Reader_ScanForTags and the default branch of continuous reading use it.
            epcOnlyReadPlans = CreateReadPlans(selectedAntennaPorts, TagProtocol.GEN2, null, null, 1000);

            try
            {
                Gen2.TagEncoding currentEncoding = (Gen2.TagEncoding)tmReader.ParamGet("/reader/gen2/tagEncoding");
                Gen2.LinkFrequency currentBlf = (Gen2.LinkFrequency)tmReader.ParamGet("/reader/gen2/BLF");
                Gen2.Tari currentTari = (Gen2.Tari)tmReader.ParamGet("/reader/gen2/tari");
                

                // set desired read mode.
                tmReader.ParamSet("/reader/gen2/BLF", Gen2.LinkFrequency.LINK250KHZ);
                // BLF 250 kHz and FM0 are set as a baseline first. The switches below override
                // them, and an encoding or BLF value not listed keeps that baseline. For session
                // and target, an unlisted value leaves whatever the reader already had.
                tmReader.ParamSet("/reader/gen2/tagEncoding", Gen2.TagEncoding.FM0);

                switch (ReaderEncoding)
                {
                    case TagReader.TagReaderRadioEncoding.FM0:
                        tmReader.ParamSet("/reader/gen2/tagEncoding", Gen2.TagEncoding.FM0);
                        break;
                    case TagReader.TagReaderRadioEncoding.M2:
                        tmReader.ParamSet("/reader/gen2/tagEncoding", Gen2.TagEncoding.M2);
                        break;
                    case TagReader.TagReaderRadioEncoding.M4:
                        tmReader.ParamSet("/reader/gen2/tagEncoding", Gen2.TagEncoding.M4);
                        break;
                    case TagReader.TagReaderRadioEncoding.M8:
                        tmReader.ParamSet("/reader/gen2/tagEncoding", Gen2.TagEncoding.M8);
                        break;
                }

                switch (ReaderTari)
                {
                    case TagReader.TagReaderRadioTari.Tari6_25us:
                        tmReader.ParamSet("/reader/gen2/tari", Gen2.Tari.TARI_6_25US);
                        break;
                    case TagReader.TagReaderRadioTari.Tari12_5us:
                        tmReader.ParamSet("/reader/gen2/tari", Gen2.Tari.TARI_12_5US);
                        break;
                    case TagReader.TagReaderRadioTari.Tari25us:
                        tmReader.ParamSet("/reader/gen2/tari", Gen2.Tari.TARI_25US);
                        break;
                }

                switch (ReaderBlf)
                {
                    case TagReader.TagReaderRadioBlf.Blf250kHz:
                        tmReader.ParamSet("/reader/gen2/BLF", Gen2.LinkFrequency.LINK250KHZ);
                        break;
                    case TagReader.TagReaderRadioBlf.Blf640kHz:
                        tmReader.ParamSet("/reader/gen2/BLF", Gen2.LinkFrequency.LINK640KHZ);
                        break;
                }

                // Specify Session
                switch (ReaderSession)
                {
                    case TagReader.TagReaderRadioSession.S0:
                        tmReader.ParamSet("/reader/gen2/session", Gen2.Session.S0);
                        break;
                    case TagReader.TagReaderRadioSession.S1:
                        tmReader.ParamSet("/reader/gen2/session", Gen2.Session.S1);
                        break;
                    case TagReader.TagReaderRadioSession.S2:
                        tmReader.ParamSet("/reader/gen2/session", Gen2.Session.S2);
                        break;
                    case TagReader.TagReaderRadioSession.S3:
                        tmReader.ParamSet("/reader/gen2/session", Gen2.Session.S3);
                        break;
                }

                // Specify Target
                switch (ReaderTarget)
                {
                    case TagReader.TagReaderRadioTarget.A:
                        tmReader.ParamSet("/reader/gen2/target", Gen2.Target.A);
                        break;
                    case TagReader.TagReaderRadioTarget.AB:
                        tmReader.ParamSet("/reader/gen2/target", Gen2.Target.AB);
                        break;
                    case TagReader.TagReaderRadioTarget.B:
                        tmReader.ParamSet("/reader/gen2/target", Gen2.Target.B);
                        break;
                    case TagReader.TagReaderRadioTarget.BA:
                        tmReader.ParamSet("/reader/gen2/target", Gen2.Target.BA);
                        break;
                }

                // Setup Q mode
                tmReader.ParamSet("/reader/gen2/q", new Gen2.DynamicQ());

                // Now verify what they are.
                currentEncoding = (Gen2.TagEncoding)tmReader.ParamGet("/reader/gen2/tagEncoding");
                currentBlf = (Gen2.LinkFrequency)tmReader.ParamGet("/reader/gen2/BLF");
                currentTari = (Gen2.Tari)tmReader.ParamGet("/reader/gen2/tari");

                // Reached only if every call above succeeded. The first exception skips all
                // remaining settings, so the reader can end up with only some of them applied, and
                // the method returns false.
                retVal = true;
            }
            catch (System.Exception)
            { }

            return retVal;
        }

        /// <summary>
        /// Sets the async on and off times, chooses one plan from readerDataTypes and starts the
        /// reader's background reading. StartReading returns at once, and reads then arrive through
        /// ContinuousTagRead. When several flags are set, only the first one in this chain decides
        /// the plan. Any exception gives false.
        /// </summary>
        protected override bool Reader_StartContinuousReading()
        {
            bool retVal = false;
            try
            {
                // Handlers are attached before StartReading so that tag reads arriving right after
                // the read starts still reach ContinuousTagRead. Each call adds them again, so
                // they must be removed by Reader_StopContinuousReading before the next start, or
                // every tag is processed twice. TagReader.StartReading calls it when this fails.
                tmReader.TagRead += ContinuousTagRead; // register for call-backs.
                tmReader.ReadException += ContinuousReadException; 
                // Replaces the asyncOffTime of 0 set by the factory with tmAsyncReadOffTime, which
                // is also initialised to 0.
                tmReader.ParamSet("/reader/read/asyncOnTime", tmAsyncReadOnTime);
                tmReader.ParamSet("/reader/read/asyncOffTime", tmAsyncReadOffTime);

                if ((readerDataTypes & TagReaderReadDataType.Model) == TagReaderReadDataType.Model)
                {
                    tmReader.ParamSet("/reader/read/plan", modelNumberReadPlans);
                }
                else if ((readerDataTypes & TagReaderReadDataType.Temperature) == TagReaderReadDataType.Temperature)
                {
                    tmReader.ParamSet("/reader/read/plan", tempReadPlans);
                }
                else if ((readerDataTypes & TagReaderReadDataType.TempCalibration) == TagReaderReadDataType.TempCalibration)
                {
                    tmReader.ParamSet("/reader/read/plan", tempCalReadPlans);
                }
                else if ((readerDataTypes & TagReaderReadDataType.RssiCodeS2) == TagReaderReadDataType.RssiCodeS2)
                {
                    tmReader.ParamSet("/reader/read/plan", rssiS2ReadPlans);
                }
                else if ((readerDataTypes & TagReaderReadDataType.SensorCodeS2) == TagReaderReadDataType.SensorCodeS2)
                {
                    tmReader.ParamSet("/reader/read/plan", sensorS2ReadPlans);
                }
                else if ((readerDataTypes & TagReaderReadDataType.RssiCodeS3) == TagReaderReadDataType.RssiCodeS3)
                {
                    tmReader.ParamSet("/reader/read/plan", rssiS3ReadPlans);
                }
                else if ((readerDataTypes & TagReaderReadDataType.SensorCodeS3) == TagReaderReadDataType.SensorCodeS3)
                {
                    tmReader.ParamSet("/reader/read/plan", sensorS3ReadPlans);
                }
                else if ((readerDataTypes & TagReaderReadDataType.FarsensAndyData) == TagReaderReadDataType.FarsensAndyData)
                {
                    tmReader.ParamSet("/reader/read/plan", farsensAndyDataReadPlans);
                }
                else if ((readerDataTypes & TagReaderReadDataType.FarsensRockyData) == TagReaderReadDataType.FarsensRockyData)
                {
                    tmReader.ParamSet("/reader/read/plan", farsensRockyDataReadPlans);
                }
                else // default to EPC only readlist
                {
                    // Used when no listed flag is set, matching the EPC-only fallback in
                    // ContinuousTagRead.
                    tmReader.ParamSet("/reader/read/plan", epcOnlyReadPlans);
                }

                tmReader.StartReading();
                retVal = true;
            }
            catch
            { }

            return retVal;
        }

        /// <summary>
        /// StopReading is called outside any try, so an exception from it reaches the caller and
        /// leaves both handlers attached. Otherwise the result is always true.
        /// </summary>
        protected override bool Reader_StopContinuousReading()
        {
            bool retVal = false;

            tmReader.StopReading(); // does not return until read background thread returns
            tmReader.TagRead -= ContinuousTagRead;  // un-register for call-backs.
            tmReader.ReadException -= ContinuousReadException;
            retVal = true;

            return retVal;
        }

        protected override bool Reader_IsReadTagSupported()
        {
            return true;
        }

        /// <summary>
        /// Runs one Gen2 read on the tag whose EPC matches, but only when tmReader exists and
        /// neither readWorker nor readWorkerContinuous is busy. For example, startWordAddress 2
        /// with numWords 3 reads words 2, 3 and 4. It returns null for a busy worker, an unmapped
        /// bank or a result that is not a ushort array. Exceptions from ExecuteTagOp are not
        /// caught.
        /// </summary>
        protected override ushort[] Reader_ReadTag(String epc, TagReaderMemoryBank memBank, UInt32 startWordAddress, Byte numWords)
        {
            ushort[] retVal = null;

            if (tmReader != null)
            {
                if ((readWorker == null || !readWorker.IsBusy) && (readWorkerContinuous == null || !readWorkerContinuous.IsBusy))
                {
                    bool validMemBank = false;
                    // USER is only an initial value; validMemBank decides whether any bank is used
                    // at all.
                    Gen2.Bank tmMemBank = Gen2.Bank.USER;
                    switch (memBank)
                    {
                        case TagReaderMemoryBank.User:
                            tmMemBank = Gen2.Bank.USER;
                            validMemBank = true;
                            break;
                        case TagReaderMemoryBank.Reserved:
                            tmMemBank = Gen2.Bank.RESERVED;
                            validMemBank = true;
                            break;
                        case TagReaderMemoryBank.TID:
                            tmMemBank = Gen2.Bank.TID;
                            validMemBank = true;
                            break;
                        case TagReaderMemoryBank.EPC:
                            tmMemBank = Gen2.Bank.EPC;
                            validMemBank = true;
                            break;
                    }

                    if (validMemBank)
                    {
                        TagFilter tmEpcFilter = new ThingMagic.TagData(epc);
                        TagOp readData = new Gen2.ReadData(tmMemBank, startWordAddress, numWords);
                        retVal = tmReader.ExecuteTagOp(readData, tmEpcFilter) as ushort[];
                    }
                }
            }

            return retVal;
        }

        protected override bool Reader_IsWriteTagSupported()
        {
            return true;
        }

        /// <summary>
        /// Uses the same guards and bank mapping as Reader_ReadTag. The write covers
        /// writeData.Length words starting at startWordAddress. True means ExecuteTagOp returned
        /// without throwing, and a busy worker or unmapped bank returns false without writing.
        /// </summary>
        protected override bool Reader_WriteTag(String epc, TagReaderMemoryBank memBank, UInt32 startWordAddress, ushort[] writeData)
        {
            bool retVal = false;

            if (tmReader != null)
            {
                if ((readWorker == null || !readWorker.IsBusy) && (readWorkerContinuous == null || !readWorkerContinuous.IsBusy))
                {
                    bool validMemBank = false;
                    Gen2.Bank tmMemBank = Gen2.Bank.USER;
                    switch (memBank)
                    {
                        case TagReaderMemoryBank.User:
                            tmMemBank = Gen2.Bank.USER;
                            validMemBank = true;
                            break;
                        case TagReaderMemoryBank.Reserved:
                            tmMemBank = Gen2.Bank.RESERVED;
                            validMemBank = true;
                            break;
                        case TagReaderMemoryBank.TID:
                            tmMemBank = Gen2.Bank.TID;
                            validMemBank = true;
                            break;
                        case TagReaderMemoryBank.EPC:
                            tmMemBank = Gen2.Bank.EPC;
                            validMemBank = true;
                            break;
                    }

                    if (validMemBank)
                    {
                        TagFilter tmEpcFilter = new ThingMagic.TagData(epc);
                        TagOp writeOp = new Gen2.WriteData(tmMemBank, startWordAddress, writeData);
                        tmReader.ExecuteTagOp(writeOp, tmEpcFilter);
                        retVal = true;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Rewrites the EPC of the tag whose current EPC equals epc. Both strings must be
        /// non-blank, and both are converted by ThingMagic.TagData. Exceptions from that conversion
        /// or from WriteTag reach the caller, and true means WriteTag returned.
        /// </summary>
        protected override bool Reader_WriteTagEpc(String epc, String newEpc)
        {
            bool retVal = false;

            if (tmReader != null)
            {
                if ((readWorker == null || !readWorker.IsBusy) && (readWorkerContinuous == null || !readWorkerContinuous.IsBusy))
                {
                    if (!String.IsNullOrWhiteSpace(epc) && !String.IsNullOrWhiteSpace(newEpc))
                    {
                        TagFilter tmEpcFilter = new ThingMagic.TagData(epc);
                        ThingMagic.TagData tmNewEpc = new ThingMagic.TagData(newEpc);

                        tmReader.WriteTag(tmEpcFilter, tmNewEpc);
                        retVal = true;
                    }
                }
            }

            return retVal;
        }
        #endregion
    }
}
