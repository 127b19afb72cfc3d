/*
 * Decodes four 16-bit calibration words into two code-temperature points and converts sensor codes
 * to degrees Celsius by straight-line interpolation between them. The first word is a CRC-16 of
 * the other three. The 64 bits are read, from the first word's most significant bit, as code 1
 * (bits 16 to 27), temperature 1 (28 to 38), code 2 (39 to 50), temperature 2 (51 to 61) and a
 * 2-bit version (62 to 63). Temperatures are stored in tenths of a degree offset by 80, so a raw
 * 1000 means 20.0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BriraVo
{
    public class TemperatureCalibration
    {
        public int Code1 = -1;
        public double Temp1 = -1;
        public int Code2 = -1;
        public double Temp2 = -1;
        public int Version = -1;
        public bool CRCValid = false;


        public static string HexWordToBinaryString(string hexString)
        {
            int val = Convert.ToInt32(hexString, 16);
            string binaryStr = Convert.ToString(val, 2);
            // Padding to 16 digits gives each word fixed positions in the merged string; a word
            // longer than four hex digits would give more than 16 and shift every later field.
            string paddedBinaryStr = binaryStr.PadLeft(16, '0');
            return paddedBinaryStr;
        }

        /// <summary>
        /// Calculates the CRC16 of a string of bytes. Example: string is "00" "01" "ff".
        /// "00" is sent first, "ff" last. dataHexString would equal "0001FF".
        /// </summary>
        /// <param name="dataHexString">hex digits representing the bytes of data in
        /// the order received</param>
        /// <returns>check value</returns>
        public static string CRC16(string dataHexString)
        {
            // First byte to be transmitted is the MSB of the word.
            int numPairs = dataHexString.Length / 2;
            byte[] theBytes = new byte[numPairs];
            for (int i = 0; i < numPairs; i++)
            {
                // Bytes are stored in reverse so that BitArray's highest index is the most
                // significant bit of the first transmitted byte, letting the loop below feed bits
                // in transmission order.
                theBytes[numPairs - 1 - i] = Convert.ToByte(dataHexString.Substring((2 * i), 2), 16);
            }
            BitArray data = new System.Collections.BitArray(theBytes);
            BitArray crc = new System.Collections.BitArray(16);
            crc.SetAll(true);
            // These are not CRC code documentation bit numbers. These are the
            // bit numbers in the array.
            for (int dataBit = data.Length - 1; dataBit >= 0; dataBit--)
            {
                // Shift register with feedback into bits 12, 5 and 0, i.e. polynomial 0x1021,
                // preset to all ones and complemented at the end.
                bool inputXORMSB = (crc[15] ^ data[dataBit]);
                for (int bit = 15; bit >= 1; bit--)
                {
                    if (bit == 12 || bit == 5)
                    {
                        crc[bit] = (crc[bit - 1] ^ inputXORMSB);
                    }
                    else
                    {
                        crc[bit] = crc[bit - 1];
                    }
                }
                crc[0] = inputXORMSB;
            }
            crc.Not();
            byte[] crcBytes = new byte[2];
            crc.CopyTo(crcBytes, 0);
            // crcBytes[1] holds the high byte, so the result is four uppercase hex digits, high
            // byte first.
            string retStr = Convert.ToString(crcBytes[1], 16).PadLeft(2, '0') + Convert.ToString(crcBytes[0], 16).PadLeft(2, '0');
            return retStr.ToUpper();
        }



        public void SetTempCal(int code1, int temp1, int code2, int temp2)
        {
            Code1 = code1;
            Temp1 = (0.1 * temp1) - 80.0;
            Code2 = code2;
            Temp2 = 0.1 * temp2 - 80.0;
            CRCValid = true;
            Version = 0; 
        }



        public void DecodeTempCalHexWords(string HexWords)
        {
            string[] words = HexWords.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if(words.Length != 4)
            {
                Version = -1;
                Code1 = -1;
                Temp1 = -1;
                Code2 = -1;
                Temp2 = -1;
                CRCValid = false;
                return; 
            }

            CRCValid = false;
            string calcCRC = CRC16(words[1] + words[2] + words[3]);
            // The comparison is an exact string match, so the stored CRC word must be four
            // uppercase hex digits to be accepted.
            if (calcCRC == words[0])
            {
                CRCValid = true;
            }


            string block0 = HexWordToBinaryString(words[0]);
            string block1 = HexWordToBinaryString(words[1]);
            string block2 = HexWordToBinaryString(words[2]);
            string block3 = HexWordToBinaryString(words[3]);

            string merged = block0 + block1 + block2 + block3;
            // Fields are decoded even when the CRC fails; only CRCValid records the mismatch.
            string versionStr = merged.Substring(62, 2);
            Version = Convert.ToInt32(versionStr, 2);
            // Any version other than 0 clears the fields but leaves CRCValid as computed.
            if (Version != 0)
            {
                Code1 = -1;
                Temp1 = -1;
                Code2 = -1;
                Temp2 = -1;
                return;
            }

            string code1Str = merged.Substring(16, 12);
            string code2Str = merged.Substring(39, 12);
            string temp1Str = merged.Substring(28, 11);
            string temp2Str = merged.Substring(51, 11);

            Code1 = Convert.ToInt32(code1Str, 2);
            Code2 = Convert.ToInt32(code2Str, 2);
            int temp1int = Convert.ToInt32(temp1Str, 2);
            int temp2int = Convert.ToInt32(temp2Str, 2);
            Temp1 = (0.1 * temp1int) - 80.0;
            Temp2 = 0.1 * temp2int - 80.0;
        }

        /// <summary>
        /// Converts from t sensor code to degrees C.
        /// </summary>
        /// <param name="code">Sensor code from ID data.</param>
        /// <returns>degrees C</returns>
        public double TempCode2TempDegreesC(double code)
        {
            // Returns -1000 when the CRC did not match, for a negative code, or when both codes
            // are equal, which would divide by zero below.
            if(Code1 == Code2 || !CRCValid || code < 0)
            {
                return -1000.0;
            }

            // Example: points (1000, 20.0) and (2000, 60.0) give a slope of 0.04 degrees per code,
            // so code 1500 gives 40.0.
            double temperatureCodeSlope = (Temp2 - Temp1) / (Code2 - Code1);

            double retTemp = (temperatureCodeSlope * (code - Code1)) + Temp1;
            return retTemp;
        }

    }
}
