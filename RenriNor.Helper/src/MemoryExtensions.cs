/*
 * Fills byte arrays with a repeated value. The Memset overloads turn a ulong or a struct into its
 * byte pattern and pass it to MemsetPrivate. MemsetPrivate writes the pattern once, then copies
 * the already filled region onto the space after it, so a fill takes a few large block copies.
 * MemsetIntitBlk pins the array and calls a delegate, built once from emitted IL, that runs
 * initblk.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Reflection.Emit;

namespace RenriNor.Helper
{
    public static class MemoryExtensions
    {
        /// <summary>
        /// Built once on first use of the class and shared by every MemsetIntitBlk call.
        /// </summary>
        private static readonly Action<IntPtr, byte, int> MemsetDelegate = RuntimeMemset();
        private static Action<IntPtr, byte, int> RuntimeMemset()
        {
            var methodSignature = new[] { typeof(IntPtr), typeof(Byte), typeof(int) };
            var method = new DynamicMethod("MemsetIntitBlk", MethodAttributes.Static | MethodAttributes.Public, CallingConventions.Standard, null, methodSignature, typeof(MemoryExtensions), true);
            var generator = method.GetILGenerator();
            generator.Emit(OpCodes.Ldarg_0); //ptr
            generator.Emit(OpCodes.Ldarg_1); // value
            generator.Emit(OpCodes.Ldarg_2); //count
            // initblk pops address, value and byte count in that order, so the three loads above
            // must stay in this sequence.
            generator.Emit(OpCodes.Initblk);
            generator.Emit(OpCodes.Ret);
            return (Action<IntPtr, byte, int>)method.CreateDelegate(typeof(Action<IntPtr, byte, int>));
        }
        public static void Memset(this byte[] buffer, ulong value, int offset, int count)
        {
            // Eight bytes in machine byte order; count is in ulongs, so 8 * count bytes are
            // filled.
            var valueBytes = BitConverter.GetBytes(value);
            MemsetPrivate(buffer, valueBytes, offset, sizeof(ulong)*count);
        }
        public static void Memset<T>(this byte[] buffer, T value, int offset, int count) where T : struct
        {
            // The marshaled size must be a power of two, or MemsetPrivate throws
            // ArgumentException.
            var size = Marshal.SizeOf<T>();
            var valueBuffer = Marshal.AllocHGlobal(size);
            var array = new byte[size];
            try
            {
                Marshal.StructureToPtr(value, valueBuffer, false);
                Marshal.Copy(valueBuffer, array, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(valueBuffer);
            }
            MemsetPrivate(buffer, array, offset, count * size);
        }
        private static void MemsetPrivate(this byte[] buffer, byte[] value, int offset, int length)
        {
            int force;
            // Finds force with 1 << force equal to value.Length, e.g. 3 for 8 bytes; with no match
            // the loop ends at 31 and the check below throws.
            for (force = 0; force <= 30; force += 1)
            {
                if (value.Length == (1 << force))
                    break;
            }
            // check if we found a valid length of value.
            if ((force == 31) || (value.Length != (1 << force)))
                throw new ArgumentException("The source array must have a length that is a power of two and be shorter than 4GB.", "value");
            int backLength;
            // Whole patterns and leftover bytes: length 40 with an 8-byte pattern gives 5 and 0,
            // and length 3 gives 0 and 3.
            int forward = Math.DivRem(length, value.Length, out backLength);
            int sourceOffset = 0;
            // block copy the whole source once, or only the remainder
            // when the length is shorter than the source.
            int forwardLength = (forward < 1) ? backLength : value.Length;
            // A range shorter than one pattern gets only its leftover bytes and returns below; a
            // zero length copies nothing and returns there too, since both values are 0.
            Buffer.BlockCopy(value, sourceOffset, buffer, offset, forwardLength);
            // check trivial case where the whole length of dest has been copied            
            if (forwardLength == backLength)
                return;
            // internal useful constant and derived value for loop            
            const int block = 2;
            // The doubling loop runs once, or twice (f = 0, then 2) for a one-byte pattern.
            int forceWithBlock = Math.Max(block, force);
            // block copy the source to optimize speed.
            sourceOffset = offset;
            offset += forwardLength;
            int backOffset = sourceOffset + length;
            for (int f = force; f <= forceWithBlock; f += block)
            {
                forwardLength = offset - sourceOffset;
                //Check if we can do more exponential copy             
                if (offset + forwardLength >= backOffset)
                {
                    break;
                }
                Buffer.BlockCopy(buffer, sourceOffset, buffer, offset, forwardLength);
                offset += forwardLength;
            }
            // Trace for 8 bytes, length 40: the first copy fills 0-8, the doubling pass reaches
            // 16, and this loop adds 8-byte chunks at 24, 32 and 40. Chunks are multiples of the
            // pattern length, so each starts on a pattern boundary.
            while (offset + forwardLength <= backOffset)
            {
                Buffer.BlockCopy(buffer, sourceOffset, buffer, offset, forwardLength);
                offset += forwardLength;
            }
            // block copy the remainder.
            if (offset < backOffset)
            {
                Buffer.BlockCopy(buffer, sourceOffset, buffer, offset, backOffset - offset);
            }
        }

        public static void MemsetIntitBlk(this byte[] array, byte what, int length)
        {
            var gch = GCHandle.Alloc(array, GCHandleType.Pinned);
            // Memset
            MemsetDelegate(gch.AddrOfPinnedObject(), what, length);
            gch.Free();
        }
    }
}
