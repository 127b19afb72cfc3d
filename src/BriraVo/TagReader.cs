/*
 * Provides the shared base for RFID tag reader drivers: it keeps radio settings (read time,
 * inter-cycle delay, per-antenna power, up to three power levels, link parameters) and forwards
 * hardware work to abstract or virtual Reader_ methods that each concrete reader implements.
 * Reading runs on one of two BackgroundWorkers, picked by the read mode when StartReading is
 * called. Timed mode loops ReadTags and reports the shared tag list through a callback. Continuous
 * mode drains a concurrent queue that subclasses fill through EnqueueContinuousReadData.
 * StopReading, StopReadingAsync and Close cancel whichever worker is running, and
 * CreateAndInitialize picks a concrete reader by port and type and sets it to its maximum power.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Threading;
using System.Collections.Concurrent;

namespace BriraVo
{
    /// <summary>
    /// Callers use the public members; subclasses supply the Reader_ hooks, and most public members
    /// are thin wrappers around them so that the base class can add clamping, retries or ordering
    /// around the hardware call.
    /// </summary>
    public abstract class TagReader
    {
        /// <summary>
        /// Value that readerRadioTemp holds until a subclass stores a real reading, so callers can
        /// compare ReaderRadioTemp against it to tell that no temperature is available.
        /// </summary>
        public const int InvalidReaderTemp = -9999;
        // this prevents the the next read attempt too soon after radio is turned on from throwing a lockup
        private const int radioReadDelayCountms = 250;

        // wait for reader stopping reading to be pending
        private const int stopWaitTimeout_ms = 5000;
        /// <summary>
        /// Poll step used by StopReading, StopReadingAsync and Close; StopReading and
        /// StopReadingAsync keep sleeping in these steps until the worker is idle or
        /// stopWaitTimeout_ms is passed.
        /// </summary>
        private const int stopWaitTime_ms = 100;

        /// <summary>
        /// Used by ReadTag as an inclusive bound on the retry counter, so a value of 3 allows one
        /// first try plus three retries, four calls in all.
        /// </summary>
        private const int ReadWriteFailMax = 3;

        protected string hardwareVersion = "";
        public string HardwareVersion
        {
            get
            {
                return hardwareVersion;
            }
        }

        protected string softwareVersion = "";
        public string SoftwareVersion
        {
            get
            {
                return softwareVersion;
            }
        }

        protected string readerModel = "";
        public string ReaderModel
        {
            get
            {
                return readerModel;
            }
        }

        protected string readerId = "";
        public string ReaderId
        {
            get
            {
                return readerId;
            }
        }

        protected string readerGroup = "";
        public string ReaderGroup
        {
            get
            {
                return readerGroup;
            }
        }

        protected string readerMfg = "";
        public string ReaderMfg
        {
            get
            {
                return readerMfg;
            }
        }

        /// <summary>
        /// Starts at the InvalidReaderTemp value and changes only when a subclass writes a measured
        /// value.
        /// </summary>
        protected int readerRadioTemp = InvalidReaderTemp;
        public int ReaderRadioTemp
        {
            get
            {
                return readerRadioTemp;
            }
        }

        /// <summary>
        /// Reports the subclass capability through the virtual hook, which returns true unless a
        /// subclass overrides it.
        /// </summary>
        public bool IsReaderRadioTempSupported
        {
            get
            {
                return Reader_IsRadioTempSupported();
            }
        }

        protected string readerURI = "";
        public string ReaderURI
        {
            get
            {
                return readerURI;
            }
        }

        protected string readerPort = "";
        public string ReaderPort
        {
            get
            {
                return readerPort;
            }
        }

        public bool IsAntennaTuningSupported
        {
            get
            {
                return Reader_IsAntennaTuningSupported();
            }
        }

        public bool TuneAntenna()
        {
            return Reader_TuneAntenna();
        }

        protected string apiVersion = "";
        public string ApiVersion
        {
            get
            {
                return apiVersion;
            }
        }

        /// <summary>
        /// Drives Timed reads: the constructor binds it to RunReadWorker and turns on cancellation
        /// and progress reporting.
        /// </summary>
        protected BackgroundWorker readWorker = new BackgroundWorker();
        /// <summary>
        /// Drives Continuous reads by running RunReadWorkerContinuous, which consumes
        /// tagReadDataQueue.
        /// </summary>
        protected BackgroundWorker readWorkerContinuous = new BackgroundWorker();

        /// <summary>
        /// Pause in milliseconds that RunReadWorker waits after each successful single-power cycle;
        /// it defaults to 0, which skips the wait.
        /// </summary>
        private int radioReadDelaySetting;
        /// <summary>
        /// Bounds that SetRadioReadDelay clamps against; they are public fields, so a change takes
        /// effect on the next call to SetRadioReadDelay and is not applied to the value already
        /// stored.
        /// </summary>
        public int readDelayMin = 0;
        public int readDelayMax = 30 * 60 * 1000;  // milliseconds

        public int ReadDelay
        {
            get 
            {
                return radioReadDelaySetting;
            }
        }

        /// <summary>
        /// Uses integer division, so partial minutes are dropped: 90000 ms gives "1" and 59999 ms
        /// gives "0".
        /// </summary>
        public string ReadDelayminutes()
        {
            return (radioReadDelaySetting/60000).ToString();
        }

        /// <summary>
        /// Clamps the requested delay into [ReadDelayMin, ReadDelayMax], stores it and returns the
        /// stored value; for example -5 becomes 0 and 2,400,000 becomes 1,800,000 with the default
        /// bounds.
        /// </summary>
        public int SetRadioReadDelay(int readDelaySetting)
        {
            if (readDelaySetting < ReadDelayMin())
            {
                readDelaySetting = ReadDelayMin();
            }
            else if (readDelaySetting > ReadDelayMax())
            {
                readDelaySetting = ReadDelayMax();
            }
            radioReadDelaySetting = readDelaySetting;
            return radioReadDelaySetting;
        }

        public int ReadDelayMin()
        {
            return readDelayMin;
        }

        public int ReadDelayMax()
        {
            return readDelayMax;
        }

        /// <summary>
        /// Mode that StartReading uses to choose a worker and that StopReading passes to
        /// Reader_DeinitReading, so changing it while reading means deinitialization is run for the
        /// new mode, not the one that was started.
        /// </summary>
        private TagReaderReadMode readerReadMode;
        /// <summary>
        /// Swaps in the new mode and returns the previous one, so a caller can restore it later; it
        /// does not start or stop anything.
        /// </summary>
        public TagReaderReadMode SetReadMode(TagReaderReadMode newReadMode)
        {
            TagReaderReadMode oldReadMode = readerReadMode;
            readerReadMode = newReadMode;

            return oldReadMode;
        }

        public TagReaderReadMode GetReadMode()
        {
            return readerReadMode;
        }

        /// <summary>
        /// Read duration passed to every Reader_ read call in ReadTags; it stays 0 until
        /// SetRadioReadTime stores a clamped value.
        /// </summary>
        protected int radioReadTimeSetting;
        public int ReadTime
        {
            get
            {
                return radioReadTimeSetting;
            }
        }

        public string ReadTimems()
        {
            return radioReadTimeSetting.ToString();
        }

        /// <summary>
        /// Clamps against the subclass limits that are queried on each call, then stores and
        /// returns the result; a value below ReadTimeMin is raised to it, and a value above
        /// ReadTimeMax is lowered to it.
        /// </summary>
        public int SetRadioReadTime(int readTimeSetting)
        {
            if (readTimeSetting < ReadTimeMin())
            {
                readTimeSetting = ReadTimeMin();
            }
            else if (readTimeSetting > ReadTimeMax())
            {
                readTimeSetting = ReadTimeMax();
            }
            radioReadTimeSetting = readTimeSetting;
            return radioReadTimeSetting;
        }

        public int ReadTimeMin()
        {
            return Reader_ReadTimeMin();
        }

        public int ReadTimeMax()
        {
            return Reader_ReadTimeMax();
        }

        public bool IsReadTimeSettingSupported
        {
            get
            {
                return Reader_IsReadTimeSupported();
            }
        }

        public bool IsContinuousReadSupported
        {
            get
            {
                return Reader_IsContinuousReadSupported();
            }
        }

        /// <summary>
        /// Per-antenna power store; it is used for single-power Timed reads and for Continuous
        /// reads, and the three nullable levels below replace it during Timed reads when any of
        /// them is set.
        /// </summary>
        private RadioPowerHandler radioReadPowerSetting = new RadioPowerHandler();
        /// <summary>
        /// Optional power levels for Timed reads; null turns a level off, and while at least one is
        /// set RunReadWorker cycles through the set levels in High, Med, Low order instead of using
        /// radioReadPowerSetting.
        /// </summary>
        private int? radioReadPowerSettingHigh = null;
        private int? radioReadPowerSettingMed = null;
        private int? radioReadPowerSettingLow = null;

        /// <summary>
        /// Returns the power the handler holds for the given antenna; -1 is passed on to
        /// RadioPowerHandler unchanged.
        /// </summary>
        public int RadioReadPower(int antennaPort = -1)
        {
            return radioReadPowerSetting.GetRadioPower(antennaPort);
        }

        /// <summary>
        /// Divides by 100 and formats the result, so 3000 becomes "30" and 2750 becomes "27.5".
        /// </summary>
        public static string PowerToString(double power) //power is in 10 microW increments
        {
            power = power/100;
            return power.ToString();
        }

        /// <summary>
        /// Formats the stored power for the antenna through PowerToString, for example a stored
        /// 3000 shows as "30".
        /// </summary>
        public string RadioReadPowerdBm(int antennaPort = -1)
        {
            double power = radioReadPowerSetting.GetRadioPower(antennaPort);
            return PowerToString(power);
        }

        /// <summary>
        /// Clamps one level into the subclass power range; used only by SetRadioReadPowerLevels.
        /// </summary>
        private int AdjustPowerSetting(int powerSetting)
        {
            if (powerSetting < RadioPowerMin())
            {
                powerSetting = RadioPowerMin();
            }
            else if (powerSetting > RadioPowerMax())
            {
                powerSetting = RadioPowerMax();
            }
            return powerSetting;
        }

        /// <summary>
        /// Copies each argument and clamps only the ones that have a value, so null stays null and
        /// switches that level off; passing three nulls returns RunReadWorker to single-power reads
        /// with the delay between cycles.
        /// </summary>
        public void SetRadioReadPowerLevels(int? powerSettingHigh, int? powerSettingMed, int? powerSettingLow)
        {
            radioReadPowerSettingHigh = powerSettingHigh;
            if (radioReadPowerSettingHigh.HasValue)
            {
                radioReadPowerSettingHigh = AdjustPowerSetting((int)radioReadPowerSettingHigh);
            }
            radioReadPowerSettingMed = powerSettingMed;
            if (radioReadPowerSettingMed.HasValue)
            {
                radioReadPowerSettingMed = AdjustPowerSetting((int)radioReadPowerSettingMed);
            }
            radioReadPowerSettingLow = powerSettingLow;
            if (radioReadPowerSettingLow.HasValue)
            {
                radioReadPowerSettingLow = AdjustPowerSetting((int)radioReadPowerSettingLow);
            }
        }

        /// <summary>
        /// Clamps into [RadioPowerMin, RadioPowerMax], stores it for the antenna and returns what
        /// the handler then reports for that antenna; the hardware is not updated until a read
        /// starts.
        /// </summary>
        public int SetRadioReadPower(int powerSetting, int antennaPort = -1)
        {
            if (powerSetting < RadioPowerMin())
            {
                powerSetting = RadioPowerMin();
            }
            else if (powerSetting > RadioPowerMax())
            {
                powerSetting = RadioPowerMax();
            }
            radioReadPowerSetting.SetRadioPower(powerSetting, antennaPort);
            return radioReadPowerSetting.GetRadioPower(antennaPort);
        }

        /// <summary>
        /// Pushes the whole per-antenna handler to the hardware; a null handler is ignored so that
        /// no subclass call is made.
        /// </summary>
        private void SetReaderPower(RadioPowerHandler radioPowerHandler)
        {
            if(radioPowerHandler == null)
            {
                return;
            }
            Reader_SetReaderPower(radioPowerHandler);
        }

        /// <summary>
        /// Pushes one power value to the hardware; this overload is used for the High, Med and Low
        /// levels.
        /// </summary>
        private void SetReaderPower(int radioPower)
        {
            Reader_SetReaderPower(radioPower);
        }

        public int RadioPowerMin()
        {
            return Reader_RadioPowerMin();
        }

        public int RadioPowerMax()
        {
            return Reader_RadioPowerMax();
        }

        /// <summary>
        /// Asks the subclass to refresh its power limits; it is called after a region change and
        /// after creation, so later clamping uses the current limits.
        /// </summary>
        private bool UpdateRadioPowerMinMax()
        {
            return Reader_UpdateRadioPowerMinMax();
        }

        public bool IsTargetABSupported
        {
            get
            {
                return Reader_IsTargetABSupported();
            }
        }

        public bool IsTargetBASupported
        {
            get
            {
                return Reader_IsTargetBASupported();
            }
        }

        /// <summary>
        /// Backscatter link frequency choices; each Max/Mid sensitivity and Max rate property maps
        /// to one of these.
        /// </summary>
        public enum TagReaderRadioBlf
        {
            Blf160kHz,
            Blf250kHz,
            Blf640kHz
        };

        public TagReaderRadioBlf MaxSensitivityLinkFrequency
        {
            get
            {
                return Reader_MaxSensitivityLinkFrequency();
            }
        }

        public TagReaderRadioBlf MidSensitivityLinkFrequency
        {
            get
            {
                return Reader_MidSensitivityLinkFrequency();
            }
        }

        public TagReaderRadioBlf MaxRateLinkFrequency
        {
            get
            {
                return Reader_MaxRateLinkFrequency();
            }
        }

        /// <summary>
        /// Maps each named member to its label; a value outside the enum, for example one cast from
        /// an integer, falls to the default case and returns "unknown".
        /// </summary>
        public static string LinkFrequencyToString(TagReaderRadioBlf blf)
        {
            string ret = "unknown";
            switch (blf)
            {
                case TagReaderRadioBlf.Blf160kHz:
                    ret = "160kHz";
                    break;
                case TagReaderRadioBlf.Blf250kHz:
                    ret = "250kHz";
                    break;
                case TagReaderRadioBlf.Blf640kHz:
                    ret = "640kHz";
                    break;
                default:
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Defaults returned by the virtual link-frequency hooks; subclasses can override the hooks
        /// but cannot change these fields.
        /// </summary>
        private TagReaderRadioBlf DefaultMaxSensitivityLinkFreq = TagReaderRadioBlf.Blf250kHz;
        private TagReaderRadioBlf DefaultMidSensitivityLinkFreq = TagReaderRadioBlf.Blf250kHz;
        private TagReaderRadioBlf DefaultMaxRateLinkFreq = TagReaderRadioBlf.Blf640kHz;

        /// <summary>
        /// Plain settable value with no checks; nothing in this class reads it.
        /// </summary>
        public TagReaderRadioBlf ReaderBlf { get; set; } = TagReaderRadioBlf.Blf250kHz;  // should be set by reader depending on sensitivity/max rate

        public enum TagReaderRadioTari
        {
            Tari6_25us,
            Tari12_5us,
            Tari25us
        };

        /// <summary>
        /// Tari defaults; unlike the link frequency, the MaxSensitivityTari, MidSensitivityTari and
        /// MaxRateTari properties return these directly with no virtual hook.
        /// </summary>
        private TagReaderRadioTari DefaultMaxSensitivityTari = TagReaderRadioTari.Tari25us;
        private TagReaderRadioTari DefaultMidSensitivityTari = TagReaderRadioTari.Tari12_5us;
        private TagReaderRadioTari DefaultMaxRateTari = TagReaderRadioTari.Tari6_25us;

        public TagReaderRadioTari ReaderTari { get; set; } = TagReaderRadioTari.Tari25us; // should be set by reader depending on sensitivity/max rate

        public enum TagReaderRadioEncoding
        {
            FM0,
            M2,
            M4,
            M8
        };

        /// <summary>
        /// Returns the fixed private default; there is no subclass hook for the encoding.
        /// </summary>
        public TagReaderRadioEncoding MaxSensitivityEncoding
        {
            get
            {
                return DefaultMaxSensitivityEncoding;
            }
        }

        public TagReaderRadioEncoding MidSensitivityEncoding
        {
            get
            {
                return DefaultMidSensitivityEncoding;
            }
        }

        public TagReaderRadioEncoding MaxRateEncoding
        {
            get
            {
                return DefaultMaxRateEncoding;
            }
        }

        /// <summary>
        /// Encoding defaults used by the three encoding properties: M8 for max sensitivity and FM0
        /// for mid sensitivity and max rate.
        /// </summary>
        private TagReaderRadioEncoding DefaultMaxSensitivityEncoding = TagReaderRadioEncoding.M8;
        private TagReaderRadioEncoding DefaultMidSensitivityEncoding = TagReaderRadioEncoding.FM0;
        private TagReaderRadioEncoding DefaultMaxRateEncoding = TagReaderRadioEncoding.FM0;

        public TagReaderRadioEncoding ReaderEncoding { get; set; } = TagReaderRadioEncoding.FM0; // should be set by reader depending on sensitivity/max rate

        /// <summary>
        /// Returns the enum member name, for example "M4".
        /// </summary>
        public static string EncodingToString(TagReaderRadioEncoding encoding)
        {
            return encoding.ToString();
        }

        public enum TagReaderRadioSession
        {
            S0,
            S1,
            S2,
            S3
        };

        /// <summary>
        /// Plain settable value; this class only initializes it and never reads it.
        /// </summary>
        public TagReaderRadioSession ReaderSession { get; set; } = TagReaderRadioSession.S0;  // should not ever change unless absolutely necessary

        public enum TagReaderRadioTarget
        {
            A,
            B,
            AB,
            BA
        };

        /// <summary>
        /// Plain settable value; ReaderTarget starts at AB, and IsTargetABSupported and
        /// IsTargetBASupported report which inverting targets a subclass allows.
        /// </summary>
        public TagReaderRadioTarget ReaderTarget { get; set; } = TagReaderRadioTarget.AB;  // should generally be an invert, unless last read was sensitivity level

        public TagReaderRadioTari MaxSensitivityTari
        {
            get
            {
                return DefaultMaxSensitivityTari;
            }
        }

        public TagReaderRadioTari MidSensitivityTari
        {
            get
            {
                return DefaultMidSensitivityTari;
            }
        }

        public TagReaderRadioTari MaxRateTari
        {
            get
            {
                return DefaultMaxRateTari;
            }
        }

        public static string TariToString(TagReaderRadioTari tari)
        {
            string ret = "unknown";
            switch (tari)
            {
                case TagReaderRadioTari.Tari6_25us:
                    ret = "6.25us";
                    break;
                case TagReaderRadioTari.Tari12_5us:
                    ret = "12.5us";
                    break;
                case TagReaderRadioTari.Tari25us:
                    ret = "25us";
                    break;
                default:
                    break;
            }
            return ret;
        }

        public bool IsFarsensSupported
        {
            get
            {
                return Reader_IsFarsensSupported();
            }
        }

        public string GetCurrentRegion()
        {
            return Reader_GetCurrentRegion();
        }

        /// <summary>
        /// Sets the region first and then refreshes the power limits, because the limits are
        /// queried from the subclass and may differ per region; the refresh result is ignored and
        /// only the set result is returned.
        /// </summary>
        public bool SetCurrentRegion(string setRegion)
        {
            bool ret = Reader_SetCurrentRegion(setRegion);
            // Power values already stored are not clamped again here; the new limits apply from
            // the next SetRadioReadPower or SetRadioReadPowerLevels call.
            UpdateRadioPowerMinMax();
            return ret;
        }

        public List<string> GetAvailableRegions()
        {
            return Reader_GetAvailableRegions();
        }

        public bool IsAntennaAvailable(int index)
        {
            return Reader_IsAntennaAvailable(index);
        }

        public bool IsAntennaConnected(int index)
        {
            return Reader_IsAntennaConnected(index);
        }

        public void SelectAntenna(int index, bool setting)
        {
            Reader_SelectAntenna(index, setting);
        }

        public int[] GetAvailableGpioOutputs()
        {
            return Reader_GetAvailableGpioOutputs();
        }

        public bool SetGpioOutput(int gpio, bool value)
        {
            return Reader_SetGpioOutput(gpio, value);
        }

        public int[] GetAvailableGpioInputs()
        {
            return Reader_GetAvailableGpioInputs();
        }

        public bool GetGpioInput(int gpio)
        {
            return Reader_GetGpioInput(gpio);
        }

        /// <summary>
        /// Filled in by subclasses; GetReaderName uses readerPortType to choose between "on" and
        /// "at".
        /// </summary>
        protected TagReaderPortType readerPortType = TagReaderPortType.Unknown;
        protected TagReaderType readerType = TagReaderType.Unknown;

        /// <summary>
        /// Shared tag store that Reader_ calls fill; StartReading resets it, ReadTags queries it to
        /// skip reads, and both workers pass its tagList to the results callback.
        /// </summary>
        protected TagManager tagManager = new TagManager();

        /// <summary>
        /// Producer/consumer queue between subclass callbacks (EnqueueContinuousReadData) and the
        /// continuous worker thread; it is flushed before each continuous start and when the
        /// consumer is cancelled.
        /// </summary>
        private ConcurrentQueue<TagData> tagReadDataQueue = new ConcurrentQueue<TagData>();

        /// <summary>
        /// Binds both workers to their handlers once per instance; only readWorker reports
        /// progress, and both support the CancelAsync calls that StopReading and Close rely on.
        /// </summary>
        public TagReader()
        {
            readWorker.WorkerReportsProgress = true;
            readWorker.WorkerSupportsCancellation = true;
            readWorker.DoWork += new DoWorkEventHandler(this.RunReadWorker);
            readWorker.ProgressChanged += new ProgressChangedEventHandler(this.ReadWorkerUpdate);
            readWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ReadWorkerStopped);

            readWorkerContinuous.WorkerReportsProgress = false;
            readWorkerContinuous.WorkerSupportsCancellation = true;
            readWorkerContinuous.DoWork += new DoWorkEventHandler(this.RunReadWorkerContinuous);
        }

        /// <summary>
        /// Progress and completion handlers are bound but have empty bodies, so an exception thrown
        /// inside RunReadWorker ends up in the RunWorkerCompleted arguments and nothing acts on it.
        /// </summary>
        void ReadWorkerUpdate(object sender, ProgressChangedEventArgs e)
        {

        }

        void ReadWorkerStopped(object sender, RunWorkerCompletedEventArgs e)
        {
        
        }

        /// <summary>
        /// Called by subclasses as each tag report arrives; RunReadWorkerContinuous dequeues these
        /// items on its own thread.
        /// </summary>
        protected void EnqueueContinuousReadData(TagData tagData)
        {
            if(this.tagReadDataQueue != null)
            {
                this.tagReadDataQueue.Enqueue(tagData);
            }
        }

        /// <summary>
        /// Uses the manufacturer, model and port text from GetReaderName.
        /// </summary>
        public override string ToString()
        {
            return GetReaderName();
        }

        /// <summary>
        /// Sends a cancel request to each busy worker and then sleeps 100 ms for each before
        /// closing the hardware; it does not wait until the worker is actually idle and does not
        /// call Reader_StopContinuousReading or Reader_DeinitReading.
        /// </summary>
        public void Close()
        {
            if (this.readWorker.IsBusy)
            {
                this.readWorker.CancelAsync();
                Thread.Sleep(stopWaitTime_ms);
            }
            if (this.readWorkerContinuous.IsBusy)
            {
                this.readWorkerContinuous.CancelAsync();
                Thread.Sleep(stopWaitTime_ms);
            }
            // Runs even when neither worker was busy, so Close always reaches the subclass.
            Reader_Close();
        }

        protected abstract void Reader_Close();

        protected abstract int Reader_GetDefaultRadioReadTime();

        /// <summary>
        /// Capability hooks with default answers; a subclass overrides only the ones its hardware
        /// does not match.
        /// </summary>
        protected virtual bool Reader_IsRadioTempSupported()
        {
            return true;
        }

        protected virtual bool Reader_IsTargetABSupported()
        {
            return true;
        }

        protected virtual bool Reader_IsTargetBASupported()
        {
            return true;
        }

        protected virtual TagReaderRadioBlf Reader_MaxSensitivityLinkFrequency()
        {
            return DefaultMaxSensitivityLinkFreq;
        }

        protected virtual TagReaderRadioBlf Reader_MidSensitivityLinkFrequency()
        {
            return DefaultMidSensitivityLinkFreq;
        }

        protected virtual TagReaderRadioBlf Reader_MaxRateLinkFrequency()
        {
            return DefaultMaxRateLinkFreq;
        }

        protected abstract int  Reader_ReadTimeMin(); 

        protected abstract int Reader_ReadTimeMax();

        protected virtual bool Reader_IsReadTimeSupported()
        {
            return true;
        }

        protected virtual bool Reader_IsAntennaTuningSupported()
        {
            return false;
        }

        protected virtual bool Reader_TuneAntenna()
        {
            return false;
        }

        protected abstract void Reader_SetReaderPower(RadioPowerHandler radioPowerHandler);
        protected abstract void Reader_SetReaderPower(int radioPower);

        protected abstract int Reader_RadioPowerMin();
        protected abstract int Reader_RadioPowerMax();

        protected abstract bool Reader_UpdateRadioPowerMinMax();

        protected abstract string Reader_GetCurrentRegion();

        protected abstract bool Reader_SetCurrentRegion(string setRegion);

        protected abstract List<string> Reader_GetAvailableRegions();

        protected abstract bool Reader_IsAntennaAvailable(int index);

        protected abstract bool Reader_IsAntennaConnected(int index);
        protected abstract void Reader_SelectAntenna(int index, bool setting);

        protected abstract int[] Reader_GetAvailableGpioOutputs();

        protected abstract bool Reader_SetGpioOutput(int gpio, bool value);

        protected abstract int[] Reader_GetAvailableGpioInputs();

        protected abstract bool Reader_GetGpioInput(int gpio);

        /// <summary>
        /// Called by StartReading with the current mode before any worker starts; a false return
        /// leaves both workers idle and makes StartReading return false.
        /// </summary>
        protected abstract bool Reader_InitReading(TagReaderReadMode readerReadMode);
        
        /// <summary>
        /// Called at the end of every StopReading and StopReadingAsync, including the one at the
        /// start of StartReading, so a subclass must accept it when no read is running.
        /// </summary>
        protected virtual bool Reader_DeinitReading(TagReaderReadMode readerReadMode)
        {
            return true;
        }
        protected abstract bool Reader_StartContinuousReading();

        protected abstract bool Reader_StopContinuousReading();

        protected virtual bool Reader_IsContinuousReadSupported()
        {
            return true;
        }

        /// <summary>
        /// Each read hook receives the current ReadTime; ReadTags ignores their bool results, so a
        /// failed phase does not stop the later phases.
        /// </summary>
        protected abstract bool Reader_ScanForTags(int readTime);

        protected abstract bool Reader_ReadModelNumber(int readTime);

        protected abstract bool Reader_ReadTempCal(int readTime);

        protected abstract bool Reader_ReadTemp(int readTime);

        protected abstract bool Reader_ReadSensorAndRssi(int readTime, TagModel tagModel);
        protected abstract bool Reader_ReadSensorCodeOnly(int readTime, TagModel tagModel);
        protected abstract bool Reader_ReadRssiCodeOnly(int readTime, TagModel tagModel);

        protected abstract bool Reader_ReadFarsensAndyData(int readTime);

        protected abstract bool Reader_ReadFarsensRockyData(int readTime);

        protected virtual bool Reader_IsFarsensSupported()
        {
            return true;
        }

        /// <summary>
        /// Flag mask that ReadTags tests one flag at a time to decide which read phases to run.
        /// </summary>
        protected TagReaderReadDataType readerDataTypes = (TagReaderReadDataType)0x7f;
        public TagReaderReadDataType ReaderDataTypes
        {
            get
            {
                return this.readerDataTypes;
            }
            set
            {
                this.readerDataTypes = value;
            }
        }


        public bool IsReadTagSupported()
        {
            return Reader_IsReadTagSupported();
        }

        protected virtual bool Reader_IsReadTagSupported()
        {
            return false;
        }

        /// <summary>
        /// Retries the subclass read whenever it throws, up to ReadWriteFailMax retries, and
        /// returns null if every attempt fails; a subclass that returns null without throwing is
        /// treated as a success.
        /// </summary>
        public UInt16[] ReadTag(string epc, TagReaderMemoryBank memBank, UInt32 startWordAddress, Byte numWords)
        {
            UInt16[] value = null;
            int retries = 0;
            bool success = false;
            // With ReadWriteFailMax 3, retries goes 0, 1, 2, 3 while failing, so the loop makes
            // four attempts before giving up.
            while(!success && (retries <= ReadWriteFailMax))  // truly abnormal if read fails after this many retries
            {
                try
                {
                    value = Reader_ReadTag(epc, memBank, startWordAddress, numWords);
                    success = true;
                }
                catch {
                    // Every exception is caught and counted as a failed attempt; the exception
                    // itself is discarded.
                    retries++;
                }
            }

            return value;
        }

        protected virtual UInt16[] Reader_ReadTag(string epc, TagReaderMemoryBank memBank, UInt32 startWordAddress, Byte numWords)
        {
            return null;
        }

        public bool IsWriteTagSupported()
        {
            return Reader_IsWriteTagSupported();
        }

        protected virtual bool Reader_IsWriteTagSupported()
        {
            return false;
        }

        /// <summary>
        /// Requests for the EPC bank are turned down with false before reaching the subclass,
        /// because WriteTagEpc handles that bank; other banks are passed straight through with no
        /// retry.
        /// </summary>
        public bool WriteTag(string epc, TagReaderMemoryBank memBank, UInt32 startWordAddress, UInt16[] writeData)
        {
            if (memBank == TagReaderMemoryBank.EPC)  // use WriteTagEpc();
            {
                return false;
            }
            else
            {
                return Reader_WriteTag(epc, memBank, startWordAddress, writeData);
            }
        }

        protected virtual bool Reader_WriteTag(string epc, TagReaderMemoryBank memBank, UInt32 startWordAddress, UInt16[] writeData)
        {
            return false;
        }

        public bool WriteTagEpc(string epc, string newEpc)
        {
            return Reader_WriteTagEpc(epc, newEpc);
        }

        protected virtual bool Reader_WriteTagEpc(string epc, string newEpc)
        {
            return false;
        }

        /// <summary>
        /// Private pass-through wrappers used only by ReadTags; each hands the read time (and tag
        /// model where given) to its Reader_ hook.
        /// </summary>
        private bool ScanForTags(int readTime)
        {
            return Reader_ScanForTags(readTime);
        }

        private bool ReadModelNumber(int readTime)
        {
            return Reader_ReadModelNumber(readTime);
        }

        private bool ReadTempCal(int readTime)
        {
            return Reader_ReadTempCal(readTime);
        }
        private bool ReadTemp(int readTime)
        {
            return Reader_ReadTemp(readTime);
        }

        private bool ReadSensorAndRssi(int readTime, TagModel tagModel)
        {
            return Reader_ReadSensorAndRssi(readTime, tagModel);
        }

        private bool ReadSensorCodeOnly(int readTime, TagModel tagModel)
        {
            return Reader_ReadSensorCodeOnly(readTime, tagModel);
        }

        private bool ReadRssiCodeOnly(int readTime, TagModel tagModel)
        {
            return Reader_ReadRssiCodeOnly(readTime, tagModel);
        }

        private bool ReadFarsensAndyData(int readTime)
        {
            return Reader_ReadFarsensAndyData(readTime);
        }

        private bool ReadFarsensRockyData(int readTime)
        {
            return Reader_ReadFarsensRockyData(readTime);
        }

        /// <summary>
        /// Runs one read cycle as a fixed series of phases: scan, model, temperature calibration,
        /// S3 sensor/RSSI, S2 sensor/RSSI, temperature, then the two Farsens phases. Each phase
        /// runs only if its flag is set in readerDataTypes, and the worker's cancellation is
        /// checked between phases. It returns false only when cancellation is seen, after setting
        /// e.Cancel, and true otherwise, which is what keeps RunReadWorker looping.
        /// </summary>
        private bool ReadTags(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            // The scan always runs, whatever the flags, so the tag list is filled before any
            // per-tag phase.
            ScanForTags(ReadTime);

            // When the Model flag is set, later phases are filtered by what tagManager reports
            // about known models; when it is clear, each enabled phase runs with no filter because
            // no model information is gathered.
            bool mustRead = (readerDataTypes & TagReaderReadDataType.Model) == TagReaderReadDataType.Model;

            // The model read is skipped once every tag already has its model.
            if (mustRead && !tagManager.AllTagsHaveModel())
            {
                ReadModelNumber(ReadTime);
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            bool readTempCal = (readerDataTypes & TagReaderReadDataType.TempCalibration) == TagReaderReadDataType.TempCalibration;

            if (readTempCal)
            {
                // With models being read, calibration runs only while some tag still lacks it;
                // without models, it runs on every cycle.
                if (!mustRead || !tagManager.AllTagsHaveTempCal())
                {
                    ReadTempCal(ReadTime);
                }
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            bool readRssiS3 = (readerDataTypes & TagReaderReadDataType.RssiCodeS3) == TagReaderReadDataType.RssiCodeS3;
            bool readSensorS3 = (readerDataTypes & TagReaderReadDataType.SensorCodeS3) == TagReaderReadDataType.SensorCodeS3;

            if (readRssiS3 || readSensorS3)
            {
                // Runs the S3 read if either S3 flag is set, and only when S3 tags are known or
                // models are not being read; S2 below follows the same rule.
                if (!mustRead || tagManager.HaveS3Tags())
                {
                    ReadSensorAndRssi(ReadTime, TagModel.MagnusS3);
                }
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            bool readRssiS2 = (readerDataTypes & TagReaderReadDataType.RssiCodeS2) == TagReaderReadDataType.RssiCodeS2;
            bool readSensorS2 = (readerDataTypes & TagReaderReadDataType.SensorCodeS2) == TagReaderReadDataType.SensorCodeS2;

            if (readRssiS2 || readSensorS2)
            {
                if (!mustRead || tagManager.HaveS2Tags())
                {
                    ReadSensorAndRssi(ReadTime, TagModel.MagnusS2);
                }
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            // The temperature read is filtered the same way, using HaveTempTags when models are
            // being read.
            bool readTemp = (readerDataTypes & TagReaderReadDataType.Temperature) == TagReaderReadDataType.Temperature;

            if (readTemp)
            {
                if (!mustRead || tagManager.HaveTempTags())
                {
                    ReadTemp(ReadTime);
                }
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            // Farsens phases have no tag-model filter; each runs whenever its flag is set.
            bool readFarsensData = (readerDataTypes & TagReaderReadDataType.FarsensAndyData) == TagReaderReadDataType.FarsensAndyData;
            if (readFarsensData)
            {
                ReadFarsensAndyData(ReadTime);
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }


            readFarsensData = (readerDataTypes & TagReaderReadDataType.FarsensRockyData) == TagReaderReadDataType.FarsensRockyData;
            if (readFarsensData)
            {
                ReadFarsensRockyData(ReadTime);
            }

            if (worker.CancellationPending)
            {
                e.Cancel = true;
                return false;
            }

            // Reaching here means no cancellation was seen, even if some phases returned false.
            return true;
        }

        /// <summary>
        /// Callback set by StartReading (null is allowed) and called from the worker threads, not
        /// from the caller's thread.
        /// </summary>
        ReadResultsDelegate readResultsDelegate;

        /// <summary>
        /// DoWork handler for Timed mode. It repeats read cycles until ReadTags returns false,
        /// which happens only on cancellation. If no power levels are set, each cycle uses the
        /// per-antenna power, reports the results and then waits ReadDelay. If levels are set, each
        /// pass runs one cycle per set level in High, Med, Low order and reports after each one,
        /// with no delay between them.
        /// </summary>
        public void RunReadWorker(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (true)
            {
                if (!radioReadPowerSettingHigh.HasValue && !radioReadPowerSettingMed.HasValue && !radioReadPowerSettingLow.HasValue)
                {
                    // Power is pushed again before every cycle, so a SetRadioReadPower made
                    // between cycles takes effect on the next cycle.
                    SetReaderPower(radioReadPowerSetting);
                    if (ReadTags(worker, e))
                    {
                        if (readResultsDelegate != null)
                        {
                            readResultsDelegate(this, tagManager.tagList);
                        }

                        // The delay is counted down by the measured length of each 250 ms sleep,
                        // so cancellation is seen within about one step; for example a ReadDelay
                        // of 1000 takes about four sleeps, and 0 skips the loop.
                        long remainingDelay = ReadDelay;
                        while (remainingDelay > 0)
                        {
                            if (worker.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }
                            DateTime dtStart = DateTime.Now;
                            Thread.Sleep(radioReadDelayCountms);
                            DateTime dtFinish = DateTime.Now;
                            TimeSpan diff = dtFinish - dtStart;
                            remainingDelay -= (long)diff.TotalMilliseconds;
                        }
                    }
                    else
                    {
                        // This break and the ones in the level branches leave the outer while
                        // loop, ending DoWork as cancelled.
                        break;
                    }
                }
                else
                {
                    // Each set level gets its own full ReadTags cycle and callback; a level that
                    // is null is skipped and does not end the pass.
                    if (radioReadPowerSettingHigh.HasValue)
                    {
                        SetReaderPower((int)radioReadPowerSettingHigh);
                        if (ReadTags(worker, e))
                        {
                            if (readResultsDelegate != null)
                            {
                                readResultsDelegate(this, tagManager.tagList);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (radioReadPowerSettingMed.HasValue)
                    {
                        SetReaderPower((int)radioReadPowerSettingMed);
                        if (ReadTags(worker, e))
                        {
                            if (readResultsDelegate != null)
                            {
                                readResultsDelegate(this, tagManager.tagList);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (radioReadPowerSettingLow.HasValue)
                    {
                        SetReaderPower((int)radioReadPowerSettingLow);
                        if (ReadTags(worker, e))
                        {
                            if (readResultsDelegate != null)
                            {
                                readResultsDelegate(this, tagManager.tagList);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DoWork handler for Continuous mode: it keeps checking for cancellation and dequeuing,
        /// with no sleep between checks. Each non-null item dequeued triggers one callback with the
        /// whole tagManager.tagList, and the dequeued item itself is not passed to the callback.
        /// </summary>
        public void RunReadWorkerContinuous(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while(true)
            {
                TagData tagData = null;

                // On cancellation the leftover items are dropped before exiting, so a later start
                // does not report stale data.
                if(worker.CancellationPending)
                {
                    e.Cancel = true;
                    while (tagReadDataQueue.TryDequeue(out tagData))
                    {
                        // do nothing, clear queue
                    }
                    break;
                }
                if (tagReadDataQueue.TryDequeue(out tagData))
                {
                    if (tagData != null)
                    {
                        if (readResultsDelegate != null)
                        {
                            readResultsDelegate(this, tagManager.tagList);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Stops and waits for any running read first, then clears the tag list. Every start
        /// therefore begins with no tags. Returns true only if the worker or radio actually
        /// started. Modes other than Timed and Continuous return false even after
        /// Reader_InitReading succeeds.
        /// </summary>
        public bool StartReading(ReadResultsDelegate resultsDelegate = null)
        {
            StopReading(true);  // wait for busy background readers to finish 
            bool ret = false;
            bool started = false;
            // Set before the workers start, so the first callback already uses the new delegate;
            // passing null turns off reporting without stopping reads.
            this.readResultsDelegate = resultsDelegate;

            if(this.tagManager != null)  // initialize tag list  ==  implies it is cleared for each read
            {
                this.tagManager.Reset();
            }

            // Initialization uses the mode in effect now; a mode other than Timed or Continuous
            // may still initialize hardware, but it starts no worker.
            started = Reader_InitReading(readerReadMode);
            if (started)
            {
                if (readerReadMode == TagReaderReadMode.Timed)  // timed reads
                {
                    // For Timed, the result reports whether the worker is busy right after
                    // RunWorkerAsync.
                    readWorker.RunWorkerAsync();

                    ret = readWorker.IsBusy;
                }
                else if (readerReadMode == TagReaderReadMode.Continuous)
                {
                    try
                    {
                        TagData tag = null;

                        // preflush queue of any tag data remaining
                        while (tagReadDataQueue.TryDequeue(out tag))
                        {
                            // buh-bye tag data
                        }

                        // The consumer and the flag are set before the radio starts, so tags
                        // enqueued as soon as reading begins are drained, and a failed start can
                        // still be stopped through StopReading.
                        readWorkerContinuous.RunWorkerAsync();
                        readerContinuousReadStarted = true;

                        // The per-antenna power is used in Continuous mode; the High, Med and Low
                        // levels are used only by the Timed worker.
                        SetReaderPower(this.radioReadPowerSetting);

                        // The method returns the subclass start result; an exception from any of
                        // these steps is swallowed by the catch, so ret stays false.
                        ret = Reader_StartContinuousReading();
                    }
                    catch
                    {

                    }

                    // A failed start stops the consumer again, so it does not spin until the
                    // caller stops reading.
                    if (!ret)
                    {
                        StopReading();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Set by StartReading once the continuous worker is launched and cleared by StopReading,
        /// StopReadingAsync or the failed-start path; StopReading checks it rather than the
        /// worker's IsBusy.
        /// </summary>
        private bool readerContinuousReadStarted;

        /// <summary>
        /// Cancels the Timed worker if it is busy and ends a continuous read if one was started,
        /// then always calls Reader_DeinitReading. It returns false when nothing was running or
        /// when waiting timed out, and true otherwise. With waitForStopped it blocks the calling
        /// thread in 100 ms steps for up to about 5.1 s per worker.
        /// </summary>
        public bool StopReading(bool waitForStopped = false)
        {
            bool ret = false;
            if (readWorker.IsBusy)
            {
                readWorker.CancelAsync();

                // After CancelAsync on a worker that supports cancellation this flag is set, so
                // the Timed branch gives true unless the wait below times out.
                ret = readWorker.CancellationPending;

                if (waitForStopped)
                {
                    // wait a little bit for the read cycles to actually abort
                    bool abort = false;
                    int actualWait = 0;
                    while (readWorker.IsBusy && !abort)
                    {
                        // The counter goes 0, 100, ... 5100 before it exceeds 5000, so the wait
                        // gives up after about 51 sleeps and reports false.
                        if (actualWait > stopWaitTimeout_ms)
                        {
                            abort = true;
                            ret = (abort == false);
                        }
                        else
                        {
                            Thread.Sleep(stopWaitTime_ms);
                            actualWait += stopWaitTime_ms;
                        }
                    }
                }
            }

            if (readerContinuousReadStarted)
            {
                // The radio is stopped before the consumer is cancelled, so no new items are
                // queued while the worker drains and exits.
                Reader_StopContinuousReading();
                readWorkerContinuous.CancelAsync(); 
                readerContinuousReadStarted = false;
                // Returning true here overrides the Timed result; only a timeout in the wait below
                // turns it back to false.
                ret = true;
                if (waitForStopped)
                {
                    bool abort = false;
                    int actualWait = 0;
                    while (readWorkerContinuous.IsBusy && !abort)
                    {
                        if (actualWait > stopWaitTimeout_ms)
                        {
                            abort = true;
                            ret = (abort == false);
                        }
                        else
                        {
                            Thread.Sleep(stopWaitTime_ms);
                            actualWait += stopWaitTime_ms;
                        }
                    }
                }
            }

            Reader_DeinitReading(readerReadMode);

            return ret;
        }

        /// <summary>
        /// Runs the same steps as StopReading on a thread-pool task, so a caller that waits can
        /// await it instead of blocking; it reads and writes the same fields without any lock.
        /// </summary>
        public Task<bool> StopReadingAsync(bool waitForStopped = false)
        {
            return Task.Run(() =>
            {

                bool ret = false;
                if (readWorker.IsBusy)
                {
                    readWorker.CancelAsync();

                    ret = readWorker.CancellationPending;

                    if (waitForStopped)
                    {
                        // wait a little bit for the read cycles to actually abort
                        bool abort = false;
                        int actualWait = 0;
                        while (readWorker.IsBusy && !abort)
                        {
                            if (actualWait > stopWaitTimeout_ms)
                            {
                                abort = true;
                                ret = (abort == false);
                            }
                            else
                            {
                                Thread.Sleep(stopWaitTime_ms);
                                actualWait += stopWaitTime_ms;
                            }
                        }
                    }
                }

                if (readerContinuousReadStarted)
                {
                    Reader_StopContinuousReading();
                    readWorkerContinuous.CancelAsync();
                    readerContinuousReadStarted = false;
                    ret = true;
                    if (waitForStopped)
                    {
                        bool abort = false;
                        int actualWait = 0;
                        while (readWorkerContinuous.IsBusy && !abort)
                        {
                            if (actualWait > stopWaitTimeout_ms)
                            {
                                abort = true;
                                ret = (abort == false);
                            }
                            else
                            {
                                Thread.Sleep(stopWaitTime_ms);
                                actualWait += stopWaitTime_ms;
                            }
                        }
                    }
                }

                Reader_DeinitReading(readerReadMode);

                return ret;
            });
        }

        /// <summary>
        /// Joins manufacturer and model with a space and adds " on &lt;port&gt;" for Serial or " at
        /// &lt;port&gt;" for Ip; with an empty port or another port type only "Mfg Model" is
        /// returned, and empty parts leave extra spaces.
        /// </summary>
        public string GetReaderName()
        {
            string readerName = readerMfg + " " + readerModel;
            if (!String.IsNullOrWhiteSpace(readerPort))
            {
                switch (readerPortType)
                {
                    case TagReaderPortType.Serial:
                        readerName = readerName + " on " + this.ReaderPort;
                        break;
                    case TagReaderPortType.Ip:
                        readerName = readerName + " at " + this.ReaderPort;
                        break;
                    default:
                        break;
                }
            }
            return readerName;
        }

        /// <summary>
        /// The Serial port tries only ThingMagic. The Ip port tries Athena first for Unknown, Any or
        /// BriraVo, then ThingMagic for Unknown, Any or ThingMagic, and the first non-null result wins.
        /// Any other port type returns null.
        /// </summary>
        public static TagReader CreateAndInitialize(TagReaderType type, TagReaderPortType portType, string portName)
        {
            // Stays null when no branch matches, for example a Serial port with a type other than
            // ThingMagic, which makes the method return null.
            TagReader tagReader = null;

            if (portType == TagReaderPortType.Serial)
            {
                if (type == TagReaderType.ThingMagic)  // disallow Athena on comport
                {
                    tagReader = ThingMagicReader.Reader_CreateAndInitialize(portType, portName);
                }
            }
            else if(portType == TagReaderPortType.Ip)
            {
                // Each later attempt runs only if the earlier ones produced nothing, so with
                // Unknown or Any an Athena reader found on the address stops the search.
                if(tagReader == null)
                {
                    if (type == TagReaderType.Unknown || type == TagReaderType.Any || type == TagReaderType.BriraVo)  // look for Athena
                    {
                        tagReader = AthenaReader.Reader_CreateAndInitialize(portType, portName);
                    }
                }
                if(tagReader == null)
                {
                    if (type == TagReaderType.Unknown || type == TagReaderType.Any || type == TagReaderType.ThingMagic)  // look for ThingMagic
                    {
                        tagReader = ThingMagicReader.Reader_CreateAndInitialize(portType, portName);
                    }
                }
            }

            if (tagReader != null)
            {
                // Limits are refreshed before clamping so that the next call clamps against values
                // reported by the device.
                tagReader.UpdateRadioPowerMinMax(); // instead of assuming, ASK!
                // Every new reader starts at its reported maximum read power through the default
                // antenna argument; callers lower it afterwards with SetRadioReadPower.
                tagReader.SetRadioReadPower(tagReader.RadioPowerMax()); // start at highest power, can be overridden
            }
            return tagReader;
        }
    }
}
