/*
 * Turns lists of boxed scalars, strings and arrays into a compact byte buffer and back, and also
 * parses values from text and renders them as text. Each supported runtime type maps to a one-byte
 * code, found by matching its name against two name tables, and that code picks the case in every
 * length, write, read, parse and format switch. MarshalArgsWT first sums MarshalLen over the
 * arguments to size a fixed buffer, then WriteType fills it through a BinaryWriter, optionally
 * putting each value's code in front of it. ParseArrayArgs walks the same bytes in the same order
 * with a BinaryReader. ReadType takes each value's type from the object already in the slot or,
 * for a null slot, from the code in the stream, so reader and writer must agree on argument order
 * and on whether codes are present. The Parse...FromString methods likewise let a prototype
 * object's runtime type decide how each text token is read.
 */
using System;
using System.IO;
using System.Text;

namespace BelriTia
{

    // This class is used to marshal arbitrary (mixed-type) data structures as byte arrays


    class MyMarshal
    {
        // Note: The TYPE_NAMES checking logic in OrdType() limits the scope of these codes to fix 0-25
        public const byte TYPE_UNKNOWN = 0;
        /// <summary>
        /// The TYPE_* values are written to the stream as tag bytes and also serve as indexes into
        /// m_typeNames and m_fullTypeNames, so renumbering one changes both the byte format and the
        /// name lookups.
        /// </summary>
        public const byte TYPE_STRING = 1;
        public const byte TYPE_INT32 = 2;
        public const byte TYPE_UINT32 = 3;
        public const byte TYPE_INT16 = 4;
        public const byte TYPE_UINT16 = 5;
        public const byte TYPE_BOOLEAN = 6;
        public const byte TYPE_BYTE = 7;
        public const byte TYPE_CHAR = 8;
        public const byte TYPE_DOUBLE = 9;
        public const byte TYPE_SINGLE = 10;
        public const byte TYPE_BYTE_ARRAY = 11;
        public const byte TYPE_INT32_ARRAY = 12;
        public const byte TYPE_STRING_ARRAY = 13;
        public const byte TYPE_OBJECT_ARRAY = 14;
        public const byte TYPE_SINGLE_ARRAY = 15;
        public const byte TYPE_DOUBLE_ARRAY = 16;
        public const byte TYPE_CHAR_ARRAY = 17;
        public const byte TYPE_INT64 = 18;
        public const byte TYPE_UINT64 = 19;
        public const byte TYPE_INT64_ARRAY = 20;
        public const byte TYPE_UINT64_ARRAY = 21;
        public const byte TYPE_UINT32_ARRAY = 22;
        public const byte TYPE_INT16_ARRAY = 23;
        public const byte TYPE_UINT16_ARRAY = 24;
        public const byte TYPE_BOOLEAN_ARRAY = 25;
        public const byte TYPE_DECIMAL = 26;

        /// <summary>
        /// Error results are negative and callers test r &lt; 0. Other negative codes used below
        /// have no name: -172 for a token that does not parse, -176 for a type with no case, -191
        /// for no tokens or too few tokens, and -192 for a parsed number outside the target type's
        /// range.
        /// </summary>
        public const int ERR_FAIL = -1;
        public const int ERR_ARGTYPE_MISMATCH = -7;

        /// <summary>
        /// Upper-case short names, indexed by type code, in the form Type.Name takes after ToUpper;
        /// each entry's position must equal its TYPE_* value.
        /// </summary>
        public static string[] m_typeNames = {
            "UNKNOWN", "STRING", "INT32", "UINT32", "INT16", "UINT16", "BOOLEAN", "BYTE", 
            "CHAR", "DOUBLE", "SINGLE", "BYTE[]", "INT32[]", "STRING[]", "OBJECT[]", "SINGLE[]",
            "DOUBLE[]", "CHAR[]", "INT64", "UINT64", "INT64[]", "UINT64[]", "UINT32[]", "INT16[]",
            "UINT16[]", "BOOLEAN[]"
        };
        /// <summary>
        /// Kept in the same order as m_typeNames; OrdType uses it as a fallback name match, and
        /// TypeOf passes its entries to Type.GetType, which needs the System namespace in the name.
        /// </summary>
        public static string[] m_fullTypeNames = {
            "Unknown", "System.String", "System.Int32", "System.UInt32", "System.Int16", "System.UInt16", "System.Boolean", "System.Byte", 
            "System.Char", "System.Double", "System.Single", "System.Byte[]", "System.Int32[]", "System.String[]", "System.Object[]", "System.Single[]",
            "System.Double[]", "System.Char[]", "System.Int64", "System.UInt64", "System.Int64[]", "System.UInt64[]", "System.UInt32[]", "System.Int16[]",
            "System.UInt16[]", "System.Boolean[]"
        };

        /// <summary>
        /// Null has no runtime type and maps to TYPE_UNKNOWN. Otherwise only the short runtime name
        /// is matched, so a generic type such as List`1 or any user type also maps to 0.
        /// </summary>
        public static byte OrdType(object arg)
        {
            return (arg == null) ? TYPE_UNKNOWN : OrdType(arg.GetType().Name);
        }
        public static byte OrdType(System.Type type)
        {
            return OrdType(type.Name);
        }
        /// <summary>
        /// Matching ignores case and tries the short names first, then the full ones, returning 0
        /// when neither matches. Example: "Int32[]" becomes "INT32[]" and finds 12, while
        /// "system.string" misses the short table and finds 1 in the full one.
        /// </summary>
        public static byte OrdType(string typeName)
        {
            string typeNameUpper = typeName.ToUpper();
            int i = Array.FindIndex(m_typeNames, x => x == typeNameUpper);
            if (i == -1)
            {
                i = Array.FindIndex(m_fullTypeNames, x => x.ToUpper() == typeNameUpper);
                if (i == -1) return 0;
            }
            return (byte)i;
        }
        /// <summary>
        /// A code outside the table makes the indexer throw, and the catch turns that into null.
        /// </summary>
        public static Type TypeOf(int ordType)
        {
            try
            {
                return Type.GetType(m_fullTypeNames[ordType]);
            }
            catch { return null; }
        }
        /// <summary>
        /// A name that matches neither table becomes code 0 before the lookup.
        /// </summary>
        public static Type TypeOf(string typeName)
        {
            return TypeOf(OrdType(typeName));
        }

