/*
 * A byte-level message format in which every field is one Serialize call that either writes or
 * reads, so a message's single parse method describes both directions. MessageStream implements
 * this over a memory stream, storing integers little-endian in a given number of bytes. The
 * compressed structs narrow floats to fewer bytes through the same interface, and QuickSort orders
 * a list by a float taken from each element.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zero_SharedCSharpCode
{
    public interface IMessageInterface
    {
        bool IsWriting { get; }
        bool IsReading { get; }

        void Serialize(ref int value, string name);
        void Serialize(ref float value, string name);
        void Serialize(ref uint value, int bytes, string name);
    }

    // Writes values to bytes, or reads them back in the same order.
    public class MessageStream : IMessageInterface
    {
        private readonly MemoryStream stream;

        public MessageStream()
        {
            stream = new MemoryStream();
        }

        public MessageStream(byte[] data)
        {
            stream = new MemoryStream(data);
            IsReading = true;
        }

        public bool IsReading { get; }
        public bool IsWriting => !IsReading;

        public byte[] ToArray() => stream.ToArray();

        public void Serialize(ref int value, string name)
        {
            // Ints travel as their two's-complement bits, so -1 goes out as four 0xFF bytes.
            uint bits = (uint)value;
            Serialize(ref bits, 4, name);
            value = (int)bits;
        }

        public void Serialize(ref float value, string name)
        {
            uint bits = BitConverter.SingleToUInt32Bits(value);
            Serialize(ref bits, 4, name);
            value = BitConverter.UInt32BitsToSingle(bits);
        }

        public void Serialize(ref uint value, int bytes, string name)
        {
            if (IsReading)
            {
                value = 0;
            }
            for (int i = 0; i < bytes; i++)
            {
                if (IsReading)
                {
                    // Byte i fills bits 8i and up, so bytes 0x34 then 0x12 with bytes = 2 read as
                    // 0x1234. Past the end of the stream ReadByte gives -1, which sets every bit
                    // from byte i upward.
                    value |= (uint)stream.ReadByte() << (8 * i);
                }
                else
                {
                    // Only the low bytes are written: with bytes = 2, any bits above 16 are
                    // dropped.
                    stream.WriteByte((byte)(value >> (8 * i)));
                }
            }
        }
    }

    // Two bytes a component travel as half floats, four as floats.
    public struct CompressedVector2
    {
        private readonly int bytes;
        public ZS_Vector2 v;

        public CompressedVector2(int bytes)
        {
            this.bytes = bytes;
            v = default;
        }

        public void Parse(IMessageInterface parser)
        {
            Parse(parser, ref v.x, "x");
            Parse(parser, ref v.y, "y");
        }

        private void Parse(IMessageInterface parser, ref float value, string name)
        {
            // With 2 bytes the value is narrowed to a Half, losing precision and becoming infinity
            // above about 65504. The value is reassigned after the call, so the writing side's
            // float is rounded too.
            uint bits = bytes == 2 ? BitConverter.HalfToUInt16Bits((Half)value) : BitConverter.SingleToUInt32Bits(value);
            parser.Serialize(ref bits, bytes, name);
            value = bytes == 2 ? (float)BitConverter.UInt16BitsToHalf((ushort)bits) : BitConverter.UInt32BitsToSingle(bits);
        }
    }

    // A value in [min, max], kept quantised to the steps that the given bytes hold.
    public struct CompressedFloatRanged
    {
        private readonly int bytes;
        private readonly float min, max;
        private uint quantised;

        public CompressedFloatRanged(int bytes, float min, float max)
        {
            this.bytes = bytes;
            this.min = min;
            this.max = max;
            quantised = 0;
        }

        /// <summary>
        /// One byte gives 255 steps and two bytes give 65535.
        /// </summary>
        private float Steps => (float)((1UL << (8 * bytes)) - 1);

        public float Value
        {
            // For example, a range of 0 to 10 in one byte stores 5 as round(127.5) = 128, which
            // reads back as 128/255 × 10 ≈ 5.02. Values outside [min, max] are not clamped.
            get => min + quantised / Steps * (max - min);
            set => quantised = (uint)MathF.Round((value - min) / (max - min) * Steps);
        }

        /// <summary>
        /// Only the quantised steps travel, so both ends must build the struct with the same bytes,
        /// min and max.
        /// </summary>
        public void Parse(IMessageInterface parser, string name) => parser.Serialize(ref quantised, bytes, name);
    }

    public static class QuickSort
    {
        /// <summary>
        /// GetValue is called again for an element in each partition it takes part in, so keys are
        /// recomputed rather than cached.
        /// </summary>
        public abstract class ValueGetter<T>
        {
            public abstract float GetValue(T obj);
        }

        // Sorts list[left..right] by the getter's value, ascending.
        public static void Sort<T>(List<T> list, int left, int right, ValueGetter<T> getter)
        {
            // Lomuto partition with the last element as pivot. For [3, 1, 2], the pivot is 2, 1
            // swaps to the front with store at 1, and the pivot then swaps into place, giving [1,
            // 2, 3].
            if (left >= right)
            {
                return;
            }
            float pivot = getter.GetValue(list[right]);
            int store = left;
            for (int i = left; i < right; i++)
            {
                if (getter.GetValue(list[i]) < pivot)
                {
                    (list[i], list[store]) = (list[store], list[i]);
                    store++;
                }
            }
            (list[right], list[store]) = (list[store], list[right]);
            // The pivot at store is left out of both halves, so each call shrinks the range.
            Sort(list, left, store - 1, getter);
            Sort(list, store + 1, right, getter);
        }
    }
}
