/*
 * Checks and decodes 8-byte resistance readings for two sensor model types, returning -1 (or
 * false) for short frames, bad markers or any other model, with each method checking the frame
 * layout on its own. For Andy_RMeter, bytes 0, 2, 4 and 6 must be zero, byte 3 picks a scale
 * factor and bytes 5 and 7 form a 16-bit count. For Rocky_RMeter_RM, byte 0 must be 0xAA, byte 7
 * 0xFF or 0xEE, and bytes 2 to 5 hold a float. SoilMoistureLevel maps the same resistance onto a 0
 * to 100 scale.
 */
using System;

namespace BriraVo
{
    public class SoilMoistureCalculation
    {
        public static bool IsValidData(byte[] moistureData, BraviRenTag.FarsensModelType modelType)
        {
            // Fewer than 8 bytes is rejected before any index is read; longer arrays are accepted
            // and the extra bytes ignored.
            if (moistureData.Length < 8)
            {
                return false;
            }

            if (modelType == BraviRenTag.FarsensModelType.Andy_RMeter)
            {
                 if ((moistureData[0] != 0) || (moistureData[2] != 0) || (moistureData[4] != 0) || (moistureData[6] != 0))
                 {
                     return false;
                 }

           }
            else if(modelType == BraviRenTag.FarsensModelType.Rocky_RMeter_RM)
            {
                if(moistureData[0] != 0xAA)
                {
                    return false;
                }

                if( (moistureData[7] != 0xFF) && (moistureData[7] != 0xEE))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            

            return true;
        }
        
        public static double Resistance(byte[] moistureData, BraviRenTag.FarsensModelType modelType)
        {
            if (moistureData.Length < 8)
            {
                return -1;
            }

            if(modelType == BraviRenTag.FarsensModelType.Andy_RMeter)
            {
                if ((moistureData[0] != 0) || (moistureData[2] != 0) || (moistureData[4] != 0) || (moistureData[6] != 0))
                {
                    return -1;
                }

                long B;
                long A = -1;


                // Byte 3 chooses the multiplier; any code outside 0x01 to 0x05 makes the reading
                // invalid.
                switch (moistureData[3])
                {
                    case 0x01:
                        A = 1000000;
                        break;
                    case 0x02:
                        A = 100000;
                        break;
                    case 0x03:
                        A = 10000;
                        break;
                    case 0x04:
                        A = 1000;
                        break;
                    case 0x05:
                        A = 250;
                        break;
                    default:
                        return -1;

                }

                // Byte 5 is the high byte and byte 7 the low byte of the count, so 0x01 and 0xFF
                // give 511.
                B = ((((long)moistureData[5])<<8)  + moistureData[7]);
                // A zero count would divide by zero in the formula below.
                if(B == 0)
                {
                    return -1;
                }

                // Example: scale code 0x04 (A = 1000) and B = 511 give (1023 / 511 - 1) * 1000,
                // about 1002. B = 1023 gives 0, and larger counts give negative values.
                double d = ((1023.0 / B) - 1) * A;
                return d;
            }
            else if(modelType == BraviRenTag.FarsensModelType.Rocky_RMeter_RM)
            {
                if(moistureData[0] != 0xAA)
                {
                    return -1;
                }

                if ((moistureData[7] != 0xFF) && (moistureData[7] != 0xEE))
                {
                    return -1;
                }

                byte[] bytes = new byte[4] { moistureData[2], moistureData[3], moistureData[4], moistureData[5] };
              
                // BitConverter reads the four bytes in the machine's byte order, so on
                // little-endian hardware byte 2 is the least significant.
                float ff = BitConverter.ToSingle(bytes, 0);
                return ff;
            }
            return -1;
        }

        public static double SoilMoistureLevel(byte[] moistureData, BraviRenTag.FarsensModelType modelType)
        {
            if(moistureData.Length < 8)
            {
                return -1;
            }

            double PF = -1;
            if (modelType == BraviRenTag.FarsensModelType.Andy_RMeter)
            {
                if ((moistureData[0] != 0) || (moistureData[2] != 0) || (moistureData[4] != 0) || (moistureData[6] != 0))
                {
                    return -1;
                }

                long B;
                long A;
                switch (moistureData[3])
                {
                    case 0x01:
                        A = 1000000;
                        break;
                    case 0x02:
                        A = 100000;
                        break;
                    case 0x03:
                        A = 10000;
                        break;
                    case 0x04:
                        A = 1000;
                        break;
                    case 0x05:
                        A = 250;
                        break;
                    default:
                        return -1;

                }

                B = ((((long)moistureData[5]) << 8) + moistureData[7]);

                if(B == 0)
                {
                    return -1;
                }

                double Resist = ((1023.0 / B) - 1) * A;
                // Maps log10 of the resistance linearly: 100 ohms gives 100, 100000000 ohms gives
                // 0, and about 1002 ohms gives (8 - 3.0009) * 100 / 6, about 83.3. Results outside
                // 0 to 100 are clamped, so a zero resistance, whose log is negative infinity, ends
                // at 100.
                PF = (8.0 - Math.Log10(Resist)) * 100 / 6;
                if (PF < 0) { PF = 0; }
                else if (PF > 100) { PF = 100; }
            }
            else if(modelType == BraviRenTag.FarsensModelType.Rocky_RMeter_RM)
            {
                if (moistureData[0] != 0xAA)
                {
                    return -1;
                }

                if ((moistureData[7] != 0xFF) && (moistureData[7] != 0xEE))
                {
                    return -1;
                }

                byte[] bytes = new byte[4] { moistureData[2], moistureData[3], moistureData[4], moistureData[5] };

                float ff = BitConverter.ToSingle(bytes, 0);


                // The float is used directly as the resistance, with the same scale and clamping
                // as the other model.
                PF = (8.0 - Math.Log10(ff)) * 100 / 6;
                if (PF < 0) { PF = 0; }
                else if (PF > 100) { PF = 100; }
            }
            return PF;
        }
     }
}
