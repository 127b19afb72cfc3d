/*
 * Declares the shared callback signatures and enums for tag reading: delegates that receive a
 * reader with its tag list or a list of discovery entries, and enums naming data kinds, models,
 * reader types, ports, modes, memory banks, power levels and read data bits.
 */
namespace BriraVo
{
    public delegate void ReadResultsDelegate(TagReader reader, System.Collections.Generic.List<BraviRenTag> tagsList);
    public delegate void DiscoveryResultsDelegate(System.Collections.Generic.List<DiscoveryData> discoveryList);

    public enum TagDataType
    {
        Epc, ModelNumber, TempCalibration, SensorAndRssiS2,
        SensorOnlyS2, RssiOnlyS2, SensorAndRssiS3, SensorOnlyS3, RssiOnlyS3, Temperature,
        FarsensAndyData, FarsensRockyData
    }
    public enum TagModel { MagnusS2, MagnusS3 }

    public enum TagReaderType { Any, ThingMagic, BriraVo, Nordic, Unknown };
    public enum TagReaderPortType { Serial, Ip, Unknown }
    public enum TagReaderReadMode { Timed, Continuous }
    public enum TagReaderMemoryBank { Reserved, EPC, TID, User }
    public enum TagReaderAntennaPower { Low, Medium, High }

/// <summary>
/// Each value is a distinct bit, so several can be OR-ed into one value, e.g. Model | Temperature
/// gives 0x5.
/// </summary>
public enum TagReaderReadDataType {
        Model = 0x1,
        TempCalibration = 0x2,
        Temperature = 0x4,

        RssiCodeS2 = 0x8,
        SensorCodeS2 = 0x10,

        RssiCodeS3 = 0x20,
        SensorCodeS3 = 0x40,

        FarsensAndyData = 0x80, //Farsens only 
        FarsensRockyData = 0x100, // Farsens only
    }
}
