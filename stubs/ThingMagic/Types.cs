// Stand-in for the ThingMagic reader SDK: the value types, plans, filters and tag operations
// that ThingMagicReader.cs uses, written from its calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ThingMagic
{
    public interface Disposable : IDisposable
    {
    }

    public class ReaderException : Exception
    {
        public ReaderException(string message) : base(message)
        {
        }
    }

    public class ReaderCodeException : ReaderException
    {
        public ReaderCodeException(string message) : base(message)
        {
        }
    }

    public static class ByteFormat
    {
        /// <summary>Upper-case hex of the bytes, with the prefix first and the separator between bytes.</summary>
        public static string ToHex(byte[] bytes, string prefix, string separator)
        {
            if (bytes == null)
            {
                return prefix;
            }
            return prefix + String.Join(separator, bytes.Select(b => b.ToString("X2")));
        }

        internal static byte[] FromHex(string hex)
        {
            string digits = new string((hex ?? "").Where(Uri.IsHexDigit).ToArray());
            if (digits.Length % 2 != 0)
            {
                throw new FormatException("odd number of hex digits: " + hex);
            }
            byte[] bytes = new byte[digits.Length / 2];
            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = Convert.ToByte(digits.Substring(index * 2, 2), 16);
            }
            return bytes;
        }
    }

    public enum TagProtocol
    {
        NONE,
        GEN2
    }

    public class GpioPin
    {
        public GpioPin(int id, bool high)
        {
            Id = id;
            High = high;
        }

        public int Id { get; private set; }
        public bool High { get; private set; }
    }

    /// <summary>Selects tags; TagData and Gen2.Select are the two kinds.</summary>
    public abstract class TagFilter
    {
        internal abstract bool Matches(TagState tag);
    }

    /// <summary>An EPC, given in hex. As a filter it matches the tag with that EPC.</summary>
    public class TagData : TagFilter
    {
        public TagData(string epcHex)
        {
            EpcBytes = ByteFormat.FromHex(epcHex);
        }

        public byte[] EpcBytes { get; private set; }

        internal override bool Matches(TagState tag)
        {
            return tag.Epc.SequenceEqual(EpcBytes);
        }
    }

    public abstract class TagOp
    {
    }

    public abstract class ReadPlan
    {
        internal abstract IEnumerable<TagReadData> Run(IList<TagState> tags);
    }

    public class SimpleReadPlan : ReadPlan
    {
        private readonly int[] antennas;
        private readonly TagFilter filter;
        private readonly TagOp op;

        /// <summary>Every tag speaks GEN2 here, and the weight only shares read time, so neither is kept.</summary>
        public SimpleReadPlan(ICollection<int> antennaList, TagProtocol protocol, TagFilter filter, TagOp op, int weight)
        {
            // A null or empty list reads no tag, because Run keeps only tags on listed antennas,
            // while the SDK takes it to mean the antennas it detects.
            antennas = antennaList == null ? new int[0] : antennaList.ToArray();
            this.filter = filter;
            this.op = op;
        }

        internal override IEnumerable<TagReadData> Run(IList<TagState> tags)
        {
            List<TagReadData> reads = new List<TagReadData>();
            foreach (TagState tag in tags)
            {
                if (!antennas.Contains(tag.Antenna) || (filter != null && !filter.Matches(tag)))
                {
                    continue;
                }

                byte[] data = new byte[0];
                Gen2.ReadData readOp = op as Gen2.ReadData;
                if (readOp != null)
                {
                    ushort[] words = tag.ReadWords(readOp.Bank, readOp.WordAddress, readOp.Len);
                    if (words == null)
                    {
                        continue; // the tag's memory is too short for the op
                    }
                    data = TagState.WordsToBytes(words);
                }

                reads.Add(new TagReadData((byte[])tag.Epc.Clone(), data, tag.Antenna, tag.Frequency, DateTime.Now));
            }
            return reads;
        }
    }

    public class MultiReadPlan : ReadPlan
    {
        private readonly ReadPlan[] plans;

        public MultiReadPlan(ICollection<ReadPlan> plans)
        {
            this.plans = plans.ToArray();
        }

        internal override IEnumerable<TagReadData> Run(IList<TagState> tags)
        {
            // Every sub-plan runs in full on each read, one after another, so a tag that two plans
            // match is reported twice, while the SDK shares read time among sub-plans by weight.
            return plans.SelectMany(plan => plan.Run(tags)).ToList();
        }
    }

    /// <summary>
    /// Only the EPC, data, antenna, frequency and time are carried, while the SDK's TagReadData
    /// also gives RSSI, phase, protocol and read count.
    /// </summary>
    public class TagReadData
    {
        internal TagReadData(byte[] epc, byte[] data, int antenna, int frequency, DateTime time)
        {
            Epc = epc;
            Data = data;
            Antenna = antenna;
            Frequency = frequency;
            Time = time;
        }

        public byte[] Epc { get; private set; }
        public byte[] Data { get; private set; }
        public string EpcString { get { return ByteFormat.ToHex(Epc, "", ""); } }
        public int Antenna { get; private set; }
        public int Frequency { get; private set; }
        public DateTime Time { get; private set; }
    }

    public class TagReadDataEventArgs : EventArgs
    {
        public TagReadDataEventArgs(TagReadData tagReadData)
        {
            TagReadData = tagReadData;
        }

        public TagReadData TagReadData { get; private set; }
    }

    public class ReaderExceptionEventArgs : EventArgs
    {
        public ReaderExceptionEventArgs(ReaderException readerException)
        {
            ReaderException = readerException;
        }

        public ReaderException ReaderException { get; private set; }
    }

    public static class Gen2
    {
        public enum Bank { RESERVED = 0, EPC = 1, TID = 2, USER = 3 }
        public enum TagEncoding { FM0 = 0, M2 = 1, M4 = 2, M8 = 3 }
        public enum LinkFrequency { LINK250KHZ = 250, LINK640KHZ = 640 }
        public enum Tari { TARI_25US = 0, TARI_12_5US = 1, TARI_6_25US = 2 }
        public enum Session { S0 = 0, S1 = 1, S2 = 2, S3 = 3 }
        public enum Target { AB, BA, A, B }

        public class DynamicQ
        {
        }

        public class ReadData : TagOp
        {
            public ReadData(Bank bank, uint wordAddress, byte length)
            {
                Bank = bank;
                WordAddress = wordAddress;
                Len = length;
            }

            public Bank Bank { get; private set; }
            public uint WordAddress { get; private set; }
            public byte Len { get; private set; }
        }

        public class WriteData : TagOp
        {
            public WriteData(Bank bank, uint wordAddress, ushort[] data)
            {
                Bank = bank;
                WordAddress = wordAddress;
                Data = data;
            }

            public Bank Bank { get; private set; }
            public uint WordAddress { get; private set; }
            public ushort[] Data { get; private set; }
        }

        /// <summary>
        /// Matches when the bank's bits from BitPointer, for BitLength bits, equal the mask's first
        /// bits; a zero length matches every tag, and Invert flips the result.
        /// </summary>
        public class Select : TagFilter
        {
            public Select(bool invert, Bank bank, uint bitPointer, ushort bitLength, byte[] mask)
            {
                Invert = invert;
                Bank = bank;
                BitPointer = bitPointer;
                BitLength = bitLength;
                Mask = mask;
            }

            public bool Invert { get; private set; }
            public Bank Bank { get; private set; }
            public uint BitPointer { get; private set; }
            public ushort BitLength { get; private set; }
            public byte[] Mask { get; private set; }

            internal override bool Matches(TagState tag)
            {
                bool match = true;
                byte[] memory = TagState.WordsToBytes(tag.Bank(Bank));
                for (int bit = 0; bit < BitLength && match; bit++)
                {
                    long memoryBit = BitPointer + bit;
                    if (memoryBit >= memory.Length * 8L || bit >= Mask.Length * 8)
                    {
                        match = false;
                    }
                    else
                    {
                        match = GetBit(memory, memoryBit) == GetBit(Mask, bit);
                    }
                }
                return match != Invert;
            }

            private static bool GetBit(byte[] bytes, long bit)
            {
                return (bytes[bit / 8] & (0x80 >> (int)(bit % 8))) != 0;
            }
        }
    }
}
