/*
 * Reads and writes bit fields packed inside 64-bit and 32-bit integers. Every operation first gets
 * a mask of fieldLen one bits moved up by fieldShift from BuildFieldMask, then combines it with
 * the value. Set replaces the field, Get extracts it and right-aligns it, Or sets the field bits
 * that are 1 in fieldVal, and AndNot clears them. The Res methods return the new value, the ref
 * methods store it back into the caller's variable, and the UInt32 overloads use the low 32 bits
 * of the same mask.
 */
using System;

namespace BelriTia
{
    public class FieldOp
    {
        /// <summary>
        /// Example: shift 4, length 3 gives (1 &lt;&lt; 3) - 1 = 7, then 7 &lt;&lt; 4 = 0x70.
        /// </summary>
        public static long BuildFieldMask(int fieldShift, int fieldLen)
        {
            long mask;
            // A length above 64 or below 0 yields an empty mask, so Set leaves the value unchanged
            // and Get returns 0.
            if (fieldLen > 64 || fieldLen < 0)
            {
                mask = 0;
            }
            else if (fieldLen == 64)
            {
                // A full-width field needs its own case because C# takes long shift counts modulo
                // 64, so 1L << 64 would be 1 and the mask would become 0.
                mask = unchecked((long)0xffffffffffffffff);
            }
            else
            {
                mask = (1L << fieldLen) - 1;
            }
            mask <<= fieldShift;
            return mask;
        }

        public static long SetBitFieldRes(long val, long fieldVal, int fieldShift, int fieldLen)
        {
            long mask = BuildFieldMask(fieldShift, fieldLen);
            // Clears the field in val and ORs in fieldVal moved into place; the mask drops
            // fieldVal bits wider than the field. Example: val 0xFF, fieldVal 2, shift 4, length 3
            // gives 0x8F | 0x20 = 0xAF.
            return (val & ~mask) | ((fieldVal << fieldShift) & mask);
        }

        public static UInt32 SetBitFieldRes(UInt32 val, UInt32 fieldVal, int fieldShift, int fieldLen)
        {
            // The cast keeps only the low 32 bits of the mask, so field bits above bit 31 are
            // dropped.
            UInt32 mask = (UInt32)BuildFieldMask(fieldShift, fieldLen);
            return (val & ~mask) | ((fieldVal << fieldShift) & mask);
        }

        public static void SetBitField(ref UInt32 val, UInt32 fieldVal, int fieldShift, int fieldLen)
        {
            val = SetBitFieldRes(val, fieldVal, fieldShift, fieldLen);
        }

        public static long GetBitFieldRes(long val, int fieldShift, int fieldLen)
        {
            long mask = BuildFieldMask(fieldShift, fieldLen);
            // The ulong cast makes the shift logical, so a field that reaches bit 63 comes back
            // non-negative rather than sign-extended.
            return (long)((ulong)(val & mask) >> fieldShift);
        }

        public static UInt32 GetBitFieldRes(UInt32 val, int fieldShift, int fieldLen)
        {
            UInt32 mask = (UInt32)BuildFieldMask(fieldShift, fieldLen);
            return (val & mask) >> fieldShift;
        }

        public static void GetBitField(UInt32 val, ref UInt32 fieldVal, int fieldShift, int fieldLen)
        {
            fieldVal = GetBitFieldRes(val, fieldShift, fieldLen);
        }

        public static long OrBitFieldRes(long val, long fieldVal, int fieldShift, int fieldLen)
        {
            long mask = BuildFieldMask(fieldShift, fieldLen);
            // Because & binds tighter than |, this is val | ((fieldVal << fieldShift) & mask), so
            // bits outside the field are never set.
            return (val | (fieldVal << fieldShift) & mask);
        }

        public static UInt32 OrBitFieldRes(UInt32 val, UInt32 fieldVal, int fieldShift, int fieldLen)
        {
            UInt32 mask = (UInt32)BuildFieldMask(fieldShift, fieldLen);
            return (val | (fieldVal << fieldShift) & mask);
        }

        public static void OrBitField(ref UInt32 val, UInt32 fieldVal, int fieldShift, int fieldLen)
        {
            val = OrBitFieldRes(val, fieldVal, fieldShift, fieldLen);
        }

        public static long AndNotBitFieldRes(long val, long fieldVal, int fieldShift, int fieldLen)
        {
            long mask = BuildFieldMask(fieldShift, fieldLen);
            return (val & ~((fieldVal << fieldShift) & mask));
        }

        public static UInt32 AndNotBitFieldRes(UInt32 val, UInt32 fieldVal, int fieldShift, int fieldLen)
        {
            UInt32 mask = (UInt32)BuildFieldMask(fieldShift, fieldLen);
            return (val & ~((fieldVal << fieldShift) & mask));
        }

        public static void AndNotBitField(ref UInt32 val, UInt32 fieldVal, int fieldShift, int fieldLen)
        {
            val = AndNotBitFieldRes(val, fieldVal, fieldShift, fieldLen);
        }
    }
}
