using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BelriTia
{
    /// <summary>
    /// Extension methods used across the library.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// A Substring that never throws: the range from start for length characters is cut to the
        /// string, and "" is returned when nothing of it is left.
        /// </summary>
        public static string SafeSubString(this string str, int start, int length)
        {
            int end = Math.Min(start + length, str.Length);
            start = Math.Max(start, 0);
            return (end > start) ? str.Substring(start, end - start) : "";
        }

        public static int Clip(this int val, int min, int max)
        {
            return Util.ClipVal(min, max, val);
        }

        public static int Min(this int val, int other)
        {
            return Math.Min(val, other);
        }

        /// <summary>
        /// A deep copy made by serializing through a BinaryFormatter, so T must be serializable.
        /// </summary>
        public static T Clone<T>(this T src)
        {
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, src);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
