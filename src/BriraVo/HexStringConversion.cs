/*
 * Converts a string of hex digit pairs into bytes, first pair first, so "1A2B" gives 0x1A then
 * 0x2B.
 */
using System;
using System.Linq;

namespace BriraVo
{
    public class HexStringConversion
    {

        public static byte[] ToByteArray(String hexString)
        {
            byte[] theBytes = new byte[hexString.Length / 2 + hexString.Length % 2];
              
            for (int index = 0; index < theBytes.Length; index++)
            {
                // An odd trailing digit becomes a byte of its own: "ABC" gives 0xAB, 0x0C.
                string pieceCharString = hexString.Substring(index*2, Math.Min(2, hexString.Length - index*2));
                theBytes[index] = Convert.ToByte(pieceCharString, 16);
            }
            return theBytes;
        }


    }
}