        public static bool IsArray(object arg)
        {
            if (arg == null) return false;
            return arg.GetType().IsArray;
        }

        /// <summary>
        /// Null input gives null, and for a non-array object GetElementType returns null.
        /// </summary>
        public static Type ArrayElemType(object arg)
        {
            if (arg == null) return null;
            return arg.GetType().GetElementType();
        }
        public static byte ArrayElemOrdType(object arg)
        {
            return arg == null ? TYPE_UNKNOWN : OrdType(arg.GetType().GetElementType());
        }

        /// <summary>
        /// Uses the non-generic Array API, so a typed int[] can be read as boxed values. On success
        /// it sets val and returns 0. A non-array argument, or any exception from GetValue such as
        /// an index past the end, gives ERR_FAIL and leaves val untouched.
        /// </summary>
        public static int GetElemInObjectArray(object ar, int inx, ref object val)
        {
            Array ary = ar as Array;
            if (ary == null) return ERR_FAIL;
            try
            {
                val = ary.GetValue(inx);
                return 0;
            }
            catch { return ERR_FAIL; }
        }
        /// <summary>
        /// SetValue checks the value against the element type, so storing a string into an int[]
        /// throws and comes back as ERR_FAIL, just as an index out of range does.
        /// </summary>
        public static int SetElemInObjectArray(object ar, int inx, object val)
        {
            Array ary = ar as Array;
            if (ary == null) return ERR_FAIL;
            try
            {
                ary.SetValue(val, inx);
                return 0;
            }
            catch { return ERR_FAIL; }
        }
        /// <summary>
        /// Replaces ar with a new array of the same element type and copies the overlapping prefix.
        /// Example: 5 elements resized to 3 keep the first 3, and resized to 8 keep all 5 plus 3
        /// default entries. A negative newSize makes CreateInstance throw, and on false ar is
        /// unchanged.
        /// </summary>
        public static bool ResizeObjectArray(int newSize, ref object ar)
        {
            Array ary = ar as Array;
            if (ary == null) return false;
            try
            {
                Array newAry = Array.CreateInstance(ArrayElemType(ar), newSize);
                Array.Copy(ary, newAry, Math.Min(ary.Length, newAry.Length));
                ar = newAry;
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// -1 marks a non-array, so it stays distinct from a real empty array's 0.
        /// </summary>
        public static int GetLengthOfObjectArray(object ar)
        {
            Array ary = ar as Array;
            if (ary == null) return -1;
            return ary.Length;
        }
        /// <summary>
        /// Gives the byte size BinaryWriter uses for each scalar. A char counts 1 byte, which holds
        /// for the ASCII writer MarshalArgsWT creates. A string counts 4 bytes plus its ASCII byte
        /// count, so "abc" gives 7. Null and unsupported types count 0.
        /// </summary>
        public static int MarshalLenNonArrayType(object arg)
        {
            if (arg == null) return 0;
            int i = OrdType(arg);
            switch (i)
            {
                case TYPE_INT64: return 8;
                case TYPE_UINT64: return 8;
                case TYPE_INT32: return 4;
                case TYPE_UINT32: return 4;
                case TYPE_INT16: return 2;
                case TYPE_UINT16: return 2;
                case TYPE_BOOLEAN: return 1;
                case TYPE_BYTE: return 1;
                case TYPE_CHAR: return 1;
                case TYPE_DOUBLE: return 8;
                case TYPE_SINGLE: return 4;
                case TYPE_DECIMAL: return 16;
                case TYPE_STRING: return 4 + Encoding.ASCII.GetByteCount((string)arg);

                default: return 0;
            }
        }
        /// <summary>
        /// An array counts a 4-byte element count plus count times the size of its first element,
        /// so an Int32[] of 5 gives 4 + 5*4 = 24. The first element stands for all of them only
        /// for fixed-width elements; string[] and object[] elements are counted one by one.
        /// </summary>
        public static int MarshalLen(object arg)
        {
            if (arg == null) return 0;
            var argType = arg.GetType();
            if (argType.IsArray)
            {
                int objCnt = GetLengthOfObjectArray(arg);
                // An empty array still takes its 4-byte count.
                if (objCnt < 1) return 4;
                object elObj = null;
                // If the first element cannot be read, only the count is reserved.
                if (GetElemInObjectArray(arg, 0, ref elObj) < 0) return 4;
                int typeLen = MarshalLenNonArrayType(elObj);
                byte ordType = OrdType(arg);
                if (ordType != TYPE_STRING_ARRAY && ordType != TYPE_OBJECT_ARRAY) return 4 + (objCnt * typeLen);
                // An object[] element also gets room for the tag it may carry.
                int len = 4;
                // Example: object[] {1, "ab"} gives 4 + (4 + 1) + (6 + 1) = 16. Nested arrays are
                // sized by recursing through MarshalLen.
                for (int i = 0; i < objCnt; i++)
                {
                    GetElemInObjectArray(arg, i, ref elObj);
                    len += MarshalLen(elObj) + ((ordType == TYPE_OBJECT_ARRAY) ? 1 : 0);
                }
                return len;
            }
            else
            {
                return MarshalLenNonArrayType(arg);
            }
        }

        /// <summary>
        /// Value types get their default value and string an empty one; another type without a
        /// public parameterless constructor makes Activator throw, and null is returned instead.
        /// </summary>
        public static object CreateNonArrayVariable(Type t)
        {
            if (t == typeof(string)) return "";
            try
            {
                return Activator.CreateInstance(t);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Creates a fresh value of the same runtime type as arg rather than a copy of its
        /// contents; for an array, the result is a one-element array.
        /// </summary>
        public static object CreateVariable(object arg)
        {
            if (arg == null) return null;
            return CreateVariable(arg.GetType(), 1);
        }
        /// <summary>
        /// elemCnt only matters when arg is an array; for a scalar it is ignored.
        /// </summary>
        public static object CreateVariable(object arg, int elemCnt)
        {
            if (arg == null) return null;
            return CreateVariable(arg.GetType(), elemCnt);
        }

        /// <summary>
        /// ordType goes through TypeOf, so it must be a code whose full name Type.GetType can
        /// resolve.
        /// </summary>
        public static object CreateVariable(int ordType)
        {
            return CreateVariable(TypeOf(ordType), 1);
        }
        public static object CreateVariable(int ordType, int elemCnt)
        {
            return CreateVariable(TypeOf(ordType), elemCnt);
        }

        public static object CreateVariable(Type t)
        {
            return CreateVariable(t, 1);
        }
        /// <summary>
        /// An array type gets elemCnt default elements of its element type; any other type goes to
        /// CreateNonArrayVariable.
        /// </summary>
        public static object CreateVariable(Type t, int elemCnt)
        {
            return t.IsArray ? Array.CreateInstance(t.GetElementType(), elemCnt) : CreateNonArrayVariable(t);
        }
        /// <summary>
        /// Writes one scalar: the optional tag byte, then the value in BinaryWriter's little-endian
        /// fixed-width form, or for a string a length prefix followed by its encoded bytes. The tag
        /// is written before the switch, so a -176 result for an unsupported type still leaves one
        /// byte in the stream.
        /// </summary>
        public static int WriteNonArrayType(object arg, bool prependTypeInfo, BinaryWriter writer)
        {
            byte i = OrdType(arg);
            if (prependTypeInfo)
            {
                writer.Write(i);
            }
            switch (i)
            {
                case TYPE_INT64:
                    writer.Write((Int64)arg);
                    break;
                case TYPE_UINT64:
                    writer.Write((UInt64)arg);
                    break;
                case TYPE_INT32:    // Int32
                    writer.Write((Int32)arg);
                    break;
                case TYPE_UINT32:    // UInt32
                    writer.Write((UInt32)arg);
                    break;
                case TYPE_INT16:    // Int16
                    writer.Write((Int16)arg);
                    break;
                case TYPE_UINT16:    // UInt16
                    writer.Write((UInt16)arg);
                    break;
                case TYPE_BOOLEAN:    // Boolean
                    writer.Write((Boolean)arg);
                    break;
                case TYPE_BYTE:    // Byte
                    writer.Write((Byte)arg);
                    break;
                case TYPE_CHAR:    // Char
                    // How many bytes a char takes depends on the writer's encoding; with the ASCII
                    // writer from MarshalArgsWT it is one byte.
                    writer.Write((char)arg);
                    break;
                case TYPE_DOUBLE:    // Double
                    writer.Write((double)arg);
                    break;
                case TYPE_SINGLE:    // Single
                    writer.Write((Single)arg);
                    break;
                case TYPE_DECIMAL:  // Decimal
                    writer.Write((decimal)arg);
                    break;
                case TYPE_STRING:    // String
                    writer.Write((string)arg);
                    break;
                default:
                    return -176;
            }
            return 0;
        }
        /// <summary>
        /// An array is written as an optional tag, an Int32 element count, then its elements;
        /// anything that is not an Array goes to WriteNonArrayType.
        /// </summary>
        public static int WriteType(object arg, bool prependTypeInfo, BinaryWriter writer)
        {
            Array ary = arg as Array;
            if (ary == null)
            {
                return WriteNonArrayType(arg, prependTypeInfo, writer);
            }
            byte i = OrdType(arg);
            if (prependTypeInfo)
            {
                writer.Write(i);
            }
            // The count is written before the switch for every array, so the reader can size its
            // array first; the byte[] and char[] bodies carry no length of their own.
            writer.Write(ary.Length);
            switch (i)
            {
                case TYPE_INT64_ARRAY:    // Int64[]
                    {
                        Int64[] a = (Int64[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_UINT64_ARRAY:    // UInt64[]
                    {
                        UInt64[] a = (UInt64[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_INT32_ARRAY:    // Int32[]
                    {
                        Int32[] a = (Int32[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_UINT32_ARRAY:    // UInt32[]
                    {
                        UInt32[] a = (UInt32[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_INT16_ARRAY:    // Int16[]
                    {
                        Int16[] a = (Int16[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_UINT16_ARRAY:    // UInt16[]
                    {
                        UInt16[] a = (UInt16[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_BYTE_ARRAY:    // Byte[]
                    {
                        byte[] a = (byte[])arg;
                        // Write(byte[]) emits only the raw bytes and relies on the count written
                        // above.
                        writer.Write(a);
                        break;
                    }
                case TYPE_CHAR_ARRAY:    // Char[]
                    {
                        char[] a = (char[])arg;
                        // Write(char[]) encodes the characters with the writer's encoding, which
                        // with ASCII is one byte each.
                        writer.Write(a);
                        break;
                    }
                case TYPE_SINGLE_ARRAY:    // float[]
                    {
                        float[] a = (float[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_DOUBLE_ARRAY:    // double[]
                    {
                        double[] a = (double[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_STRING_ARRAY:    // String[]
                    {
                        string[] a = (string[])arg;
                        for (int j = 0; j < a.Length; j++)
                        {
                            // Each string gets its own length prefix from BinaryWriter.
                            writer.Write(a[j]);
                        }
                        break;
                    }
                case TYPE_OBJECT_ARRAY: // Object[]
                    {
                        // When prependTypeInfo is set, each element is written with its own tag,
                        // which lets ReadType rebuild mixed contents into null slots; nested
                        // arrays recurse.
                        foreach (object o in (object[])arg)
                        {
                            WriteType(o, prependTypeInfo, writer);
                        }
                        break;
                    }
                default:
                    return -176;
            }
            return 0;
        }
        /// <summary>
        /// Lays the array out as space-separated text, objPerLine elements per line, with strings
        /// in double quotes. The line count is a ceiling division: 25 elements at 10 per line give
        /// (25 + 9) / 10 = 3 lines of 10, 10 and 5. An empty array leaves s as one empty string.
        /// Always returns 0.
        /// </summary>
        public static int WriteTypeToStringArray<T>(T[] ar, int objPerLine, ref string[] s)
        {
            s = new string[1];
            s[0] = "";
            int lines = (ar.Length + objPerLine - 1) / objPerLine;
            if (lines > 0)
            {
                s = new string[lines];
                // starti runs across all lines, while i2 only counts positions within the current
                // line.
                int starti = 0;
                for (int i1 = 0; i1 < lines; i1++)
                {
                    s[i1] = "";
                    for (int i2 = 0; i2 < objPerLine; i2++)
                    {
                        if (i2 != 0)
                        {
                            s[i1] += " ";
                        }
                        if (OrdType(ar[i2]) == TYPE_STRING)
                        {
                            s[i1] += "\"" + ar[starti] + "\"";
                        }
                        else
                        {
                            s[i1] += ar[starti].ToString();
                        }
                        starti++;
                        // Ends the last, shorter line once every element has been used.
                        if (starti == ar.Length) break;
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Renders a value as text lines: scalars and strings on one line, and arrays through
        /// WriteTypeToStringArray at 10 per line. Types without a case, including null, Int64 and
        /// UInt64, return -176.
        /// </summary>
        public static int WriteObjectToStringArray(object arg, ref string[] s)
        {
            byte t = OrdType(arg);
            s = new string[1];
            s[0] = "";
            switch (t)
            {
                case TYPE_STRING:
                    s[0] = "\"" + (string)arg + "\"";
                    break;

                // These cases all share ToString, which for double and float follows the current
                // culture's number format.
                case TYPE_INT32:
                case TYPE_UINT32:
                case TYPE_INT16:
                case TYPE_UINT16:
                case TYPE_BOOLEAN:
                case TYPE_BYTE:
                case TYPE_CHAR:
                case TYPE_DOUBLE:
                case TYPE_SINGLE:
                    s[0] = arg.ToString();
                    break;

                case TYPE_BYTE_ARRAY:
                    WriteTypeToStringArray((byte[])arg, 10, ref s);
                    break;
                case TYPE_CHAR_ARRAY:
                    WriteTypeToStringArray((char[])arg, 10, ref s);
                    break;

                case TYPE_INT32_ARRAY:
                    WriteTypeToStringArray((Int32[])arg, 10, ref s);
                    break;
                case TYPE_SINGLE_ARRAY:
                    WriteTypeToStringArray((float[])arg, 10, ref s);
                    break;
                case TYPE_DOUBLE_ARRAY:
                    WriteTypeToStringArray((double[])arg, 10, ref s);
                    break;
                case TYPE_STRING_ARRAY:
                    WriteTypeToStringArray((string[])arg, 10, ref s);
                    break;

                case TYPE_OBJECT_ARRAY: // Object[]
                    object[] os = (object[])arg;
                    // Elements are joined with spaces onto the first line, and for an element that
                    // spans several lines only its first line is taken. A failing element returns
                    // its code at once, leaving s partly built.
                    for (int i = 0; i < os.Length; i++)
                    {
                        string[] strs = null;
                        int r = WriteObjectToStringArray(os[i], ref strs);
                        if (r < 0) return r;
                        if (i != 0)
                        {
                            s[0] += " ";
                        }
                        s[0] += strs[0];
                    }
                    break;
                default:
                    return -176;
            }
            return 0;
        }

        /// <summary>
        /// Parses the tokens of argString into a new T[] sized to the token count. args must be
        /// non-null so its element type can make a prototype. That prototype sits alone in a
        /// non-array slot, which makes ParseObjectArrayFromString repeat it for each token.
        /// Example: an int[] and "1 2 3" give a new int[3] {1, 2, 3}. On a non-zero result, args
        /// keeps its old array.
        /// </summary>
        public static int ParseValArrayFromString<T>(string argString, int defRadix, ref T[] args)
        {
            if (args == null) return ERR_FAIL;
            object[] os = new object[1];
            os[0] = CreateNonArrayVariable(ArrayElemType(args));
            int r = ParseObjectArrayFromString(argString, false, defRadix, ref os);
            if (r == 0)
            {
                args = new T[os.Length];
                for (int i = 0; i < os.Length; i++)
                {
                    args[i] = (T)os[i];
                }
            }
            return r;
        }

        // Note: Like Marshal(SinkClient/Server) but parses argString instead of data
        //       REV: changed from expecting and specified *typed* object for the *single* entry (args[0])
        //       to accept an array of actual objects by value
        public static int ParseObjectArrayFromString(string argString, bool exact, int defRadix, ref object[] args)
        {
            int objCnt;
            string[] tokens = FileIO.SplitLineIntoTokens(argString, true);
            if (args == null) return ERR_FAIL;
            if (args.Length == 0) return ERR_FAIL;
            // With no tokens at all the result is -191, before any slot is touched.
            if (tokens == null) return -191;
            // There are three modes. In exact mode args keeps its slots and the first args.Length
            // tokens are parsed into them; extra tokens are ignored, and too few give -191.
            // Otherwise an array in args[0] is rebuilt with one element per token, or a scalar in
            // args[0] is copied into a new args of token length. In each case the runtime type of
            // a slot's existing object picks its parser.
            if (exact)
            {
                objCnt = args.Length;
                if (tokens.Length < args.Length) return -191;
            }
            else
            {
                if (IsArray(args[0]))
                {
                    // need to size the array args[0]
                    objCnt = tokens.Length;
                    // args[0] is replaced by a new array sized to the tokens, and elemObj acts as
                    // the parsing prototype. After the first parse it holds a value of the same
                    // type, so it keeps steering the later tokens.
                    object oldarr = args[0];
                    args[0] = CreateVariable(oldarr, tokens.Length);
                    object elemObj = CreateVariable(ArrayElemType(oldarr));
                    for (int i0 = 0; i0 < objCnt; i0++)
                    {
                        // A bad token stops with -172, leaving args[0] as the new array with the
                        // remaining elements at their defaults.
                        if (ParseObjectFromString(tokens[i0], defRadix, ref elemObj) < 0) return -172;
                        if (SetElemInObjectArray(args[0], i0, elemObj) < 0) return -172;
                    }
                    // This branch is complete, so the shared loop below is skipped.
                    return 0;
                }
                else
                {
                    object item = args[0];
                    objCnt = tokens.Length;
                    // Every slot starts as the same boxed prototype. Parsing assigns a new object
                    // to a slot, so the slots do not affect each other.
                    args = new object[tokens.Length];
                    for (int i = 0; i < objCnt; i++)
                    {
                        args[i] = item;
                    }
                }
            }

            // Example: args {0} and "5 x 7" expand to three slots. "5" parses, "x" fails, and args
            // is cut to its first i = 1 entry, {5}, before -172 is returned. In exact mode the
            // Resize also shortens the caller's array.
            for (int i = 0; i < objCnt; i++)
            {
                if (ParseObjectFromString(tokens[i], defRadix, ref args[i]) < 0)
                {
                    Array.Resize(ref args, i);
                    return -172;
                }
            }
            return 0;
        }

        /// <summary>
        /// Boxing arg lets its runtime type choose the parser. arg is written back only on success,
        /// so a failed parse leaves it unchanged. A null reference-type arg has no type and gives
        /// -176.
        /// </summary>
        public static int ParseValFromString<T>(string argString, ref T arg)
        {
            object o = arg;
            int r = ParseObjectFromString(argString, ref o);
            if (r >= 0) arg = (T)o;
            return r;
        }
        public static int ParseObjectFromString(string argString, ref object arg)
        {
            return ParseObjectFromString(argString, 10, ref arg);
        }
        /// <summary>
        /// Replaces arg with the value parsed from argString, with the type taken from arg's
        /// current runtime type. Returns 0 on success, -172 for text that does not parse, -192 for
        /// a number outside the type's range, -176 for a type without a case, and ERR_FAIL for any
        /// exception, such as a FormatException from Convert.
        /// </summary>
        public static int ParseObjectFromString(string argString, int defRadix, ref object arg)
        {
            int intVal = 0;
            uint uintVal = 0;
            int defRad = 0;
            int i = OrdType(arg);
            // oo is the one-slot wrapper that the array cases hand to ParseObjectArrayFromString.
            object[] oo = new object[1];
            try
            {
                switch (i)
                {
                    case TYPE_STRING:
                        arg = argString;
                        break;
                    case TYPE_INT32:
                        if (Util.ParseIntRadix(argString, 0, defRadix, ref intVal, ref defRad) == false) return -172;
                        arg = intVal;
                        break;
                    case TYPE_UINT32:
                        if (Util.ParseUIntRadix(argString, 0, defRadix, ref uintVal, ref defRad) == false) return -172;
                        arg = uintVal;
                        break;
                    case TYPE_INT16:
                        if (Util.ParseIntRadix(argString, 0, defRadix, ref intVal, ref defRad) == false) return -172;
                        // The text is parsed as Int32 and then range-checked, so "40000" parses
                        // but fails with -192 rather than being narrowed.
                        if (intVal > Int16.MaxValue) return -192;
                        if (intVal < Int16.MinValue) return -192;
                        arg = (Int16)intVal;
                        break;
                    case TYPE_UINT16:
                        if (Util.ParseUIntRadix(argString, 0, defRadix, ref uintVal, ref defRad) == false) return -172;
                        if (uintVal > UInt16.MaxValue) return -192;
                        arg = (UInt16)uintVal;
                        break;
                    case TYPE_BOOLEAN:
                        try
                        {
                            // Convert.ToBoolean accepts True or False in any case. Any other text
                            // throws and falls through to T, F or a number, where any non-zero
                            // number means true.
                            arg = Convert.ToBoolean(argString);
                        }
                        catch
                        {
                            argString = argString.ToUpper();
                            if (argString == "T") arg = true;
                            else if (argString == "F") arg = false;
                            else if (Util.ParseUIntRadix(argString, ref uintVal)) arg = (uintVal != 0);
                            else return -172;
                        }
                        break;
                    case TYPE_BYTE:
                        if (Util.ParseUIntRadix(argString, 0, defRadix, ref uintVal, ref defRad) == false) return -172;
                        if (uintVal > Byte.MaxValue) return -192;
                        arg = (Byte)uintVal;
                        break;
                    case TYPE_CHAR:
                        if (Util.ParseIntRadix(argString, 0, defRadix, ref intVal, ref defRad) == false) return -172;
                        // Char takes a numeric code, not a literal character: "65" yields 'A', and
                        // anything outside 0 to 65535 gives -192.
                        if (intVal > Char.MaxValue) return -192;
                        if (intVal < 0) return -192;
                        arg = (char)intVal;
                        break;
                    case TYPE_DOUBLE:
                        // Convert uses the current culture's number format, and a failure throws
                        // and ends in ERR_FAIL through the outer catch.
                        arg = Convert.ToDouble(argString);
                        break;
                    case TYPE_SINGLE:
                        arg = Convert.ToSingle(argString);
                        break;
                    case TYPE_BYTE_ARRAY:
                        // Array types are parsed through the one-slot wrapper, whose array
                        // prototype is rebuilt to the token count; arg receives the wrapper
                        // itself, with the new array at index 0.
                        oo[0] = new byte[1];
                        int r1 = ParseObjectArrayFromString(argString, false, defRadix, ref oo);
                        arg = oo;
                        return r1;
                    case TYPE_CHAR_ARRAY:
                        oo[0] = new char[1];
                        int r8 = ParseObjectArrayFromString(argString, false, defRadix, ref oo);
                        arg = oo;
                        return r8;
                    case TYPE_SINGLE_ARRAY:
                        oo[0] = new float[1];
                        int r9 = ParseObjectArrayFromString(argString, false, defRadix, ref oo);
                        arg = oo;
                        return r9;
                    case TYPE_DOUBLE_ARRAY:
                        oo[0] = new double[1];
                        int r10 = ParseObjectArrayFromString(argString, false, defRadix, ref oo);
                        arg = oo;
                        return r10;
                    case TYPE_INT32_ARRAY:
                        oo[0] = new int[1];
                        int r2 = ParseObjectArrayFromString(argString, false, defRadix, ref oo);
                        arg = oo;
                        return r2;
                    case TYPE_STRING_ARRAY:
                        oo[0] = new string[] { "" };
                        int r3 = ParseObjectArrayFromString(argString, false, defRadix, ref oo);
                        arg = oo;
                        return r3;
                    default:
                        return -176;
                }
            }
            catch
            {
                return ERR_FAIL;
            }
            return 0;
        }
        /// <summary>
        /// Reads one value into arg. With prependTypeInfo a tag byte is read first and compared
        /// with the slot's type. Without tags, arg's current type alone decides, so the caller must
        /// supply prototypes in the writer's order.
        /// </summary>
        public static int ReadType(ref object arg, bool prependTypeInfo, BinaryReader reader)
        {
            int i = OrdType(arg);
            //
            if (prependTypeInfo)
            {
                int j = reader.ReadByte();
                // A null slot, such as a nested object[] element, takes its type from the tag.
                if (i == TYPE_UNKNOWN) i = j;
                // A mismatch is accepted only for four numeric pairs: a stored Double or Int32
                // read into a Single slot, or a stored Single or Int32 read into a Double slot.
                // Any other pair gives ERR_ARGTYPE_MISMATCH with the tag byte already consumed.
                if (j != i)
                {
                    if (j == TYPE_DOUBLE && i == TYPE_SINGLE)
                    {
                        // Each accepted pair is routed to the case label of an array code, where
                        // the stored width is read and then converted to the slot's type.
                        i = TYPE_INT64_ARRAY;
                    }
                    else if(j == TYPE_SINGLE && i == TYPE_DOUBLE)
                    {
                        i = TYPE_UINT64_ARRAY;
                    }
                    else if (j == TYPE_INT32 && i == TYPE_SINGLE)
                    {
                        i = TYPE_UINT32_ARRAY;
                    }
                    else if (j == TYPE_INT32 && i == TYPE_DOUBLE)
                    {
                        i = TYPE_INT16_ARRAY;
                    }
                    else return ERR_ARGTYPE_MISMATCH;
                }
            }
            switch (i)
            {
                case TYPE_INT64_ARRAY:
                    // Example: a Single slot with tag 9 reads an 8-byte double 2.5 and stores
                    // 2.5f; these cases return directly instead of reaching the common break.
                    arg = reader.ReadDouble();
                    arg = (float)(double)arg;
                    return 0;
                case TYPE_UINT64_ARRAY:
                    arg = reader.ReadSingle();
                    arg = (double)(float)arg;
                    return 0;
                case TYPE_UINT32_ARRAY:
                    arg = reader.ReadInt32();
                    arg = (float)(Int32)arg;
                    return 0;
                case TYPE_INT16_ARRAY:
                    arg = reader.ReadInt32();
                    arg = (double)(Int32)arg;
                    return 0;

                case TYPE_STRING:
                    arg = reader.ReadString();
                    break;

                case TYPE_INT64:
                    arg = reader.ReadInt64();
                    break;
                case TYPE_UINT64:
                    arg = reader.ReadUInt64();
                    break;
                case TYPE_INT32:
                    arg = reader.ReadInt32();
                    break;
                case TYPE_UINT32:
                    arg = reader.ReadUInt32();
                    break;
                case TYPE_INT16:
                    arg = reader.ReadInt16();
                    break;
                case TYPE_UINT16:
                    arg = reader.ReadUInt16();
                    break;
                case TYPE_BOOLEAN:
                    arg = reader.ReadBoolean();
                    break;
                case TYPE_BYTE:
                    arg = reader.ReadByte();
                    break;
                case TYPE_CHAR:
                    arg = reader.ReadChar();
                    break;
                case TYPE_DOUBLE:
                    arg = reader.ReadDouble();
                    break;
                case TYPE_SINGLE:
                    arg = reader.ReadSingle();
                    break;

                case TYPE_BYTE_ARRAY:
                    // A byte[] body is read in one call after its Int32 count.
                    int cnt1 = reader.ReadInt32();
                    arg = reader.ReadBytes(cnt1);
                    break;
                case TYPE_INT32_ARRAY:
                    int cnt = reader.ReadInt32();
                    Int32[] ia = new Int32[cnt];
                    for (int j = 0; j < cnt; j++)
                    {
                        ia[j] = reader.ReadInt32();
                    }
                    arg = ia;
                    break;
                case TYPE_STRING_ARRAY:
                    int cnt2 = reader.ReadInt32();
                    string[] sa = new string[cnt2];
                    for (int j = 0; j < cnt2; j++)
                    {
                        sa[j] = reader.ReadString();
                    }
                    arg = sa;
                    break;
                case TYPE_OBJECT_ARRAY: // Object[]
                    int cnt3 = reader.ReadInt32();
                    // Each slot starts null, so with tags every element's type comes from its own
                    // tag byte, as WriteType wrote it.
                    object[] oa = new object[cnt3];
                    for (int j = 0; j < cnt3; j++)
                    {
                        ReadType(ref oa[j], prependTypeInfo, reader);
                    }
                    arg = oa;
                    break;
                default:
                    return -176;
            }
            return 0;
        }

        /// <summary>
        /// Parses a token according to o's upper-case runtime type name. All integer kinds are
        /// parsed as Int32 by Util.ParseIntRadix and then cast, with no range check here, unlike
        /// ParseObjectFromString. Every failure it reports, including an unsupported type, is
        /// ERR_ARGTYPE_MISMATCH.
        /// </summary>
        public static int ParseStringAsType(string token, ref object o)
        {
            string typeName = o.GetType().Name.ToUpper();
            if (typeName == "STRING")
            {
                o = token;
            }
            else if (typeName == "INT32")
            {
                int v = 0;
                if (Util.ParseIntRadix(token, 0, ref v) == false) return ERR_ARGTYPE_MISMATCH;
                o = v;
            }
            else if (typeName == "UINT32")
            {
                int v = 0;
                if (Util.ParseIntRadix(token, 0, ref v) == false) return ERR_ARGTYPE_MISMATCH;
                o = (UInt32)v;
            }
            else if (typeName == "INT16")
            {
                int v = 0;
                if (Util.ParseIntRadix(token, 0, ref v) == false) return ERR_ARGTYPE_MISMATCH;
                o = (Int16)v;
            }
            else if (typeName == "UINT16")
            {
                int v = 0;
                if (Util.ParseIntRadix(token, 0, ref v) == false) return ERR_ARGTYPE_MISMATCH;
                o = (UInt16)v;
            }
            else if (typeName == "BOOLEAN")
            {
                int i = 0;
                // Accepts TRUE or FALSE in any case, or an integer where non-zero means true.
                if (token.ToUpper() == "TRUE") o = true;
                else if (token.ToUpper() == "FALSE") o = false;
                else if (Util.ParseIntRadix(token, 0, ref i)) o = (i != 0);
                else return ERR_ARGTYPE_MISMATCH;
            }
            else if (typeName == "BYTE")
            {
                int v = 0;
                if (Util.ParseIntRadix(token, 0, ref v) == false) return ERR_ARGTYPE_MISMATCH;
                o = (byte)v;
            }
            else if (typeName == "CHAR")
            {
                int v = 0;
                if (Util.ParseIntRadix(token, 0, ref v) == false) return ERR_ARGTYPE_MISMATCH;
                o = (char)v;
            }
            else if (typeName == "DOUBLE")
            {
                double v = 0;
                if (Util.ParseDouble(token, ref v) == false) return ERR_ARGTYPE_MISMATCH;
                o = v;
            }
            else if (typeName == "SINGLE")
            {
                // Parsed as double and then narrowed to float.
                double v = 0;
                if (Util.ParseDouble(token, ref v) == false) return ERR_ARGTYPE_MISMATCH;
                o = (float)v;
            }
            else if (typeName == "BYTE[]")
            {
                // The word NULL in any case stands for an empty array, not a null reference.
                if (token.ToUpper() == "NULL")
                {
                    o = new byte[0];
                }
                else
                {
                    // The token is split into sub-tokens, and each is parsed with the byte
                    // prototype b, which is still a byte after each call.
                    string[] toks = FileIO.SplitLineIntoTokens(token, true);
                    byte[] ba = new byte[toks.Length];
                    object b = (byte)0;
                    for (int i = 0; i < ba.Length; i++)
                    {
                        if (ParseStringAsType(toks[i], ref b) < 0) return ERR_ARGTYPE_MISMATCH;
                        ba[i] = (byte)b;
                    }
                    o = ba;
                }
            }
            else if (typeName == "INT32[]")
            {
                if (token.ToUpper() == "NULL")
                {
                    o = new int[0];
                }
                else
                {
                    string[] toks = FileIO.SplitLineIntoTokens(token, true);
                    int[] ia = new int[toks.Length];
                    object b = 0;
                    for (int i = 0; i < ia.Length; i++)
                    {
                        if (ParseStringAsType(toks[i], ref b) < 0) return ERR_ARGTYPE_MISMATCH;
                        ia[i] = (int)b;
                    }
                    o = ia;
                }
            }
            else if (typeName == "STRING[]")
            {
                if (token.ToUpper() == "NULL")
                {
                    o = new string[0];
                }
                else
                {
                    // The sub-tokens are kept as the splitter returns them, with no further
                    // parsing.
                    o = FileIO.SplitLineIntoTokens(token, true);
                }
            }
            else return ERR_ARGTYPE_MISMATCH;
            return 0;
        }

        // Marshal a series of arguments, with C# variable lengths, into a byte array
        // SIDE EFFECT: all arguments will have concrete lengths, maybe affecting their actual Type
        public static int MarshalArgs(out byte[] data, params object[] args)
        {
            // Tags are always on here; use MarshalArgsWT to write bare values.
            return MarshalArgsWT(out data, true, args);
        }
        /// <summary>
        /// One object[] passed as the only argument is unwrapped and its elements marshalled, so
        /// MarshalArgs(out d, arr) and MarshalArgs(out d, a, b) both work; an object[] followed by
        /// further arguments is marshalled as one of them.
        /// </summary>
        public static int MarshalArgsWT(out byte[] data, bool prependTypeInfo, params object[] args)
        {
            int r;
            // Are the args passed respresented as a single array or a variable length object list?
            if ((args.Length == 1) && (OrdType(args[0]) == TYPE_OBJECT_ARRAY))
            {
                args = (object[])args[0];
            }
            // Calculate the length of all args
            int len = 0;
            // The buffer length is the sum of the MarshalLen values. Example: MarshalArgs(out d,
            // 5, (short)3) counts 4 + 2 plus 2 tags = 8, which is exactly tag, four bytes, tag,
            // two bytes.
            for (int i = 0; i < args.Length; i++)
            {
                len += MyMarshal.MarshalLen(args[i]);
            }
            if (prependTypeInfo)
            {
                // Adds one tag byte per top-level argument; MarshalLen already counts the tags of
                // object[] elements.
                len += args.Length;
            }
            // Marshal the data
            data = new byte[len];
            try
            {
                // The stream wraps the preallocated array and cannot grow, so writing past the
                // counted length throws, and the catch returns ERR_FAIL.
                MemoryStream stream = new MemoryStream(data);
                // ASCII encoding makes each char and each string character one byte, as MarshalLen
                // counts them.
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.ASCII))
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        r = WriteType(args[i], prependTypeInfo, writer);
                        // A write error returns at once, and data then holds only the arguments
                        // written before it.
                        if (r < 0) return r;
                    }
                }             // (auto close)
            }
            catch
            {
                return ERR_FAIL;
            }
            return 0;
        }

        public static int ParseArrayArgs(byte[] data, ref object[] args)
        {
            // Expects tags, as MarshalArgs writes them.
            return ParseArrayArgs(data, true, ref args);

        }
        /// <summary>
        /// Reads values in order into args from the start of data, with each slot's current object,
        /// or its tag for a null slot, choosing the type. The first negative result is returned
        /// with earlier slots already replaced. Reading past the end of data makes BinaryReader
        /// throw EndOfStreamException, which gives ERR_FAIL.
        /// </summary>
        public static int ParseArrayArgs(byte[] data, bool prependTypeInfo, ref object[] args)
        {
            int r;
            try
            {            
                MemoryStream stream = new MemoryStream(data);
                // BinaryReader's default UTF-8 decoding reads the ASCII writer's strings and chars
                // unchanged, since ASCII bytes decode the same in UTF-8.
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        r = ReadType(ref args[i], prependTypeInfo, reader);
                        if (r < 0) return r;
                    }
                }             // (auto close)
            }
            catch
            {
                return ERR_FAIL;
            }
            return 0;
        }

        /// <summary>
        /// Tagged wrappers for one to six typed arguments, each forwarding to the matching
        /// ParseArgsWT.
        /// </summary>
        public static int ParseArgs<T1>(byte[] data, ref T1 arg1)
        {
            return ParseArgsWT<T1>(data, true, ref arg1);
        }
        public static int ParseArgs<T1, T2>(byte[] data, ref T1 arg1, ref T2 arg2)
        {
            return ParseArgsWT<T1, T2>(data, true, ref arg1, ref arg2);
        }
        public static int ParseArgs<T1, T2, T3>(byte[] data, ref T1 arg1, ref T2 arg2, ref T3 arg3)
        {
            return ParseArgsWT<T1, T2, T3>(data, true, ref arg1, ref arg2, ref arg3);
        }
        public static int ParseArgs<T1, T2, T3, T4>(byte[] data, ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4)
        {
            return ParseArgsWT<T1, T2, T3, T4>(data, true, ref arg1, ref arg2, ref arg3, ref arg4);
        }
        public static int ParseArgs<T1, T2, T3, T4, T5>(byte[] data, ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4, ref T5 arg5)
        {
            return ParseArgsWT<T1, T2, T3, T4, T5>(data, true, ref arg1, ref arg2, ref arg3, ref arg4, ref arg5);
        }
        public static int ParseArgs<T1, T2, T3, T4, T5, T6>(byte[] data, ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4, ref T5 arg5, ref T6 arg6)
        {
            return ParseArgsWT<T1, T2, T3, T4, T5, T6>(data, true, ref arg1, ref arg2, ref arg3, ref arg4, ref arg5, ref arg6);
        }
        /// <summary>
        /// Boxes the ref arguments so their current values act as type prototypes, parses, then
        /// unboxes every slot back even when r is negative. Slots that were not reached still hold
        /// the original boxed values, so those arguments come back unchanged.
        /// </summary>
        public static int ParseArgsWT<T1>(byte[] data, bool prependTypeInfo, ref T1 arg1)
        {
            object[] args = {arg1};
            int r = ParseArrayArgs(data, prependTypeInfo, ref args);
            // The cast unboxes to T1. For a float T1 and a Double tag, ReadType has already
            // narrowed the value, so the cast succeeds.
            arg1 = (T1)args[0];
            return r;
        }
        /// <summary>
        /// Uses the same boxing and write-back as the one-argument form, with the slots in argument
        /// order.
        /// </summary>
        public static int ParseArgsWT<T1, T2>(byte[] data, bool prependTypeInfo, ref T1 arg1, ref T2 arg2)
        {
            object[] args = { arg1, arg2 };
            int r = ParseArrayArgs(data, prependTypeInfo, ref args);
            arg1 = (T1)args[0];
            arg2 = (T2)args[1];
            return r;
        }
        public static int ParseArgsWT<T1, T2, T3>(byte[] data, bool prependTypeInfo, ref T1 arg1, ref T2 arg2, ref T3 arg3)
        {
            object[] args = { arg1, arg2, arg3 };
            int r = ParseArrayArgs(data, prependTypeInfo, ref args);
            arg1 = (T1)args[0];
            arg2 = (T2)args[1];
            arg3 = (T3)args[2];
            return r;
        }
        public static int ParseArgsWT<T1, T2, T3, T4>(byte[] data, bool prependTypeInfo, ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4)
        {
            object[] args = { arg1, arg2, arg3, arg4 };
            int r = ParseArrayArgs(data, prependTypeInfo, ref args);
            arg1 = (T1)args[0];
            arg2 = (T2)args[1];
            arg3 = (T3)args[2];
            arg4 = (T4)args[3];
            return r;
        }
        public static int ParseArgsWT<T1, T2, T3, T4, T5>(byte[] data, bool prependTypeInfo, ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4, ref T5 arg5)
        {
            object[] args = { arg1, arg2, arg3, arg4, arg5 };
            int r = ParseArrayArgs(data, prependTypeInfo, ref args);
            arg1 = (T1)args[0];
            arg2 = (T2)args[1];
            arg3 = (T3)args[2];
            arg4 = (T4)args[3];
            arg5 = (T5)args[4];
            return r;
        }
        public static int ParseArgsWT<T1, T2, T3, T4, T5, T6>(byte[] data, bool prependTypeInfo, ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4, ref T5 arg5, ref T6 arg6)
        {
            object[] args = { arg1, arg2, arg3, arg4, arg5, arg6};
            int r = ParseArrayArgs(data, prependTypeInfo, ref args);
            arg1 = (T1)args[0];
            arg2 = (T2)args[1];
            arg3 = (T3)args[2];
            arg4 = (T4)args[3];
            arg5 = (T5)args[4];
            arg6 = (T6)args[5];
            return r;
        }
        /// <summary>
        /// The seven- and eight-argument forms exist only with an explicit prependTypeInfo, since
        /// ParseArgs stops at six.
        /// </summary>
        public static int ParseArgsWT<T1, T2, T3, T4, T5, T6, T7>(byte[] data, bool prependTypeInfo, ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4, ref T5 arg5, ref T6 arg6, ref T7 arg7)
        {
            object[] args = { arg1, arg2, arg3, arg4, arg5, arg6, arg7};
            int r = ParseArrayArgs(data, prependTypeInfo, ref args);
            arg1 = (T1)args[0];
            arg2 = (T2)args[1];
            arg3 = (T3)args[2];
            arg4 = (T4)args[3];
            arg5 = (T5)args[4];
            arg6 = (T6)args[5];
            arg7 = (T7)args[6];
            return r;
        }
        public static int ParseArgsWT<T1, T2, T3, T4, T5, T6, T7, T8>(byte[] data, bool prependTypeInfo, ref T1 arg1, ref T2 arg2, ref T3 arg3, ref T4 arg4, ref T5 arg5, ref T6 arg6, ref T7 arg7, ref T8 arg8)
        {
            object[] args = { arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8 };
            int r = ParseArrayArgs(data, prependTypeInfo, ref args);
            arg1 = (T1)args[0];
            arg2 = (T2)args[1];
            arg3 = (T3)args[2];
            arg4 = (T4)args[3];
            arg5 = (T5)args[4];
            arg6 = (T6)args[5];
            arg7 = (T7)args[6];
            arg8 = (T8)args[7];
            return r;
        }
    }
}
