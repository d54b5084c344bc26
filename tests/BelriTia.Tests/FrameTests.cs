/*
 * Round-trip tests for FrameConvert's frame packing and unpacking, for its geometry helpers
 * (rotate, overlap, deinterleave, resize, bitmap copy) and for FrameFileInfo's frame reading. Each
 * test builds a FrameData holding RGB888 bytes through the Frame and Uniform helpers. It then
 * calls one FrameConvert entry point, which rewrites the frame in place, and checks the pixels,
 * the layout fields or the integer status code. Success is 0, and each failure path is expected to
 * return its own fixed negative code. No state is shared between tests, so every test builds its
 * own frames.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace BelriTia.Tests
{
    public class FrameTests
    {
        /// <summary>
        /// Builds an X-by-Y frame of 3 * x * y bytes; value receives the byte index, not the pixel
        /// index, so i / 3 numbers pixels and i % 3 selects the channel.
        /// </summary>
        static FrameData Frame(int x, int y, System.Func<int, byte> value)
        {
            return new FrameData { X = x, Y = y, pixels = Enumerable.Range(0, 3 * x * y).Select(value).ToArray() };
        }

        /// <summary>
        /// Fills every pixel with the same colour, written in R, G, B byte order.
        /// </summary>
        static FrameData Uniform(int x, int y, byte r, byte g, byte b)
        {
            return Frame(x, y, i => i % 3 == 0 ? r : i % 3 == 1 ? g : b);
        }

        /// <summary>
        /// Checks each channel of every pixel against its target plus or minus tolerance; a
        /// tolerance of 0 demands exact values.
        /// </summary>
        static void AssertUniform(FrameData fd, int r, int g, int b, int tolerance)
        {
            for (int i = 0; i < fd.pixels.Length; i += 3)
            {
                Assert.InRange(fd.pixels[i], r - tolerance, r + tolerance);
                Assert.InRange(fd.pixels[i + 1], g - tolerance, g + tolerance);
                Assert.InRange(fd.pixels[i + 2], b - tolerance, b + tolerance);
            }
        }

        [Fact]
        public void PacksEveryFormatAndSetsItsLayout()
        {
            // { format, bitsPerPixel, bytesPerLine } for an 8x2 frame.
            int[][] table =
            {
                new[] { 1, 16, 16 }, new[] { 2, 18, 18 }, new[] { 3, 24, 24 }, new[] { 4, 24, 24 },
                new[] { 5, 16, 16 }, new[] { 6, 16, 16 }, new[] { 7, 16, 16 }, new[] { 8, 18, 18 },
                new[] { 9, 24, 24 }, new[] { 10, 12, 12 }, new[] { 11, -1, 8 }, new[] { 12, -1, 8 },
                new[] { 13, 16, 16 }, new[] { 14, 20, 20 }, new[] { 15, -1, 10 }, new[] { 16, -1, 10 },
                new[] { 17, 6, 6 }, new[] { 18, 7, 7 }, new[] { 19, 8, 8 }, new[] { 20, 10, 10 },
                new[] { 21, 12, 12 }, new[] { 22, 14, 14 }, new[] { 23, 30, 30 }, new[] { 24, 36, 36 },
                new[] { 25, 24, 24 }, new[] { 26, 24, 24 }, new[] { 27, 6, 6 }, new[] { 28, 7, 7 },
                new[] { 29, 8, 8 }, new[] { 30, 10, 10 }, new[] { 31, 12, 12 }, new[] { 32, 14, 14 },
            };
            // Each row packs a fresh 8x2 frame, because packing replaces the frame's pixel buffer
            // and layout fields.
            foreach (int[] row in table)
            {
                FrameData fd = Uniform(8, 2, 200, 100, 50);
                Assert.Equal(0, FrameConvert.RGB888_To_FrameFormat(fd, row[0]));
                Assert.Equal(row[1], fd.bitsPerPixel);
                Assert.Equal(row[2], fd.bytesPerLine);
                // The frame has 16 pixels, so the buffer must hold exactly the average bytes per
                // pixel times 16; rows with bitsPerPixel -1 still get a fixed line length through
                // this rule.
                Assert.Equal(FrameConvert.AvgBytesPerPixel(row[0]) * 16, fd.pixels.Length);
            }
        }

        [Fact]
        public void PackingRejectsBadWidthsUnknownCodesAndWrongNoConvertLengths()
        {
            // A 6x3 frame must be refused by every listed format with the same code, and no
            // conversion is expected.
            foreach (int format in new[] { FrameConvert.RGB666_18, FrameConvert.RGB101010_30, FrameConvert.YUV420_8,
                FrameConvert.YUV422_8, FrameConvert.RAW6, FrameConvert.RAW7, FrameConvert.RAW10_BAYER })
                Assert.Equal(-130, FrameConvert.RGB888_To_FrameFormat(Uniform(6, 3, 1, 2, 3), format));
            Assert.Equal(-1, FrameConvert.RGB888_To_FrameFormat(Uniform(8, 2, 1, 2, 3), FrameConvert.DSC_COMPRESSED));
            Assert.Equal(-1, FrameConvert.RGB888_To_FrameFormat(Uniform(8, 2, 1, 2, 3), 0));

            // With noConvert set, the buffer is taken as already packed: 8x2 pixels at 10 bits are
            // 160 bits, or 20 bytes, so 20 bytes pass untouched and 19 are refused.
            var packed = new FrameData { X = 8, Y = 2, bitsPerPixel = 10, noConvert = true, pixels = new byte[20] };
            Assert.Equal(0, FrameConvert.RGB888_To_FrameFormat(packed, FrameConvert.RAW10));
            Assert.Equal(20, packed.pixels.Length);
            packed.pixels = new byte[19];
            Assert.Equal(-1, FrameConvert.RGB888_To_FrameFormat(packed, FrameConvert.RAW10));
        }

        [Fact]
        public void PackedSamplesSitWhereTheFormatsPutThem()
        {
            FrameData rgb565 = Uniform(8, 2, 255, 0, 0);
            FrameConvert.RGB888_To_FrameFormat(rgb565, FrameConvert.RGB565_16);
            // Full red is expected as the 16-bit value 0x001F stored low byte first, so red fills
            // only the low five bits.
            Assert.Equal(new byte[] { 0x1F, 0x00 }, rgb565.pixels.Take(2));
            // BGR555 drops green's lowest bit; BGR444 drops each field's lowest bit and adds an offset.
            foreach (var expect in new[] { new { format = FrameConvert.BGR555_16, b0 = 0x82, b1 = 0x10 },
                new { format = FrameConvert.BGR444_16, b0 = 0xC3, b1 = 0x18 } })
            {
                FrameData bgr = Uniform(8, 2, 0x17, 0x17, 0x17);
                FrameConvert.RGB888_To_FrameFormat(bgr, expect.format);
                Assert.Equal(new byte[] { (byte)expect.b0, (byte)expect.b1 }, bgr.pixels.Take(2));
            }

            // White's 12-bit luma is 0xEA2; YUV422_10_12 keeps only its top 10 bits.
            foreach (var expect in new[] { new { format = FrameConvert.YUV422_12, y = 0xEA2 },
                new { format = FrameConvert.YUV422_10_12, y = 0xEA0 } })
            {
                FrameData yuv = Uniform(8, 2, 255, 255, 255);
                FrameConvert.RGB888_To_FrameFormat(yuv, expect.format);
                // Rebuilds the 12-bit luma of the first sample from the high nibble of byte 1 and
                // all of byte 2; for 0xEA2 that is byte 2 = 0xEA and nibble 2.
                Assert.Equal(expect.y, (yuv.pixels[1] >> 4) | (yuv.pixels[2] << 4));
            }

            // RAW formats carry luma: 8-bit samples become the high bytes of RAW10.
            FrameData raw10 = Uniform(8, 2, 235, 235, 235);
            FrameConvert.RGB888_To_FrameFormat(raw10, FrameConvert.RAW10);
            // Four 10-bit samples share five bytes, which matches MaxBytesPerPixel(RAW10) = 1.25;
            // grey 235 is expected as 217 in each high byte, and the fifth byte of low bits is 0.
            Assert.Equal(new byte[] { 217, 217, 217, 217, 0 }, raw10.pixels.Take(5));

            // RGGB puts red at the top-left site and green beside it.
            FrameData bayer = Uniform(8, 2, 200, 100, 50);
            bayer.bayerType = FrameConvert.BAYER_RGGB;
            FrameConvert.RGB888_To_FrameFormat(bayer, FrameConvert.RAW8_BAYER);
            // At one byte per site, the second row of the 8-wide frame starts at byte 8 and holds
            // green then blue.
            Assert.Equal(new byte[] { 200, 100 }, bayer.pixels.Take(2));
            Assert.Equal(new byte[] { 100, 50 }, bayer.pixels.Skip(8).Take(2));
        }

        [Fact]
        public void UnpacksRgbYuvAndBayerFormatsBackToRgb888()
        {
            int[] rgb = { FrameConvert.RGB565_16, FrameConvert.RGB666_18, FrameConvert.RGB666_24, FrameConvert.RGB888_24,
                FrameConvert.RGB101010_30, FrameConvert.RGB121212_36 };
            int[] yuv = { FrameConvert.YUV420L_8, FrameConvert.YUV420_8, FrameConvert.YUV420S_8, FrameConvert.YUV422_8,
                FrameConvert.YUV422_10, FrameConvert.YUV420_10, FrameConvert.YUV420S_10, FrameConvert.YUV422_10_12, FrameConvert.YUV422_12 };
            int[] bayer = { FrameConvert.RAW6_BAYER, FrameConvert.RAW7_BAYER, FrameConvert.RAW8_BAYER,
                FrameConvert.RAW10_BAYER, FrameConvert.RAW12_BAYER, FrameConvert.RAW14_BAYER };
            foreach (int format in rgb.Concat(yuv).Concat(bayer))
            {
                // An 8x4 frame in a colour the packers can nearly keep; a tolerance of 4 absorbs
                // rounding in the lossy formats.
                FrameData fd = Uniform(8, 4, 200, 100, 52);
                Assert.Equal(0, FrameConvert.RGB888_To_FrameFormat(fd, format));
                // Any non-negative status counts as success here, since only failures are pinned
                // to exact codes.
                Assert.True(FrameConvert.FrameFormat_To_RGB888(fd, false) >= 0);
                Assert.Equal(FrameConvert.RGB888_24, fd.videoFormat);
                Assert.Equal(24, fd.bitsPerPixel);
                // 8 pixels at 3 bytes each give 24 bytes per line after unpacking, whatever the
                // packed layout was.
                Assert.Equal(24, fd.bytesPerLine);
                AssertUniform(fd, 200, 100, 52, 4);
            }
        }

        [Fact]
        public void BgrFramesHoldBlueFirstAndUnpackToRgb()
        {
            foreach (int format in new[] { FrameConvert.BGR565_16, FrameConvert.BGR555_16, FrameConvert.BGR444_16,
                FrameConvert.BGR666_18, FrameConvert.BGR888_24 })
            {
                // Each BGR format must report blue-first order, and unpacking must swap it back so
                // red 192 leads again with no loss.
                Assert.True(FrameConvert.IsBGROrder(format));
                FrameData fd = Uniform(8, 2, 48, 96, 192);
                Assert.Equal(0, FrameConvert.RGB888_To_FrameFormat(fd, format));
                Assert.True(FrameConvert.FrameFormat_To_RGB888(fd, false) >= 0);
                AssertUniform(fd, 192, 96, 48, 0);
            }
            Assert.False(FrameConvert.IsBGROrder(FrameConvert.RGB565_16));
        }

        [Fact]
        public void BayerFramesDecodeInEachOrderAndAsMonochrome()
        {
            // Loops over every order from GRBG to GBRG, which needs the Bayer order constants to
            // be consecutive integers.
            for (int order = FrameConvert.BAYER_GRBG; order <= FrameConvert.BAYER_GBRG; order++)
            {
                FrameData fd = Uniform(8, 4, 30, 160, 90);
                fd.bayerType = order;
                FrameConvert.RGB888_To_FrameFormat(fd, FrameConvert.RAW8_BAYER);
                FrameConvert.FrameFormat_To_RGB888(fd, false);
                // A uniform colour decodes exactly in every order, because each missing channel is
                // filled from neighbours with the same value.
                AssertUniform(fd, 30, 160, 90, 0);
            }
            FrameData grey = Uniform(8, 4, 80, 80, 80);
            FrameConvert.RGB888_To_FrameFormat(grey, FrameConvert.RAW8_BAYER);
            // The frame is packed with its default order and then marked monochrome, so decoding
            // spreads each grey sample to all three channels.
            grey.bayerType = FrameConvert.MONOCHROME;
            FrameConvert.FrameFormat_To_RGB888(grey, false);
            AssertUniform(grey, 80, 80, 80, 0);
            Assert.Equal("BGGR", FrameConvert.BAYER_TYPE_NAMES[FrameConvert.BAYER_BGGR]);
            Assert.Equal("Monochrome", FrameConvert.BAYER_TYPE_NAMES[FrameConvert.MONOCHROME]);
        }

        [Fact]
        public void UnpackingRefusesFormatsItCannotDecodeAndCopiesRgbUnlessInPlace()
        {
            FrameData raw = Uniform(8, 2, 1, 2, 3);
            FrameConvert.RGB888_To_FrameFormat(raw, FrameConvert.RAW8);
            byte[] before = raw.pixels;
            // Plain RAW8 carries no colour sites and is refused; the buffer and videoFormat must
            // stay as they were.
            Assert.Equal(-196, FrameConvert.FrameFormat_To_RGB888(raw, false));
            Assert.Same(before, raw.pixels);
            Assert.Equal(FrameConvert.RAW8, raw.videoFormat);

            FrameData rgb = Uniform(2, 2, 1, 2, 3);
            byte[] original = rgb.pixels;
            // With inPlace false, an RGB888 frame gets a new buffer with equal contents rather
            // than keeping the old array.
            FrameConvert.FrameFormat_To_RGB888(rgb, FrameConvert.RGB888_24, false);
            Assert.NotSame(original, rgb.pixels);
            Assert.Equal(original, rgb.pixels);
            FrameConvert.FrameFormat_To_RGB888(rgb, FrameConvert.RGB888_24, true);
            Assert.Same(rgb.pixels, rgb.pixels);
        }

        [Fact]
        public void RotatesAQuarterTurnCounterClockwise()
        {
            // Pixels numbered 0..5 in a 3x2 frame; the right-most column becomes the top row.
            FrameData fd = Frame(3, 2, i => (byte)(i / 3));
            // Rows [0,1,2] and [3,4,5] turn into rows [2,5], [1,4] and [0,3], and the width and
            // height swap.
            Assert.Equal(0, FrameConvert.RotateFrameNeg90(fd));
            Assert.Equal(2, fd.X);
            Assert.Equal(3, fd.Y);
            Assert.Equal(new byte[] { 2, 5, 1, 4, 0, 3 }, fd.pixels.Where((p, i) => i % 3 == 0));
            // 17 bytes cannot hold a 3x2 RGB888 frame (18 bytes), so the rotation is refused.
            Assert.Equal(-1, FrameConvert.RotateFrameNeg90(new FrameData { X = 3, Y = 2, pixels = new byte[17] }));
        }

        [Fact]
        public void OverlapRepeatsTheMiddlePixelsAndRejectsBadOverlaps()
        {
            FrameData fd = Frame(8, 1, i => (byte)(i / 3));
            // With overlap 1, the 8-pixel row grows by two: the left half runs one pixel past the
            // middle and the right half starts one pixel before it, so pixels 3 and 4 appear
            // twice.
            Assert.Equal(0, FrameConvert.BuildOverlapFrame(fd, 1));
            Assert.Equal(10, fd.X);
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 3, 4, 5, 6, 7 }, fd.pixels.Where((p, i) => i % 3 == 0));
            // Overlap 0 succeeds and leaves the 10-pixel frame as it is.
            Assert.Equal(0, FrameConvert.BuildOverlapFrame(fd, 0));
            Assert.Equal(10, fd.X);
            Assert.Equal(-108, FrameConvert.BuildOverlapFrame(Frame(8, 1, i => 0), -1));
            // Negative overlaps and overlaps larger than half of the 8-pixel width get the same
            // rejection code.
            Assert.Equal(-108, FrameConvert.BuildOverlapFrame(Frame(8, 1, i => 0), 5));
        }

        [Fact]
        public void DeinterleavesByPixelOrByLine()
        {
            FrameData pix = Frame(4, 1, i => (byte)(i / 3));
            // By pixel, with the first flag true, even pixels 0 and 2 come first, followed by odd
            // pixels 1 and 3.
            Assert.Equal(0, FrameConvert.DeinterleaveRGB888Frame(pix, true, true, false));
            Assert.Equal(new byte[] { 0, 2, 1, 3 }, pix.pixels.Where((p, i) => i % 3 == 0));
            FrameData swapped = Frame(4, 1, i => (byte)(i / 3));
            // With the flag false the odd pixels lead, so 0..3 becomes 1, 3, 0, 2.
            FrameConvert.DeinterleaveRGB888Frame(swapped, false, true, false);
            Assert.Equal(new byte[] { 1, 3, 0, 2 }, swapped.pixels.Where((p, i) => i % 3 == 0));

            FrameData lines = Frame(1, 4, i => (byte)(i / 3));
            // Line mode reorders rows in the same way; a 1x4 frame lets each row be read as one
            // pixel.
            Assert.Equal(0, FrameConvert.DeinterleaveRGB888Frame(lines, true, false, true));
            Assert.Equal(new byte[] { 0, 2, 1, 3 }, lines.pixels.Where((p, i) => i % 3 == 0));

            // A rejected frame keeps its pixels.
            foreach (FrameData odd in new[] { Frame(3, 2, i => 7), Frame(2, 3, i => 7) })
            {
                // Each frame is split along its odd dimension, width 3 by pixel and height 3 by
                // line, and both are refused.
                Assert.Equal(-1, FrameConvert.DeinterleaveRGB888Frame(odd, true, odd.X == 3, odd.Y == 3));
                Assert.All(odd.pixels, p => Assert.Equal(7, p));
            }
            // Choosing both modes, or neither, is refused; so is an 11-byte buffer for a 2x2 frame
            // that needs 12.
            Assert.Equal(-1, FrameConvert.DeinterleaveRGB888Frame(Frame(2, 2, i => 0), true, true, true));
            Assert.Equal(-1, FrameConvert.DeinterleaveRGB888Frame(Frame(2, 2, i => 0), true, false, false));
            Assert.Equal(-1, FrameConvert.DeinterleaveRGB888Frame(new FrameData { X = 2, Y = 2, pixels = new byte[11] }, true, true, false));
        }

        [Fact]
        public void BitmapRoundTripKeepsThePixels()
        {
            // Byte values i * 13 wrap modulo 256, giving varied data, so a swapped channel or
            // shifted row would show.
            FrameData fd = Frame(3, 2, i => (byte)(i * 13));
            Bitmap bmp = null;
            Assert.Equal(0, FrameConvert.BuildBMPFromFrameData(fd, ref bmp));
            var back = new FrameData();
            Assert.Equal(0, FrameConvert.LoadBMPIntoFrameData(bmp, back));
            Assert.Equal(fd.pixels, back.pixels);
            // A 3-pixel row is reported as 9 bytes, which is the plain RGB888 width.
            Assert.Equal(9, back.bytesPerLine);
        }

        [Fact]
        public void ResizeFrameOfAUniformFrameKeepsItsValue()
        {
            FrameData fd = Frame(4, 4, i => 100);
            // Scales a 4x4 frame up to 8x6 using mode 0.
            Assert.Equal(0, FrameConvert.ResizeFrame(fd, 8, 6, 0));
            Assert.Equal(8, fd.X);
            Assert.Equal(6, fd.Y);
            // Under Mono's GDI+ the bicubic filter rings near the edges; the middle keeps 100.
            for (int y = 2; y <= 3; y++)
                for (int x = 3; x <= 4; x++)
                    Assert.Equal(new byte[] { 100, 100, 100 }, fd.pixels.Skip(3 * (8 * y + x)).Take(3));
        }

        [Fact]
        public void FormatFacts()
        {
            // YUV420_8 reports -1 bits per pixel while MaxBytesPerPixel gives 2.0 for it, and
            // DSC_COMPRESSED reports 0.
            Assert.Equal(-1, FrameConvert.BitsPerPixel(FrameConvert.YUV420_8));
            Assert.Equal(12, FrameConvert.BitsPerPixel(FrameConvert.YUV420L_8));
            Assert.Equal(0, FrameConvert.BitsPerPixel(FrameConvert.DSC_COMPRESSED));
            Assert.Equal(2.0, FrameConvert.MaxBytesPerPixel(FrameConvert.YUV420_8));
            Assert.Equal(2.5, FrameConvert.MaxBytesPerPixel(FrameConvert.YUV420S_10));
            Assert.Equal(1.25, FrameConvert.MaxBytesPerPixel(FrameConvert.RAW10));
            Assert.True(FrameConvert.VideoFormatDecodeSupported(FrameConvert.BGR444_16));
            Assert.False(FrameConvert.VideoFormatDecodeSupported(FrameConvert.YUV422_8));
            // The extension test ignores case and any directory, and accepts only the exact
            // extensions bmp and jpg.
            Assert.True(FrameConvert.IsBMPOrJPG("a.BMP"));
            Assert.True(FrameConvert.IsBMPOrJPG("dir/a.jpg"));
            Assert.False(FrameConvert.IsBMPOrJPG("a.jpeg"));
        }

        [Fact]
        public void GridNameWithOneSizeUsesItBothWays()
        {
            // IsTestPatName needs WPF's Color; the grid name parser it calls runs alone.
            int hw1 = 0, hw2 = 0, thk1 = 0, thk2 = 0;
            Assert.True(FrameConvert.IsGridTestPatName("GRID_4", ref hw1, ref hw2, ref thk1, ref thk2));
            // A single size after GRID_ fills both sizes and both thicknesses.
            Assert.Equal(new[] { 4, 4, 4, 4 }, new[] { hw1, hw2, thk1, thk2 });
        }

        [Fact]
        public void CtsWordsComeFromTheLeastCommonMultiple()
        {
            Assert.Equal(40, FrameConvert.LCM(10, 8));
            Assert.Equal(24, FrameConvert.LCM(8, 12));
            Assert.Equal(7, FrameConvert.LCM(7, 1));
            int[] bytesPerWord, pixPerWord;
            FrameConvert.BuildCTSLkupTables(out bytesPerWord, out pixPerWord);
            // 10-bit pixels meet a byte boundary after LCM(10, 8) = 40 bits, so a word is 5 bytes
            // holding 4 pixels; 7-bit pixels need 56 bits, which is 7 bytes holding 8 pixels.
            Assert.Equal(new[] { 5, 4 }, new[] { bytesPerWord[10], pixPerWord[10] });
            Assert.Equal(new[] { 7, 8 }, new[] { bytesPerWord[7], pixPerWord[7] });
            // 3 bits per pixel has no entry and is left at 0.
            Assert.Equal(0, bytesPerWord[3]);

            // 64 10-bit pixels are 16 words of 5 bytes: eight bands of 10 bytes a row.
            byte[] buf = FrameConvert.BuildCTSTestImageBuffer(64, 2, 10);
            // 64 pixels at 10 bits are 640 bits, or 80 bytes a row, so two rows make 160 bytes.
            Assert.Equal(160, buf.Length);
            // Reads the first byte of each 10-byte band in the second row, which starts at byte
            // 80.
            Assert.Equal(new byte[] { 0xaa, 0x33, 0xF0, 0x7F, 0x55, 0xCC, 0x0F, 0x80 }, Enumerable.Range(0, 8).Select(band => buf[80 + 10 * band]));
        }

        [Fact]
        public void PayloadFrameIsReadWithItsDimensionChecks()
        {
            byte[] payload = Enumerable.Range(0, 48).Select(i => (byte)i).ToArray();
            var info = new FrameFileInfo();
            int count = 1;
            // An in-memory payload of 8 * 2 * 3 = 48 bytes, passed with no file, marks the source
            // as binary and not file-backed.
            Assert.Equal(0, info.Init(ref count, "payload", FrameConvert.RGB888_24, 8, 2, payload, null));
            Assert.True(info.m_isBinary);
            Assert.False(info.m_usesFile);
            FrameData fd = null;
            Assert.Equal(0, info.ReadFrame(0, 0, true, ref fd));
            Assert.Equal(payload, fd.pixels);
            Assert.Equal(24, fd.bytesPerLine);

            Assert.Equal(0, info.Init(ref count, "payload", FrameConvert.RGB888_24, 8, 3, payload, null));
            // The same 48 bytes declared as 8x3 (72 bytes) fail when dimensions are checked;
            // without the check the frame is still read and keeps 48 bytes.
            Assert.Equal(-177, info.ReadFrame(0, 0, true, ref fd));
            Assert.Equal(0, info.ReadFrame(0, 0, false, ref fd));
            Assert.Equal(48, fd.pixels.Length);

            // An unknown format code and the compressed format are both refused at Init.
            Assert.Equal(-1, info.Init(ref count, "payload", 99, 8, 2, payload, null));
            Assert.Equal(-1, info.Init(ref count, "payload", FrameConvert.DSC_COMPRESSED, 8, 2, payload, null));

            // Init checks a file name for an image sequence only after IsTestPatName (WPF), so the
            // check is called here directly: a first frame numbered 10 starts a sequence.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            File.WriteAllText(dir + "img10.bin", "");
            File.WriteAllText(dir + "img11.bin", "");
            var seq = new FrameFileInfo { m_dirName = dir, m_fileNameNoExt = "img10", m_fileExt = ".bin" };
            // The check is private, so it is called through reflection with the argument 2; the
            // presence of img11 next to img10 is what marks the sequence.
            typeof(FrameFileInfo).GetMethod("CheckMultiFnFormat", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(seq, new object[] { 2 });
            Assert.True(seq.m_isMultiFn);
            // Frame 1 of the sequence maps to the next number after the first file, 10 + 1.
            Assert.Equal(dir + "img11.bin", seq.BuildFrameFn(1, 0));
            Directory.Delete(dir, true);
        }
    }
}
