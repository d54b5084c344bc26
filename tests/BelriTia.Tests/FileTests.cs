/*
 * Checks FileIO's file helpers, MyMarshal's argument packing and string parsing, and the settings
 * files of SerialCfg and Util.ConfigIO, all against temporary files. Each test instance creates
 * its own directory under the system temp path and deletes it, with everything in it, in Dispose.
 * xUnit makes a new instance for each test, so no two tests share files. Many helpers report
 * failure as a negative code, which the tests compare with fixed values such as -105 for a missing
 * file and -192 for a value out of range.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace BelriTia.Tests
{
    public class FileTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the name keeps the directories of separate instances and runs apart.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "belritia-" + Guid.NewGuid().ToString("N"));

        public FileTests() { Directory.CreateDirectory(m_dir); }
        public void Dispose() { Directory.Delete(m_dir, true); }

        string PathOf(string name) { return Path.Combine(m_dir, name); }

        [Fact]
        public void WritesAppendsAndReadsBytesDoublesAndStrings()
        {
            string fn = PathOf("data.bin");
            // Write and append return the number of bytes written; after both calls the file holds
            // 6 bytes.
            Assert.Equal(4, FileIO.FileWriteBytes(fn, new byte[] { 1, 2, 3, 4 }));
            Assert.Equal(2, FileIO.FileAppendBytes(fn, new byte[] { 5, 6 }));
            Assert.Equal(6, FileIO.FileLen(fn));
            byte[] data;
            Assert.Equal(6, FileIO.FileReadBytes(fn, out data));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, data);
            // Writing again replaces the whole file rather than overwriting only its start.
            Assert.Equal(1, FileIO.FileWriteBytes(fn, new byte[] { 7 }));
            Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(fn));
            FileIO.FileWriteBytes(fn, new byte[] { 1, 2, 3, 4, 5, 6 });
            // Reading 3 bytes from offset 2 gives 3, 4 and 5. A length of 0 reads to the end, 6 -
            // 2 = 4 bytes.
            Assert.Equal(3, FileIO.FileReadBytes(fn, 2, 3, out data));
            Assert.Equal(new byte[] { 3, 4, 5 }, data);
            Assert.Equal(4, FileIO.FileReadBytes(fn, 2, 0, out data));

            byte[] buf = new byte[10];
            // From offset 4 only 2 of the 3 bytes asked for exist. FileReadBytes fails with -106,
            // while FileReadUpToBytes returns the 2 bytes it could read.
            Assert.Equal(-106, FileIO.FileReadBytes(fn, 4, buf, 0, 3));
            Assert.Equal(2, FileIO.FileReadUpToBytes(fn, 4, buf, 0, 3));
            // A missing file gives -105 and a null array, and FileLen reports 0 for it.
            Assert.Equal(-105, FileIO.FileReadBytes(PathOf("missing"), out data));
            Assert.Null(data);
            Assert.Equal(0, FileIO.FileLen(PathOf("missing")));

            string doubles = PathOf("d.bin");
            // Doubles are written as the 8-byte values that BinaryReader.ReadDouble reads back,
            // and the return value is the number of values written.
            Assert.Equal(2, FileIO.FileWriteDoubles(doubles, new[] { 1.5, -2.0 }));
            using (var reader = new BinaryReader(File.OpenRead(doubles)))
                Assert.Equal(new[] { 1.5, -2.0 }, new[] { reader.ReadDouble(), reader.ReadDouble() });

            string text = PathOf("t.txt");
            // true adds a CRLF after the text and false adds nothing, so the file holds one, a
            // CRLF, then two.
            FileIO.FileAppendString(text, "one", true);
            FileIO.FileAppendString(text, "two", false);
            Assert.Equal("one\r\ntwo", File.ReadAllText(text));
            Assert.True(FileIO.IsASCIIFile(text));
            DateTime written;
            // 0 means success, and the date matches the file's last write time.
            Assert.Equal(0, FileIO.FileModifiedDate(text, out written));
            Assert.Equal(File.GetLastWriteTime(text), written);
            // A missing file, a file with a zero byte and a file with a byte above 127 (here 200)
            // are all reported as not ASCII.
            Assert.False(FileIO.IsASCIIFile(fn.Replace("data", "none")));
            File.WriteAllBytes(fn, new byte[] { 65, 0, 66 });
            Assert.False(FileIO.IsASCIIFile(fn));
            File.WriteAllBytes(fn, new byte[] { 65, 200 });
            Assert.False(FileIO.IsASCIIFile(fn));
        }

        [Fact]
        public void SplitsFilesIntoLinesAndLinesIntoTokens()
        {
            string fn = PathOf("lines.txt");
            File.WriteAllText(fn, "one\r\ntwo\nthree\n");
            string[] lines = FileIO.SplitFileByLine(fn);
            // Both CRLF and LF end a line, and the expected array ends with two single-space
            // entries after three.
            Assert.Equal(new[] { "one", "two", "three", " ", " " }, lines);
            Assert.Null(FileIO.SplitFileByLine(PathOf("missing")));

            // Spaces, commas and = separate tokens. With quoting on, a quoted run stays one token
            // without its quotes, and an unclosed quote runs to the end of the line.
            Assert.Equal(new[] { "a", "b", "c d", "e" }, FileIO.SplitLineIntoTokens(" a, b=\"c d\" e ", true));
            Assert.Equal(new[] { "x", "open end" }, FileIO.SplitLineIntoTokens("x \"open end", true));
            // With quoting off, quote characters are ordinary text and the space splits the quoted
            // run.
            Assert.Equal(new[] { "\"c", "d\"" }, FileIO.SplitLineIntoTokens("\"c d\"", false));
            Assert.Null(FileIO.SplitLineIntoTokens(null, true));
        }

        [Fact]
        public void ReadsAsciiHexFilesWithTheirErrorCodes()
        {
            string fn = PathOf("data.hex");
            // The // line is skipped and #ASCII marks the file as hex text. Values are
            // space-separated pairs and the blank line adds nothing, which gives 4 bytes.
            File.WriteAllText(fn, "// header\r\n#ASCII\r\n01 02 ff\r\n\r\n10\r\n");
            byte[] data;
            Assert.Equal(0, FileIO.ReadHexFile(fn, 0, 100, out data));
            Assert.Equal(new byte[] { 1, 2, 0xFF, 0x10 }, data);
            // Offset 1 and length 2 select the second and third bytes, 02 and FF.
            Assert.Equal(0, FileIO.ReadHexFile(fn, 1, 2, out data));
            Assert.Equal(new byte[] { 2, 0xFF }, data);
            int len = 0;
            bool isAscii = false;
            Assert.Equal(0, FileIO.HexFileLen(fn, ref len, ref isAscii));
            Assert.Equal(4, len);
            Assert.True(isAscii);

            string text = null;
            bool truncated = false;
            int bytes = 0;
            // With hex on and a limit of 3 values, three of the four bytes are formatted with an h
            // suffix, truncated is set and bytes is 3. In decimal with a limit of 10, all four
            // bytes appear as 1 2 255 16.
            Assert.Equal(0, FileIO.FormatHexDataFromFile(fn, true, 3, 0, 100, ref text, ref truncated, ref bytes));
            Assert.Equal("01h 02h FFh ", text);
            Assert.True(truncated);
            Assert.Equal(3, bytes);
            Assert.Equal(0, FileIO.FormatHexDataFromFile(fn, false, 10, 0, 100, ref text, ref truncated, ref bytes));
            Assert.Equal("1 2 255 16 ", text);
            Assert.Equal(4, bytes);

            File.WriteAllText(fn, "#ASCII\r\n01 zz\r\n");
            Assert.Equal(-305, FileIO.ReadHexFile(fn, 0, 100, out data));
            Assert.Contains("at line 2:\nInvalid hex value: zz", ERR.m_errorMsg);
            // The three-digit hex value 100 does not fit in a byte, so the reader and HexFileLen
            // both return -192.
            File.WriteAllText(fn, "#ASCII\r\n100\r\n");
            Assert.Equal(-192, FileIO.ReadHexFile(fn, 0, 100, out data));
            Assert.Equal(-192, FileIO.HexFileLen(fn, ref len, ref isAscii));
            Assert.Equal(-105, FileIO.ReadHexFile(PathOf("missing"), 0, 1, out data));
            // A missing file gives -105 and leaves the text empty.
            Assert.Equal(-105, FileIO.FormatHexDataFromFile(PathOf("missing"), true, 3, 0, 1, ref text, ref truncated, ref bytes));
            Assert.Equal("", text);

            // Without #ASCII the file is read as binary bytes.
            File.WriteAllBytes(fn, new byte[] { 9, 8, 7, 6 });
            // Binary content is read as raw bytes: offset 1 and length 2 give 8 and 7, and
            // HexFileLen reports 4 bytes with isAscii false.
            Assert.Equal(0, FileIO.ReadHexFile(fn, 1, 2, out data));
            Assert.Equal(new byte[] { 8, 7 }, data);
            Assert.Equal(0, FileIO.HexFileLen(fn, ref len, ref isAscii));
            Assert.Equal(4, len);
            Assert.False(isAscii);
        }

        [Fact]
        public void WritesMifFiles()
        {
            string fn = PathOf("rom.mif");
            // Width 8 gives two hex digits per word and depth 2 gives two content lines, so the
            // third value 0x1 is not written. Each content line holds a hex address, a colon and
            // the data.
            Assert.Equal(0, FileIO.FileWriteMIF(fn, 8, 2, new uint[] { 0xA, 0xFF, 0x1 }));
            Assert.Equal("DEPTH = 2;\r\nWIDTH = 8;\r\nADDRESS_RADIX = HEX;\r\nDATA_RADIX = HEX;\r\nCONTENT\r\nBEGIN\r\n000:0A;\r\n001:FF;\r\nEND;\r\n",
                File.ReadAllText(fn));
            // A width of 12 bits gives three hex digits, ABC.
            Assert.Equal(0, FileIO.FileWriteMIF(fn, 12, 1, new ulong[] { 0xABC }));
            Assert.Contains("0000:ABC;\r\nEND;", File.ReadAllText(fn));
            // A depth of 4 with only one value fails with -108.
            Assert.Equal(-108, FileIO.FileWriteMIF(fn, 8, 4, new uint[] { 1 }));
        }

        [Fact]
        public void PathTempCopyAndDeleteHelpers()
        {
            // GetDir returns the directory with a trailing separator, unlike SafeGetDirectoryName
            // below.
            Assert.Equal(m_dir + "/", FileIO.GetDir(PathOf("a.txt")));
            Assert.Equal(PathOf("a.bin"), FileIO.ReplaceExt(PathOf("a.txt"), ".bin"));
            Assert.Equal("a.bin", FileIO.SetFileExtension("a.txt", ".bin"));
            Assert.Equal(m_dir, FileIO.SafeGetDirectoryName(PathOf("a.txt")));
            // TempFileWithExt only builds a name inside TempDir with the given extension; it does
            // not create the file.
            string temp = FileIO.TempFileWithExt(".dat");
            Assert.StartsWith(FileIO.TempDir(), temp);
            Assert.EndsWith(".dat", temp);
            Assert.False(File.Exists(temp));
            Assert.EndsWith(".txt", FileIO.TempFile());

            string src = PathOf("src.txt"), dst = PathOf("dst.txt");
            File.WriteAllText(src, "x");
            Assert.Equal(0, FileIO.Copy(src, dst));
            Assert.Equal("x", File.ReadAllText(dst));
            // Copying onto an existing file fails with -1. A missing source returns 0 and creates
            // nothing.
            Assert.Equal(-1, FileIO.Copy(src, dst));
            Assert.Equal(0, FileIO.Copy(PathOf("missing"), PathOf("other")));
            Assert.False(File.Exists(PathOf("other")));
            Assert.Equal(0, FileIO.Delete(dst));
            Assert.False(File.Exists(dst));
            // Deleting a file that is already gone still returns 0.
            Assert.Equal(0, FileIO.Delete(dst));
        }

        /// <summary>
        /// Finds the file name box of a file dialog: a plain ComboBox placed directly on the dialog
        /// whose text does not end in Files, which tells it apart from the file type list.
        /// </summary>
        static ComboBox FileNameBox(Form dialog)
        {
            return Ui.All(dialog).OfType<ComboBox>().First(c => c.Parent == dialog && c.GetType() == typeof(ComboBox) && !c.Text.EndsWith("Files"));
        }

        [Fact]
        public void BrowseDialogsReturnTheChosenFile()
        {
            string saveFn = "";
            bool saved = Ui.Answer(() => FileIO.BrowseSaveFile(PathOf("first.txt"), ".txt", ref saveFn, "txt"), f =>
            {
                // The name is typed without an extension, and the saved name gets the default .txt
                // added.
                FileNameBox(f).Text = PathOf("chosen");
                Ui.Click(f, "Save");
            });
            Assert.True(saved);
            Assert.Equal(PathOf("chosen.txt"), saveFn);

            File.WriteAllText(PathOf("exists.txt"), "x");
            string openFn = "";
            // Browsing from an existing file and clicking Open returns that same file.
            bool opened = Ui.Answer(() => FileIO.BrowseOpenFile(PathOf("exists.txt"), true, ref openFn, "txt"), f => Ui.Click(f, "Open"));
            Assert.True(opened);
            Assert.Equal(PathOf("exists.txt"), openFn);

            // Cancel makes the browse call return false.
            bool cancelled = Ui.Answer(() => FileIO.BrowseOpenFile("", true, ref openFn), f => Ui.Click(f, "Cancel"));
            Assert.False(cancelled);
        }

        [Fact]
        public void MarshalledArgumentsParseBack()
        {
            byte[] data;
            // MarshalArgs packs the values, with their types, into one byte array. ParseArgs
            // unpacks them into ref variables of the same types in the same order.
            Assert.Equal(0, MyMarshal.MarshalArgs(out data, 5, "hi", 2.5, new[] { 1, 2 }, new byte[] { 9 }, true));
            int i = 0; string s = ""; double d = 0; int[] ints = new int[0]; byte[] bytes = new byte[0]; bool b = false;
            Assert.Equal(0, MyMarshal.ParseArgs(data, ref i, ref s, ref d, ref ints, ref bytes, ref b));
            Assert.Equal(5, i);
            Assert.Equal("hi", s);
            Assert.Equal(2.5, d);
            Assert.Equal(new[] { 1, 2 }, ints);
            Assert.Equal(new byte[] { 9 }, bytes);
            Assert.True(b);

            // ParseArrayArgs takes the types of the elements already in back as templates for the
            // values it reads, including the nested object array.
            object[] args = { (short)-3, (ushort)4, 'c', 1.5f, 7L, new[] { "a", "b" }, new object[] { 1, "x" } };
            Assert.Equal(0, MyMarshal.MarshalArgs(out data, args));
            object[] back = { (short)0, (ushort)0, ' ', 0f, 0L, new string[0], new object[0] };
            Assert.Equal(0, MyMarshal.ParseArrayArgs(data, ref back));
            Assert.Equal(args.Take(6), back.Take(6));
            Assert.Equal(new object[] { 1, "x" }, (object[])back[6]);

            // An object[] of ints followed by more arguments, and later strings longer than the first.
            Assert.Equal(0, MyMarshal.MarshalArgs(out data, new object[] { 1, 2 }, new[] { "a", "longer" }, 3));
            back = new object[] { new object[0], new string[0], 0 };
            Assert.Equal(0, MyMarshal.ParseArrayArgs(data, ref back));
            Assert.Equal(new object[] { 1, 2 }, back[0]);
            Assert.Equal(new[] { "a", "longer" }, back[1]);
            Assert.Equal(3, back[2]);
        }

        [Fact]
        public void ParsingMarshalledArgumentsAllowsOnlyTheListedWidenings()
        {
            byte[] data;
            // Parsing accepts an int or a float into a double, and a double or an int into a
            // float.
            MyMarshal.MarshalArgs(out data, 7, 1.5f, 2.25, 3);
            double fromInt = 0, fromSingle = 0;
            float fromDouble = 0, fromInt2 = 0;
            Assert.Equal(0, MyMarshal.ParseArgs(data, ref fromInt, ref fromSingle, ref fromDouble, ref fromInt2));
            Assert.Equal(new[] { 7.0, 1.5 }, new[] { fromInt, fromSingle });
            Assert.Equal(new[] { 2.25f, 3f }, new[] { fromDouble, fromInt2 });

            MyMarshal.MarshalArgs(out data, "text");
            int wrong = 0;
            // A string read into an int and a double read into an int both fail with
            // ERR_ARGTYPE_MISMATCH. A decimal cannot be packed at all (-176), and an empty buffer
            // fails with ERR_FAIL.
            Assert.Equal(MyMarshal.ERR_ARGTYPE_MISMATCH, MyMarshal.ParseArgs(data, ref wrong));
            MyMarshal.MarshalArgs(out data, 1.5);
            Assert.Equal(MyMarshal.ERR_ARGTYPE_MISMATCH, MyMarshal.ParseArgs(data, ref wrong));
            Assert.Equal(-176, MyMarshal.MarshalArgs(out data, 1.5m));
            Assert.Equal(MyMarshal.ERR_FAIL, MyMarshal.ParseArgs(new byte[0], ref wrong));

            // With false, the bytes hold only the values and no type information: 258 = 0x0102 as
            // the little-endian int 2, 1, 0, 0, followed by the single byte 3.
            MyMarshal.MarshalArgsWT(out data, false, 258, (byte)3);
            Assert.Equal(new byte[] { 2, 1, 0, 0, 3 }, data);
        }

        [Fact]
        public void ParsesValuesFromStringsAndWritesThemBack()
        {
            object o = 0;
            // A trailing h marks hex, so 1Fh is 31. The current type of the target decides how the
            // text is parsed, so 70000 does not fit a short and 256 does not fit a byte, and both
            // give -192.
            Assert.Equal(0, MyMarshal.ParseObjectFromString("1Fh", ref o));
            Assert.Equal(31, o);
            o = (short)0;
            Assert.Equal(-192, MyMarshal.ParseObjectFromString("70000", ref o));
            o = (byte)0;
            Assert.Equal(-192, MyMarshal.ParseObjectFromString("256", ref o));
            o = false;
            // T reads as true for a bool target. abc into an int gives -172, and a DateTime target
            // is not supported and gives -176.
            Assert.Equal(0, MyMarshal.ParseObjectFromString("T", ref o));
            Assert.Equal(true, o);
            o = 0;
            Assert.Equal(-172, MyMarshal.ParseObjectFromString("abc", ref o));
            o = DateTime.Now;
            Assert.Equal(-176, MyMarshal.ParseObjectFromString("1", ref o));
            int kept = 9;
            // On failure, the value passed in is left unchanged.
            Assert.Equal(-172, MyMarshal.ParseValFromString("q", ref kept));
            Assert.Equal(9, kept);
            int[] list = new int[1];
            // The array is replaced by one sized to the values found, here three, with 2h read as
            // hex. A failing token leaves the previous array unchanged.
            MyMarshal.ParseValArrayFromString("1 2h 3", 10, ref list);
            Assert.Equal(new[] { 1, 2, 3 }, list);
            Assert.Equal(-172, MyMarshal.ParseValArrayFromString("4 x", 10, ref list));
            Assert.Equal(new[] { 1, 2, 3 }, list);
            object[] words = { new string[0] };
            Assert.Equal(0, MyMarshal.ParseObjectArrayFromString("a b", false, 10, ref words));
            Assert.Equal(new[] { "a", "b" }, words[0]);
            object[] parsed = { 0 };
            // Parsing into an int template stops at x with -172 and keeps the one value parsed
            // before it.
            Assert.Equal(-172, MyMarshal.ParseObjectArrayFromString("4 x 6", false, 10, ref parsed));
            Assert.Equal(new object[] { 4 }, parsed);

            object typed = (byte)0;
            // ParseStringAsType wraps a value that is too large for a byte: 300 - 256 = 44.
            Assert.Equal(0, MyMarshal.ParseStringAsType("300", ref typed));
            Assert.Equal((byte)44, typed);
            typed = new byte[0];
            // NULL gives an empty array, and 2 read into a bool gives true.
            Assert.Equal(0, MyMarshal.ParseStringAsType("NULL", ref typed));
            Assert.Empty((byte[])typed);
            typed = new int[0];
            Assert.Equal(0, MyMarshal.ParseStringAsType("1 2h", ref typed));
            Assert.Equal(new[] { 1, 2 }, typed);
            typed = false;
            Assert.Equal(0, MyMarshal.ParseStringAsType("2", ref typed));
            Assert.Equal(true, typed);
            typed = 0.0;
            Assert.Equal(MyMarshal.ERR_ARGTYPE_MISMATCH, MyMarshal.ParseStringAsType("x", ref typed));
            typed = DateTime.Now;
            Assert.Equal(MyMarshal.ERR_ARGTYPE_MISMATCH, MyMarshal.ParseStringAsType("1", ref typed));

            string[] lines = null;
            // Ten values go on each line, so 12 values give one line of 0 to 9 and one line of 10
            // 11. Strings are quoted, and a nested string array is flattened onto the same line.
            Assert.Equal(0, MyMarshal.WriteObjectToStringArray(Enumerable.Range(0, 12).ToArray(), ref lines));
            Assert.Equal(new[] { "0 1 2 3 4 5 6 7 8 9", "10 11" }, lines);
            MyMarshal.WriteObjectToStringArray(new object[] { 1, "a", new[] { "b", "c" } }, ref lines);
            Assert.Equal(new[] { "1 \"a\" \"b\" \"c\"" }, lines);
            Assert.Equal(-176, MyMarshal.WriteObjectToStringArray(1.5m, ref lines));
        }

        /// <summary>
        /// Marked Serializable because the nested object is transferred whole as a single value.
        /// </summary>
        [Serializable]
        class Settings
        {
            public int level;
            public string name;
        }

        [Fact]
        public void SettingsFilesWriteThenReadBack()
        {
            string fn = PathOf("settings.cfg");
            // true opens the file for writing. When the file is read back, the same transfers must
            // follow in the same order and with the same types.
            var cfg = new SerialCfg(fn, true);
            int level = 3;
            string name = "first";
            var nested = new Settings { level = 5, name = "n" };
            cfg.Xfer(ref level);
            cfg.XferTo(name);
            cfg.Xfer(ref nested);
            cfg.Close();
            Assert.False(cfg.m_error);

            cfg = new SerialCfg(fn, false);
            int level2 = 0;
            string name2 = null;
            Settings nested2 = null;
            cfg.Xfer(ref level2);
            cfg.XferFrom(ref name2);
            cfg.Xfer(ref nested2);
            Assert.False(cfg.m_error);
            // Reading past the last value sets m_error.
            cfg.XferFrom(ref level2);
            Assert.True(cfg.m_error);
            cfg.Close();
            Assert.Equal(new object[] { 3, "first", 5, "n" }, new object[] { level2, name2, nested2.level, nested2.name });
            // Opening a missing file for reading sets m_error straight away.
            Assert.True(new SerialCfg(PathOf("missing.cfg"), false).m_error);

            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (var fs = new FileStream(PathOf("io.cfg"), FileMode.Create))
            {
                double gain = 1.25;
                // ConfigIO writes the value when the flag is true and reads it back into the ref
                // variable when the flag is false, with the same formatter.
                Util.ConfigIO(fs, formatter, true, ref gain);
            }
            using (var fs = new FileStream(PathOf("io.cfg"), FileMode.Open))
            {
                double gain = 0;
                Util.ConfigIO(fs, formatter, false, ref gain);
                Assert.Equal(1.25, gain);
            }
        }
    }
}
