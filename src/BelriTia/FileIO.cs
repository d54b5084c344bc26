/*
 * Static helpers for file names, file dialogs, raw byte and double I/O, text and hex-file parsing,
 * and formatting byte lists for display. Most read and write methods open the file, do one
 * transfer and close it again. They return a count on success or a negative code: -105 for a
 * missing file, -106 for a short file, -107 for an I/O failure, -108 for a short MIF array, and
 * -104 when a hex read yields no data. ReadHexFile and HexFileLen first call ReadAsciiHexFile,
 * which is built on SplitFileByLine and SplitLineIntoTokens. When the file has no #ASCII marker
 * they fall back to the raw file length or FileReadBytes. Parse errors are left in ERR.m_errorCode
 * and ERR.m_errorMsg.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;

namespace BelriTia
{
    class FileIO
    {
        public static String ConfigDir()
        {
            // Takes the parent of the application's common app-data folder and appends a
            // backslash, so callers can add a file name directly.
            return Directory.GetParent(Application.CommonAppDataPath).FullName + "\\";
        }

        public static String AppDir()
        {
            return Application.StartupPath;
        }

        public static String TempDir()
        {
            return Path.GetTempPath();
        }

        public static String TempFile()
        {
            return TempFileWithExt(".txt");
        }

        public static String TempFileWithExt(String ext)
        {
            String dir;
            String fn;
            // A seed of its own, so that two calls within one clock tick get different names.
            Random r = new Random(Guid.NewGuid().GetHashCode());
            dir = Path.GetTempPath();
            // The name is only chosen, not created. An existing file with that name is deleted so
            // the caller gets a free name made of the temp path, tmp, a random non-negative number
            // and ext.
            fn = dir + "tmp" + r.Next().ToString() + ext;
            if (File.Exists(fn))
            {
                File.Delete(fn);
            }
            return fn;
        }

        //  Returns a directory name including the final backslash.
        //  If fn has no directory, returns an empty string.    
        public static String GetDir(String fn)
        {
            String dir = "";
            try
            {
                // GetFullPath resolves a relative name against the current directory, so a bare
                // name such as a.txt yields the working directory. dir stays empty only when one
                // of these calls throws, for example on an empty or invalid name.
                dir = Path.GetDirectoryName(Path.GetFullPath(fn));
            }
            catch
            {
            }
            if (dir != "")
            {
                // A root such as C:\ already ends with the separator, so it is not doubled.
                if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    dir = dir + Path.DirectorySeparatorChar.ToString();
                }
            }
            return dir;
        }
        /// <summary>
        /// newExt replaces everything from the last dot of the file name and must carry its own
        /// dot. For example, C:\x\a.bin with .txt gives C:\x\a.txt, while a.bin gives a.txt because
        /// its directory is empty. Any exception from the Path calls returns fn unchanged.
        /// </summary>
        public static String SetFileExtension(String fn, String newExt)
        {
            String dir;
            String fileNameOnly;
            try
            {
                dir = Path.GetDirectoryName(fn);
                fileNameOnly = Path.GetFileNameWithoutExtension(fn) + newExt;
                if (dir != "")
                {
                    fileNameOnly = dir + "\\" + fileNameOnly;
                }
                return fileNameOnly;
            }
            catch
            {
                return fn;
            }
        }
        /// <summary>
        /// Falls back to the application's startup folder when fn cannot be parsed as a path.
        /// </summary>
        public static String SafeGetDirectoryName(string fn)
        {
            try
            {
                return Path.GetDirectoryName(fn);
            }
            catch
            {
                return AppDir();
            }
        }
        //  Replaces the file extension but keeps the file in the same directory (or no directory)
        public static String ReplaceExt(String fn, String newExt)
        {
            // Unlike SetFileExtension, this takes the directory from GetDir, so a relative name
            // comes back as a full path ending in the separator.
            String dir = GetDir(fn);
            String name = Path.GetFileNameWithoutExtension(fn);
            return dir + name + newExt;
        }
        public static Boolean BrowseSaveFile(String initFile, String forceExt, ref String fn, params String[] ext)
        {
            // For ext = txt, csv the filter is TXT Files|*.txt|CSV Files|*.csv|All Files|*.*. All
            // Files always comes last, and with no extensions it is the only entry.
            String filter = "";
            if (ext != null)
            {
                for (Int32 i = 0; i < ext.Length; i++)
                {
                    if (i > 0)
                    {
                        filter += "|";
                    }
                    filter += ext[i].ToUpper() + " Files|*." + ext[i];
                }
            }
            if (filter != "")
            {
                filter += "|";
            }
            filter += "All Files|*.*";
            return BrowseSaveFile(initFile, filter, forceExt, ref fn);
        }
        public static Boolean BrowseSaveFile(String initFile, String filter, 
            String forceExt, ref String saveFn)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = filter;
            // Opens the dialog in initFile's folder with its bare name already filled in.
            dlg.InitialDirectory = GetDir(initFile);
            dlg.FileName = Path.GetFileName(initFile);
            DialogResult result = dlg.ShowDialog();
            if (result != DialogResult.OK)
            {
                return false;
            }
            saveFn = dlg.FileName;
            // EndsWith is case-sensitive, so with forceExt .txt a name typed as A.TXT becomes
            // A.TXT.txt. saveFn is assigned only after the user confirms.
            if (forceExt != null && forceExt != "" && !saveFn.EndsWith(forceExt))
            {
                saveFn = saveFn + forceExt;
            }
            return true;
        }

        public static Boolean BrowseOpenFile(String initFile, Boolean checkFileExists, ref String fn, params String[] ext)
        {
            // Builds the same filter string as the params overload of BrowseSaveFile.
            String filter = "";
            if (ext != null)
            {
                for (Int32 i = 0; i < ext.Length; i++)
                {
                    if (i > 0)
                    {
                        filter += "|";
                    }
                    filter += ext[i].ToUpper() + " Files|*." + ext[i];
                }
            }
            if (filter != "")
            {
                filter += "|";
            }
            filter += "All Files|*.*";
            return BrowseOpenFile(initFile, checkFileExists, filter, ref fn);
        }

        //  Boolean checkFileExists
        //  If True: Folder and files that don't exist ...
        //      OK btn => "Cannot find ..." and doesn't close form 
        //      Cancel btn => Closes form
        //  If False: Folder and files that don't exist ...
        //      OK btn: closes form, returns file name as given (not as typed)
        //      Cancel btn
        public static Boolean BrowseOpenFile(String initFile, Boolean checkFileExists, String filter, ref String fn)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = filter;
            dlg.CheckFileExists = checkFileExists;
            dlg.InitialDirectory = GetDir(initFile);
            try
            {
                // Path.GetFileName throws on names with invalid characters; in that case the
                // dialog opens with an empty name instead of failing.
                dlg.FileName = Path.GetFileName(initFile);
            }
            catch
            {
            }
            DialogResult result = dlg.ShowDialog();
            // On cancel fn keeps its previous value.
            if (result != DialogResult.OK)
            {
                return false;
            }
            fn = dlg.FileName;
            return true;
        }

	    //  Grants permission for anyone to r/w/modify any file in the directory
	    public static bool GrantFullAccess(string fullPath)
	    {
		    // Adds an allow rule granting full control to the World SID on top of the directory's
		    // existing ACL. ContainerInherit | ObjectInherit with NoPropagateInherit passes the
		    // rule to the folder's direct files and subfolders but no further down.
		    DirectoryInfo myPath = new DirectoryInfo(fullPath);
		    DirectorySecurity pathSecurity = myPath.GetAccessControl();
		    pathSecurity.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.NoPropagateInherit,
                AccessControlType.Allow));
			myPath.SetAccessControl(pathSecurity);
		    // True is returned whenever no exception occurs; failures from the access-control
		    // calls propagate to the caller.
		    return true;
	    }

        public static Int32 Delete(String fn)
        {
            return Delete(fn, true);
        }
        public static Int32 Delete(String fn, Boolean logErr)
        {
            try
            {
                // A missing file counts as success, so callers can delete without checking first.
                if (File.Exists(fn))
                {
                    File.Delete(fn);
                }
                return 0;
            }
            catch
            {
                if (logErr)
                {
                    ERR.RErr(-1, "Error: can't delete file " + fn);
                }
                return -1;
            }
        }
        public static Int32 Copy(String srcFn, String dstFn)
        {
            try
            {
                // A missing source returns 0 without copying anything. File.Copy does not
                // overwrite, so an existing dstFn ends in the catch and returns whatever ERR.RErr
                // gives for -1.
                if (File.Exists(srcFn))
                {
                    File.Copy(srcFn, dstFn);
                }
                return 0;
            }
            catch
            {
                return ERR.RErr(-1, "Error: can't copy file " + srcFn + "to " + dstFn);
            }
        }
        public static Int32 FileLen(String fn)
        {
            // Returns 0 both for a missing file and when FileInfo fails, so empty and unreadable
            // files look alike. The length is cast to Int32.
            if (!File.Exists(fn))
            {
                return 0;
            }
            FileInfo fi;
            try
            {
                fi = new FileInfo(fn);
                return (Int32)fi.Length;
            }
            catch
            {
            }
            return 0;
        }
        public static Int32 FileModifiedDate(String fn, out DateTime dt)
        {
            // The out parameter must be set on every path; on failure dt stays at the current time
            // and -1 is returned.
            dt = DateTime.Now;
            FileInfo fi = null;
            try
            {
                fi = new FileInfo(fn);
                dt = fi.LastWriteTime;
                return 0;
            }
            catch
            {
                return -1;
            }
        }
        //  Is this a text/ASCII file?
        //  All 0-127 are legal except ASCII 0 which is unlikely in a large, long file
        public static Boolean IsASCIIFile(String fn)
        {
            Int32 fileLen;
            Byte[] buf = new Byte[1000];
            Int32 byteCount;

            if (!File.Exists(fn))
            {
                return false;
            }
            fileLen = FileIO.FileLen(fn);
            // Walks the file in 1000-byte chunks, so a 2500-byte file is read as 1000, 1000 and
            // 500 bytes. An empty file skips the loop and counts as ASCII.
            for (byteCount = 0; byteCount < fileLen; byteCount += buf.Length)
            {
                Int32 readLen;
                Int32 bc;

                readLen = fileLen - byteCount;
                if (readLen > buf.Length)
                {
                    readLen = buf.Length;
                }
                bc = FileIO.FileReadUpToBytes(fn, byteCount, buf, 0, readLen);
                if (bc < 0)
                {
                    return false;
                }
                for (Int32 j = 0; j < readLen; j++)
                {
                    // Any byte of 128 or above, or a zero byte, marks the file as not text.
                    if (buf[j] >= 128 || (buf[j] == 0))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        public static int DebugWriteMatlabFile(string baseFn, double[] data)
        {
            return 0;
        }

        public static Int32 FileWriteDoubles(String fn, Double[] data, Int32 len)
        {
            return FileWriteDoubles(fn, 0, data, 0, len, FileMode.OpenOrCreate);
        }
        public static Int32 FileWriteDoubles(String fn, Double[] data)
        {
            Int32 len = (data == null) ? 0 : data.Length;
            return FileWriteDoubles(fn, 0, data, 0, len, FileMode.OpenOrCreate);
        }

        public static Int32 FileWriteDoubles(String fn, Double[] data, Int32 len, FileMode mode)
        {
            return FileWriteDoubles(fn, 0, data, 0, len, mode);
        }

        public static Int32 FileWriteDoubles(String fn, Int32 fileOffset, Double[] data, Int32 dataOffset, 
            Int32 len, FileMode mode)
        {
            FileStream fs = null;
            BinaryWriter bw = null;
            // An existing file is removed first unless appending, because OpenOrCreate would
            // otherwise keep old bytes past the end of the new data.
            if (File.Exists(fn) && mode != FileMode.Append)
            {
                File.Delete(fn);
            }
            try
            {
                fs = new FileStream(fn, mode, FileAccess.Write);
                // Append streams start at the end and ignore fileOffset.
                if (mode != FileMode.Append)
                {
                    fs.Position = fileOffset;
                }

                bw = new BinaryWriter(fs);
                // BinaryWriter writes each double as 8 bytes. The elements data[dataOffset]
                // through data[dataOffset + len - 1] must exist; otherwise the exception lands in
                // the catch and -107 is returned.
                for (Int32 i = 0; i < len; i++)
                {
                    bw.Write(data[i + dataOffset]);
                }
            }
            catch
            {
                return -107;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (bw != null)
                {
                    bw.Close();
                }
            }

            // Returns the number of doubles written, not bytes.
            return len;
        }
        //  Returns number of bytes read
        public static Int32 FileReadBytes(String fn, out Byte[] data)
        {
            return FileReadBytes(fn, 0, 0, out data);
        }

        //  maxLen <= 0 => no limit on size of data read
        public static Int32 FileReadBytes(String fn, Int32 fileOffset, Int32 maxLen, out Byte[] data)
        {
            Int32 len;
            Int32 byteCount;

            data = null;
            if (!File.Exists(fn))
            {
                return -105;
            }
            // Example: a 100-byte file with fileOffset 10 and maxLen 20 caps len at 30, then
            // subtracts the offset to read 20 bytes from position 10. With maxLen 0 it reads the
            // remaining 90.
            len = FileLen(fn);
            if (maxLen > 0)
            {
                if ((len > (fileOffset + maxLen)))
                {
                    len = fileOffset + maxLen;
                }
            }
            len -= fileOffset;
            // An offset at or past the end, or an empty file, returns 0 and leaves data null.
            if (len > 0)
            {
                data = new Byte[len];
                byteCount = FileReadBytes(fn, fileOffset, data, 0, len);
                return byteCount;
            }
            else
            {
                return 0;
            }
        }

        //  Returns number of bytes read
        public static Int32 FileReadBytes(String fn, Byte[] data, Int32 len)
        {
            return FileReadBytes(fn, 0, data, 0, len);
        }

        //	Reads exactly len bytes
        public static Int32 FileReadBytes(String fn, Int32 fileOffset, Byte[] data, Int32 dataOffset, Int32 len)
        {
            return FileReadBytesHelper(fn, fileOffset, data, dataOffset, len, true);
        }

        //  Reads up to len bytes
        public static Int32 FileReadUpToBytes(String fn, Byte[] data, Int32 maxLen)
        {
            return FileReadUpToBytes(fn, 0, data, 0, maxLen);
        }

        //  Reads up to len bytes
        public static Int32 FileReadUpToBytes(String fn, Int32 fileOffset, Byte[] data, Int32 dataOffset, Int32 maxLen)
        {
            return FileReadBytesHelper(fn, fileOffset, data, dataOffset, maxLen, false);
        }

        private static Int32 FileReadBytesHelper(String fn, Int32 fileOffset, Byte[] data, Int32 dataOffset, Int32 len, Boolean exact)
        {
            FileStream fs = null;
            BinaryReader br = null;
            Int32 bytesRead = 0;
            if (!File.Exists(fn))
            {
                return -105;
            }
            try
            {
                fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
                // && binds tighter than ||. An exact read needs the file to hold fileOffset + len
                // bytes, while an up-to read only needs fileOffset to be inside the file or at its
                // end.
                if (exact && (fs.Length < (fileOffset + len)) || !exact && (fs.Length < fileOffset))
                {
                    // This early return still runs the finally block, so the stream is closed.
                    return ERR.RErr(-106, "Unexpected end of file while reading " + fn);
                }
                fs.Position = fileOffset;
                br = new BinaryReader(fs);
                // Read may return fewer than len bytes near the end of the file; for exact reads
                // that shortfall becomes -107 below.
                bytesRead = br.Read(data, dataOffset, len);
            }
            catch
            {
                return -107;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (br != null)
                {
                    br.Close();
                }
            }
            if (exact && (bytesRead != len))
            {
                return -107;
            }
            else
            {
                return bytesRead;
            }
        }

        private static Int32 FileWriteMIFHeader<T>(String fn, Int32 width, Int32 depth, T[] data)
        {
            if (data.Length < depth)
            {
                return -108;
            }
            // Every later line is appended, so an old file is removed first. Each FileAppendString
            // call opens and closes the file again.
            if (File.Exists(fn))
            {
                File.Delete(fn);
            }
            // The header lines are DEPTH, WIDTH, the two radix lines, CONTENT and BEGIN, in that
            // order. The first append that fails stops the write, and its code is returned.
            Int32 err = FileIO.FileAppendString(fn, "DEPTH = " + depth.ToString() + ";", true);
            if (err < 0)
            {
                return err;
            }
            err = FileIO.FileAppendString(fn, "WIDTH = " + width.ToString() + ";", true);
            if (err < 0)
            {
                return err;
            }
            err = FileIO.FileAppendString(fn, "ADDRESS_RADIX = HEX;", true);
            if (err < 0)
            {
                return err;
            }
            err = FileIO.FileAppendString(fn, "DATA_RADIX = HEX;", true);
            if (err < 0)
            {
                return err;
            }
            err = FileIO.FileAppendString(fn, "CONTENT", true);
            if (err < 0)
            {
                return err;
            }
            err = FileIO.FileAppendString(fn, "BEGIN", true);
            if (err < 0)
            {
                return err;
            }
            return 0;
        }

        public static Int32 FileWriteMIF(String fn, Int32 width, Int32 depth, UInt32[] data)
        {
            Int32 err = FileWriteMIFHeader<UInt32>(fn, width, depth, data);
            if (err < 0)
            {
                return err;
            }
            // Uses one hex digit for every started 4 bits of width: width 12 gives X3 and width 32
            // gives X8. Example line for i = 10 and value 0xABC at width 12: 00A:ABC;. The digit
            // counts are minimums, so addresses above 0xFFF and wider values print with more
            // digits.
            String format = "X" + ((width + 3) / 4).ToString();
            for (Int32 i = 0; i < depth; i += 1)
            {
                String line = i.ToString("X3") + ":" +
                    data[i].ToString(format) + ";";
                err = FileIO.FileAppendString(fn, line, true);
                if (err < 0)
                {
                    return err;
                }
            }
            err = FileIO.FileAppendString(fn, "END;", true);
            if (err < 0)
            {
                return err;
            }
            return 0;
        }
        public static Int32 FileWriteMIF(String fn, Int32 width, Int32 depth, UInt64[] data)
        {
            Int32 err = FileWriteMIFHeader<UInt64>(fn, width, depth, data);
            if (err < 0)
            {
                return err;
            }
            String format = "X" + ((width + 3) / 4).ToString();
            for (Int32 i = 0; i < depth; i += 1)
            {
                // Same line layout as the UInt32 version, except that addresses are padded to four
                // hex digits.
                String line = i.ToString("X4") + ":" +
                    data[i].ToString(format) + ";";
                err = FileIO.FileAppendString(fn, line, true);
                if (err < 0)
                {
                    return err;
                }
            }
            err = FileIO.FileAppendString(fn, "END;", true);
            if (err < 0)
            {
                return err;
            }
            return 0;
        }
        public static Int32 FileAppendString(String fn, String data, Boolean newLine)
        {
            if (newLine)
            {
                // Lines end in CR LF, and Encoding.ASCII turns any character above 127 into a
                // question mark.
                data += "\r\n";
            }
            Byte[] dataBytes = System.Text.Encoding.ASCII.GetBytes(data);
            return FileIO.FileAppendBytes(fn, dataBytes, dataBytes.Length);
        }

        public static Int32 FileAppendBytes(String fn, Byte[] data)
        {
            return FileIO.FileWriteBytes(fn, 0, data, 0, data.Length, FileMode.Append);
        }
        public static Int32 FileAppendBytes(String fn, Byte[] data, Int32 len)
        {
            return FileIO.FileWriteBytes(fn, 0, data, 0, len, FileMode.Append);
        }
        public static Int32 FileWriteBytes(String fn, Byte[] data, Int32 len)
        {
            return FileWriteBytes(fn, 0, data, 0, len, FileMode.Create);
        }
        public static Int32 FileWriteBytes(String fn, Byte[] data)
        {
            return FileWriteBytes(fn, 0, data, 0, data.Length, FileMode.Create);
        }

        public static Int32 FileWriteBytes(String fn, Byte[] data, Int32 len, FileMode mode)
        {
            return FileWriteBytes(fn, 0, data, 0, len, mode);
        }

        public static Int32 FileWriteBytes(String fn, Int32 fileOffset, Byte[] data, Int32 dataOffset, 
            Int32 len, FileMode mode)
        {
            FileStream fs = null;
            BinaryWriter bw = null;
            try
            {
                // Create truncates an existing file. Open and OpenOrCreate keep the bytes outside
                // the written range, and Append ignores fileOffset.
                fs = new FileStream(fn, mode, FileAccess.Write);
                if (mode != FileMode.Append)
                {
                    fs.Position = fileOffset;
                }

                bw = new BinaryWriter(fs);
                bw.Write(data, dataOffset, len);
            }
            catch
            {
                return -107;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (bw != null)
                {
                    bw.Close();
                }
            }
            // Returns the requested len on success and -107 on any exception.
            return len;
        }
        public static String[] SplitFileByLine(String FileName)
        {
            System.IO.StreamReader sr = null;
            if (!File.Exists(FileName))
            {
                return null;
            }
            try
            {
                sr = new StreamReader(FileName);
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                int count;
                // Reads the whole file in 32K-character blocks into one StringBuilder before
                // splitting it.
                for (char[] buf = new char[32 * 1024]; 
                    (count = sr.ReadBlock(buf, 0, buf.Length)) > 0; 
                    buf = new char[buf.Length])
                {
                    sb.Append(buf, 0, count);
                }
                // CR LF becomes LF so the split on '\n' works; a lone CR stays inside its line.
                sb = sb.Replace("\r\n", "\n");
                sb.Append(" \n "); //  Add an extra newline in case last line is missing termination (needed for Xilinx files)
                // Because of the padding, the array always has extra trailing entries. For
                // example, a\r\nb gives a, then b followed by a space, then a single space.
                // Entries made only of blanks yield no tokens in SplitLineIntoTokens.
                return sb.ToString().Split('\n');
            }
            catch (Exception)
            {
                // Returns null for any read error, and also for a missing file.
                return null;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
        }

	    public static String[] SplitLineIntoTokens(String line, Boolean allowQuotedTokens)
	    {
		    // The default separators are space, comma, tab, equals and NUL.
		    Char[] sep = new Char[5] {' ', ',', '\t', '=', '\x0000'};
		    return SplitLineIntoTokens(line, sep, allowQuotedTokens);
	    }

	    public static String[] SplitLineIntoTokens(String line, Char[] separators, Boolean allowQuotedTokens)
	    {
		    String[] split;  
		    List<String> tokens = new List<string>();
		    if (line == null)
		    {
			    return null;
		    }
		    line = line.Trim();
		    if (!allowQuotedTokens)
		    {
			    // Runs of separators collapse, so no empty tokens are returned on this path.
			    split = line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
			    return split;
		    }

		    tokens.Clear();
		    // Starting at tok, text before the next quote is split on the separators, and text up
		    // to the matching quote becomes one token kept as is; tok then moves past the closing
		    // quote. Example: a "b c" d gives a, b c and d. A pair of quotes with nothing between
		    // gives an empty token, and an unmatched quote takes the rest of the line.
		    for (Int32 tok = 0; true; )
		    {
			    Int32 found1;
			    Int32 found2;
			    String s;
			    found1 = line.IndexOf('\"', tok); //  Unquoted string before quotes
			    if (found1 >= 0)
			    {
				    s = line.Substring(tok, found1 - tok);
				    split = s.Split(separators, StringSplitOptions.RemoveEmptyEntries);
				    for (Int32 i = 0; i < split.Length; i++)
				    {
					    tokens.Add(split[i]);
				    }
			    }
			    else //  Rest of line when no quotes
			    {
				    s = line.Substring(tok);
				    split = s.Split(separators, StringSplitOptions.RemoveEmptyEntries);
				    for (Int32 i = 0; i < split.Length; i++)
				    {
					    tokens.Add(split[i]);
				    }
				    break;
			    }
			    found2 = line.IndexOf('\"', found1 + 1); //  Quoted string
			    if (found2 >= 0) //  End of quote found
			    {
				    s = line.Substring(found1 + 1, found2 - found1 - 1);
				    tokens.Add(s);
			    }
			    else //  No ending quote found
			    {
				    s = line.Substring(found1 + 1);
				    tokens.Add(s);
				    break;
			    }
			    tok = found2 + 1;
		    }
		    split = tokens.ToArray();
		    return split;
	    }

        public static Int32 ReadAsciiHexFile(String hexFn, ref Boolean isAscii, ref Byte[] data, ref Int32 dataLen)
        {
            Int32 pos = 0;
            Int32 hexVal = 0;
            String[] lines;
            String[] tokens = null;
            isAscii = false;

            // A missing or unreadable file returns 0 with isAscii false and data untouched, so
            // callers treat it as binary.
            lines = FileIO.SplitFileByLine(hexFn);
            if (lines == null)
            {
                return 0;
            }
            for (Int32 l = 0; l < lines.Length; l++)
            {
                String lineNumStr = String.Format("Error parsing file {0} at line {1}:", hexFn, (l + 1).ToString());
                String lineStr = String.Format("\"{0}\"", lines[l]);
                tokens = FileIO.SplitLineIntoTokens(lines[l], true);
                // Blank lines, and lines whose first token starts with //, are skipped.
                if (tokens.Length == 0 || tokens[0].StartsWith("//"))
                {
                    continue;
                }
                // #ASCII switches to text mode and restarts a 100000-byte buffer. Lines before it,
                // and any other tokens on the #ASCII line itself, are ignored, and a second marker
                // throws away the bytes read so far.
                if (tokens[0] == ("#ASCII"))
                {
                    isAscii = true;
                    pos = 0;
                    data = new Byte[100000];
                }
                else if (isAscii)
                {
                    for (Int32 t = 0; t < tokens.Length; t++)
                    {
                        // The buffer doubles when full, so input size is limited only by memory.
                        if (pos == data.Length)
                        {
                            Array.Resize(ref data, 2 * data.Length);
                        }
                        // Each token must parse as hex and fit in one byte (0 to FF). The first
                        // bad token stores a message with the line number and the line text in ERR
                        // and returns -305 or -192.
                        if (!Util.ParseHexInt(tokens[t], ref hexVal))
                        {
                            ERR.m_errorMsg = lineNumStr + String.Format("\nInvalid hex value: {0}\n", tokens[t]) + lineStr;
                            ERR.m_errorCode = -305;
                            return ERR.m_errorCode;
                        }
                        if (hexVal < 0 || hexVal > 0xff)
                        {
                            ERR.m_errorMsg = lineNumStr + String.Format("\nHex value out of range: {0}\n", tokens[t]) + lineStr;
                            ERR.m_errorCode = -192;
                            return ERR.m_errorCode;
                        }
                        data[pos++] = (Byte)hexVal;
                    } //  tokens
                }
            } //  lines
            // Cuts the buffer to the bytes parsed. A file without #ASCII leaves pos at 0, so data
            // becomes an empty array.
            dataLen = pos;
            Array.Resize(ref data, dataLen);
            return 0;
        }

        public static Int32 HexFileLen(String fileName, ref Int32 len, ref Boolean isAscii)
        {
            Int32 dataLen = 0;
            Byte[] data = null;

            if (!File.Exists(fileName))
            {
                ERR.m_errorCode = -105;
                ERR.m_errorMsg = "File " + fileName + " does not exist";
                return ERR.m_errorCode;
            }
            // Parse errors can only come back once isAscii is true, and they are passed on as
            // ReadAsciiHexFile set them.
            if (ReadAsciiHexFile(fileName, ref isAscii, ref data, ref dataLen) < 0) //  Invalid hex file format
            {
                if (isAscii)
                {
                    return ERR.m_errorCode; //  Error has been set by called routine
                }
            }
            // A binary file reports its raw size, and a text file reports the number of parsed
            // bytes.
            if (!isAscii)
            {
                len = FileLen(fileName);
            }
            else
            {
                len = dataLen;
            }
            return 0;
        }

        public static Int32 ReadHexFile(String fileName, Int32 hexOffset, Int32 hexMaxLen, out Byte[] data)
        {
            Boolean isAscii = false;
            Int32 dataLen = 0;
            data = null;

            if (!File.Exists(fileName))
            {
                ERR.m_errorCode = -105;
                ERR.m_errorMsg = "File " + fileName + " does not exist";
                return ERR.m_errorCode;
            }
            if (ReadAsciiHexFile(fileName, ref isAscii, ref data, ref dataLen) < 0) //  Invalid hex file format
            {
                if (isAscii)
                {
                    return ERR.m_errorCode; //  Error has been set by called routine
                }
            }
            if (!isAscii)
            {
                // Binary path: hexMaxLen of 0 or less means no limit, and an offset at or past the
                // end leaves data null.
                Int32 bytes = FileReadBytes(fileName, hexOffset, hexMaxLen, out data);
                if (bytes < 0)
                {
                    ERR.m_errorCode = bytes;
                    ERR.m_errorMsg = "Can't read file " + fileName;
                    return bytes;
                }
            }
            else
            {
                // Text path: the window is cut out of the parsed bytes. hexMaxLen is added
                // straight to the offset here, so unlike on the binary path it does not mean no
                // limit when it is 0 or less.
                hexOffset = hexOffset.Clip(0, data.Length - 1);
                Int32 hexLast = hexOffset + hexMaxLen;
                hexLast = hexLast.Min(data.Length);
                if (hexLast >= hexOffset)
                {
                    Byte[] hexData = new Byte[hexLast - hexOffset];
                    Array.Copy(data, hexOffset, hexData, 0, hexLast - hexOffset);
                    data = hexData;
                }
                else
                {
                    data = new Byte[0];
                }
            }
            // For example, a binary file that is empty or shorter than hexOffset ends here with
            // -104.
            if (data == null)
            {
                ERR.m_errorCode = -104;
                ERR.m_errorMsg = "Cant'read file " + fileName;
                return ERR.m_errorCode;
            }
            return 0;
        }

        public static String FormatIntListData(Int32[] data, Boolean hex, Int32 maxDataLen, 
            Int32 maxHexDigits, ref Boolean truncated)
        {
            truncated = false;
            if (data == null)
            {
                return "";
            }
            // Shows at most maxDataLen values, and truncated tells whether any were left out.
            // Example: {10, 255} in hex with maxHexDigits 2 gives "0Ah FFh " with a trailing
            // space. Negative values in hex print as 8-digit two's complement.
            Int32 displayLen = maxDataLen;
            if (data.Length < displayLen)
            {
                displayLen = data.Length;
            }
            StringBuilder text = new StringBuilder("");
            for (Int32 i = 0; i < displayLen; i++)
            {
                if (hex)
                {
                    text.Append(data[i].ToString("X" + maxHexDigits.ToString()) + "h ");
                }
                else
                {
                    text.Append(data[i].ToString() + " ");
                }
            }
            truncated = displayLen < data.Length;
            return text.ToString();
        }


        public static String FormatByteListData(Byte[] data, Boolean hex, Int32 maxDataLen, ref Boolean truncated)
        {
            truncated = false;
            if (data == null)
            {
                return "";
            }
            // Same scheme as FormatIntListData, with bytes in hex always shown as two digits.
            Int32 displayLen = maxDataLen;
            if (data.Length < displayLen)
            {
                displayLen = data.Length;
            }
            StringBuilder text = new StringBuilder("");
            for (Int32 i = 0; i < displayLen; i++)
            {
                if (hex)
                {
                    text.Append(data[i].ToString("X2") + "h ");
                }
                else
                {
                    text.Append(data[i].ToString() + " ");
                }
            }
            truncated = displayLen < data.Length;
            return text.ToString();
        }

        public static Int32 FormatHexDataFromFile(String fileName, Boolean hex, Int32 maxDisplayLen, 
            Int32 hexOffset, Int32 hexMaxLen, ref String text, ref Boolean truncated, ref Int32 bytes)
        {
            Byte[] data;
            Int32 err;
            err = ReadHexFile(fileName, hexOffset, hexMaxLen, out data);
            if (err < 0)
            {
                // All outputs are reset on error, so text from an earlier call is not shown.
                text = "";
                truncated = false;
                bytes = 0;
                return err;
            }
            text = FormatByteListData(data, hex, maxDisplayLen, ref truncated);
            // When the display was cut short, bytes is the number of values shown, not the number
            // read.
            if (truncated)
            {
                bytes = maxDisplayLen;
            }
            else
            {
                bytes = data.Length;
            }
            return 0;
        }
    }
}
