/*
 * Describes where the frames for one source come from and reads them into FrameData buffers. The
 * source can be a user frame slot, a test pattern, a BMP/JPG image, an in-memory payload or a raw
 * binary file. ParseFileType classifies the name. Init then stores the geometry, derives bits per
 * pixel and line length, and probes the disk for left/right stereo pairs and numbered image
 * sequences. BuildFrameFn turns a frame index and eye index into a concrete path using that state.
 * ReadFrame, called after a successful Init, dispatches on the flags to load one frame. Errors are
 * reported as negative codes through ERR.RErr.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelriTia {
   //----------------------------
   public class FrameFileInfo {
      public const int USER_FRAME_CNT = 4;
      /// <summary>
      /// Slots are addressed by names "USERFRAME0", "USERFRAME1", and so on, matched
      /// case-insensitively; a null slot means that frame has not been loaded and makes Init fail.
      /// </summary>
      public FrameData[] m_userFrames;
      public string m_fileNameIn = "";
      /// <summary>
      /// Number parsed from the trailing digits of the first file of a sequence; BuildFrameFn adds
      /// the frame index to it.
      /// </summary>
      public int m_firstIndex;
      public int m_frameCnt;
      public bool m_isStereoFn;
      public string m_dirName = "";
      public string m_fileNameNoExt = "";
      public string m_fileExt = "";
      /// <summary>
      /// Part of the name before the sequence digits; it falls back to m_fileNameNoExt when the
      /// name is not a sequence.
      /// </summary>
      public string m_fileBase = "";
      public bool m_isTestPat;
      public bool m_isImage;
      public bool m_isVideo;
      public bool m_isMultiFn;
      public bool m_isBinary;
      public bool m_isFrameBuf;
      public bool m_isDSC;
      public bool m_isDPX;
      public bool m_usesFile;
      public int m_videoFormat;
      public int m_X;
      public int m_Y;
      public int m_bitsPerPixel;
      public int m_lineInBytes;
      public bool m_stereoOK;
      public int m_stereoImX;
      public int m_stereoImY;
      public int m_frameBufInx;
      public byte[] m_payload;

      public DSCConfig m_dscConfig;

      // These are used when creating frames for output
      // Nothing to do with input file training
      public double m_rotDegPerFrame;
      public bool m_interlaced;
      public int m_dataType;
      public int m_bayerType;
      public int m_videoErr;
      public bool m_dscCompression;

      public bool m_CSICompressEnable;
      public int m_CSICompressBitsPerPixel;


      public FrameFileInfo() { }
      public FrameFileInfo(FrameData[] userFrames) {
         m_userFrames = userFrames;
      }

      public void InitOtherFields(double rotDegPerFrame, bool interlaced, int dataType, int bayerType, int videoErr,
         bool CSICompressEnable, int CSICompressBitsPerPixel) {
         m_rotDegPerFrame = rotDegPerFrame;
         m_interlaced = interlaced;
         m_dataType = dataType;
         m_bayerType = bayerType;
         m_videoErr = videoErr;
         m_CSICompressEnable = CSICompressEnable;
         m_CSICompressBitsPerPixel = CSICompressBitsPerPixel;
      }

      public int Init(ref int frameCnt, string fn, int videoFormat, int X, int Y, byte[] payload, DSCConfig dscConfig) {
         return Init(ref frameCnt, fn, false, 0, 0, videoFormat, X, Y, payload, dscConfig);
      }

      /// <summary>
      /// Sets only classification flags and name parts; the geometry is left to Init, which calls
      /// this first because all its branches depend on these flags.
      /// </summary>
      public void ParseFileType(string fn, bool cmdHasPayload) {
         m_fileNameIn = fn;
         m_fileExt = Path.GetExtension(fn);
         m_fileNameNoExt = Path.GetFileNameWithoutExtension(fn);
         m_dirName = "";

         string[] imageExts = { ".BMP", ".JPG", ".DSC", ".DPX" };
         string[] videoExts = {".MPEG", ".MPG", ".MP2", ".MP3", ".MP4",
                               ".M2V", ".WMV", ".FLV", ".F4V", ".MOV", ".MKV", ".AVI"};

         m_isBinary = cmdHasPayload;

         m_isTestPat = false;
         m_isFrameBuf = false;
         m_isImage = false;
         m_isVideo = false;
         m_isDSC = false;

         if (!m_isBinary) {
            m_isTestPat = FrameConvert.IsTestPatName(fn);
            m_isFrameBuf = fn.ToUpper().StartsWith("USERFRAME");
            m_isImage = imageExts.Contains(m_fileExt.ToUpper());
            m_isVideo = videoExts.Contains(m_fileExt.ToUpper());
            // Binary is the fallback, so any unrecognised name, for example "dump.raw", is treated
            // as a raw pixel file.
            m_isBinary = !m_isTestPat && !m_isFrameBuf && !m_isImage && !m_isVideo && !m_isDSC;
            m_isDSC = m_fileExt.ToUpper() == ".DSC";
            m_isDPX = m_fileExt.ToUpper() == ".DPX";
         }
         // A supplied payload means nothing is read from disk, even if the name has an image
         // extension.
         m_usesFile = (!cmdHasPayload) && (m_isImage || m_isVideo || m_isBinary);
         if (m_usesFile) {
            m_dirName = FileIO.GetDir(fn);
         }
      }


      public int Init(ref int frameCnt, string fn, bool stereoOK, int stereoImX, int stereoImY,
                      int videoFormat, int X, int Y, byte[] payload, DSCConfig dscConfig) {
         int err = 0;
         try {
            ParseFileType(fn, payload != null);

            m_frameCnt = frameCnt;
            m_videoFormat = videoFormat;
            m_X = X;
            m_Y = Y;
            m_stereoOK = stereoOK;
            m_stereoImX = stereoImX;
            m_stereoImY = stereoImY;
            m_payload = payload;
            m_dscConfig = dscConfig;
            // With DSC compression avgBytesPerPixel stays 0, so m_bitsPerPixel and m_lineInBytes
            // both come out 0.
            m_dscCompression = videoFormat == FrameConvert.DSC_COMPRESSED;

            double avgBytesPerPixel = 0;
            if (m_dscCompression) {
               if (dscConfig == null) return ERR.RErr(-1, "Error: null compression configuration ");
            } else {
               avgBytesPerPixel = FrameConvert.AvgBytesPerPixel(videoFormat);
               if (avgBytesPerPixel == 0)
                  return ERR.RErr(-1, "Error: unknown video format code " + videoFormat);
            }
            // Rounded to the nearest integer, for example 1.5 bytes per pixel gives 12 bits, and
            // X=1921 gives 2881.5+0.5, so 2882 bytes per line.
            m_bitsPerPixel = (int)((8.0 * avgBytesPerPixel) + 0.5);
            m_lineInBytes = (int)((X * avgBytesPerPixel) + 0.5);

            m_isStereoFn = false;
            m_isMultiFn = false;

            if (m_isFrameBuf) {     // user frames are named "userFrame0", "userFrame1", ...
               string fn2 = m_fileNameIn.ToUpper();
               bool found = false;
               if (m_userFrames != null) {
                  for (int i = 0; i < m_userFrames.Length; i++) {
                     // A slot is accepted only on an exact name match, so "USERFRAME01" matches no
                     // slot.
                     if (fn2 == "USERFRAME" + i) {
                        if (m_userFrames[i] == null) return ERR.RErr(-1, "Error: user frame " + m_fileNameIn + " has not been loaded.");
                        m_frameBufInx = i;
                        found = true;
                        break;
                     }
                  }
               }
               if (!found) return ERR.RErr(-1, "Invalid user frame reference " + m_fileNameIn);
            }
            else if (m_isVideo) {
               return ERR.RErr(-1, "Error: video file decoding is no longer supported.");
            } else if (m_usesFile) {
               if (!File.Exists(fn)) return ERR.RErr(-1, "Error: can't find file " + fn);

               // The stereo check runs first because it strips the trailing "L"; the sequence
               // check then sees "seq001" instead of "seq001L".
               if (!m_isBinary) {
                  err = CheckStereoFnFormat(stereoOK); // sets m_isStereoFn, m_fileNameNoExt     
                  if (err < 0) return err;
               }

               err = CheckMultiFnFormat(frameCnt); // sets m_isMultiFn, m_firstIndex
               if (err < 0) return err;
            }
         }
         catch {
            return ERR.RErr(-1, "Error: can't open file " + fn);
         }
         return 0;
      }

      /// <summary>
      /// For "viewL.bmp", when "viewR.bmp" also exists in the same directory, m_fileNameNoExt
      /// becomes "view", and BuildFrameFn appends L or R again.
      /// </summary>
      int CheckStereoFnFormat(bool stereoOK) {
         if (!stereoOK) return 0;             // not a stereo frame
         if (!m_fileNameNoExt.EndsWith("L")) return 0;
         string leftNoExt = m_fileNameNoExt.Substring(0, m_fileNameNoExt.Length - 1);
         if (!File.Exists(m_dirName + leftNoExt + "R" + m_fileExt)) return 0;
         // we have left/right file names
         m_isStereoFn = true;
         m_fileNameNoExt = leftNoExt;
         return 0;
      }

      /// <summary>
      /// Takes effect only when more than one frame is requested; otherwise m_fileBase is the full
      /// name and frames reuse the one file.
      /// </summary>
      int CheckMultiFnFormat(int frameCnt) {
         m_fileBase = m_fileNameNoExt;
         m_isMultiFn = false;
         if (frameCnt > 1) {   // could be an image sequence
            Regex reg = new Regex(@"0*[1-9][0-9]*"); // match a string of digits that is not all zeroes
            // Starting the search at the last character tests only whether the name ends in a
            // digit.
            MatchCollection matches = new Regex("[0-9]").Matches(m_fileNameNoExt, m_fileNameNoExt.Length - 1);
            if (matches.Count <= 0) return 0;                               // doesn't end in a digit
            matches = reg.Matches(m_fileNameNoExt);
            if (matches.Count <= 0) return 0;
            // The last match is used, so "cam2_shot0012" gives m_firstIndex 12 and base
            // "cam2_shot"; "img000" has no nonzero run and is not a sequence.
            GroupCollection groups = matches[matches.Count - 1].Groups;
            m_firstIndex = Convert.ToInt32(groups[0].Value);
            m_fileBase = m_fileNameNoExt.Substring(0, groups[0].Index);
            m_isMultiFn = true;

            // if the next frame's file doesn't exist, this isn't an image sequence
            if (!File.Exists(BuildFrameFn(1, 0))) {
               m_fileBase = m_fileNameNoExt;
               m_isMultiFn = false;
            }
         }
         return 0;
      }

      public string BuildFrameFn(int frameInx, int lrInx) {
         if (m_isVideo) return m_fileNameIn;  // trying to use actual input file name for SYSINFO log
         string leftRight = "";
         if (m_isStereoFn) leftRight = (lrInx == 0) ? "L" : "R";
         if (m_isMultiFn) {
            // this checks for zero-filled names
            string suffix = (m_firstIndex + frameInx).ToString() + leftRight + m_fileExt;
            string zeroes = "";
            // Tries 0 to 5 leading zeros, so with base "shot" and index 13 the names tried are
            // "shot13", "shot013", "shot0013", and so on.
            for (int i = 0; i < 6; i++) {
               string maybeName = m_dirName + m_fileBase + zeroes + suffix;
               if (File.Exists(maybeName)) return maybeName;
               zeroes += "0";
            }
            return m_dirName + m_fileBase + suffix;  // oh well
         }
         return m_dirName + m_fileNameNoExt + leftRight + m_fileExt;
      }

      /// <summary>
      /// Copies the configured geometry and format into a fresh frame; ReadFrame fills srcFileName
      /// and the pixels afterwards.
      /// </summary>
      public FrameData InitOutputFrame() {
         FrameData ff = new FrameData() {
            srcFileName = "", videoFormat = m_videoFormat,
            X = m_X, Y = m_Y, bitsPerPixel = m_bitsPerPixel, bytesPerLine = m_lineInBytes,
            interlaced = m_interlaced, dataType = m_dataType, CSICompressEnable = m_CSICompressEnable,
            CSICompressBitsPerPixel = m_CSICompressBitsPerPixel, bayerType = m_bayerType, videoErr = m_videoErr
         };
         return ff;
      }

      public int ReadFrame(int frameInx, int lrInx, bool validateDim, ref FrameData fd) {
         int err = 0;
         if (m_isFrameBuf) {
            // A user frame ignores frameInx and lrInx, so every read of it returns the same stored
            // frame.
            fd = new FrameData(m_userFrames[m_frameBufInx]);
            return 0;
         }

         fd = InitOutputFrame();
         string fileName = BuildFrameFn(frameInx, lrInx);
         fd.srcFileName = fileName;
         try {
            // DSC and DPX are tested before m_isImage because both extensions are also in the
            // image list.
            if (m_isDSC) {
               err = -1;
            } else if (m_isDPX) {
               return ERR.RErr(-1, "Error: DPX frames are only supported for DSC compression");
            } else if (m_isImage) {
               err = FrameConvert.ReadBMPOrJPG(fd, fileName);
            } else if (m_isVideo) {
               return ERR.RErr(-1, "Error: video file decoding is no longer supported");
            } else if (m_isTestPat) {
               // In stereo mode the test pattern is built twice as wide as one eye's image.
               if (m_stereoOK) {
                  fd.X = (2 * m_stereoImX);
                  fd.Y = m_stereoImY;
               }
               err = FrameConvert.BuildTestPatFrame(fd, fileName);
            } else if (m_isBinary) {
               err = GetBinaryImageData(m_payload, fd, fileName, validateDim);
            } else return ERR.RErr(-1, "ReadFrame: unknown frame type");
         }
         catch (Exception e) {
            // Out-of-memory gets its own code, -198, so callers can tell it apart from other build
            // failures.
            if (e is OutOfMemoryException) return ERR.RErr(-198, "Error: out of memory.");
            return ERR.RErr(-1, "ReadFrame: error building frame buffer");
         }

         return err;
      }

      /// <summary>
      /// The expected size is Y lines of bytesPerLine bytes. A file is read whole and is checked
      /// only for being too short. A payload is cut to the expected size when validateDim is set,
      /// or copied in full otherwise.
      /// </summary>
      public int GetBinaryImageData(byte[] payload, FrameData fd, string fileName, bool validateDim) {
         int preferedSz = fd.Y * fd.bytesPerLine;
         if (payload == null) {
            fd.srcFileName = fileName;
            if (FileIO.FileReadBytes(fileName, out fd.pixels) < 0) return ERR.RErr(-104, "Error reading image file: " + fileName);
            if (validateDim && fd.pixels.Length < preferedSz) return ERR.RErr(-106, "Error: file is too short for current timing configuration: " + fileName);
         } else {
            if (validateDim && preferedSz > payload.Length) return ERR.RErr(-177, "Error: payload data is too short for current timing configuration");
            if (!validateDim) preferedSz = payload.Length;
            fd.pixels = new byte[preferedSz];
            Array.Copy(payload, 0, fd.pixels, 0, preferedSz);
         }

         return 0;
      }
   }
}
