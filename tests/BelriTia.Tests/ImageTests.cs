/*
 * Checks the ImageHandling helpers on a tiny 4 by 2 bitmap with known pixels. It writes each
 * accepted file extension and reads it back, and checks the rejected extension and missing
 * directory cases. It copies the raw pixel buffer out and back in, and it resizes, scales and
 * rotates. Each test builds and disposes its own bitmap, and the file test works in a fresh
 * temporary directory that it deletes at the end.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace BelriTia.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// The bitmap is blue except for one red pixel at (0, 0), so one known spot shows both the
        /// byte order of a buffer and the orientation of a copied image.
        /// </summary>
        static Bitmap Sample()
        {
            var bmp = new Bitmap(4, 2, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.Blue);
            bmp.SetPixel(0, 0, Color.Red);
            return bmp;
        }

        [Fact]
        public void WritesTheKnownFormatsAndReadsThemBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (Bitmap bmp = Sample())
            {
                // .JPG in upper case is expected to be accepted. JPEG is lossy, so the loop
                // compares only the size for every format.
                foreach (string ext in new[] { ".bmp", ".JPG", ".gif", ".png", ".tiff" })
                {
                    string fn = Path.Combine(dir, "image" + ext);
                    Assert.Equal(0, ImageHandling.WriteImageToFile(bmp, fn, 0));
                    using (Bitmap back = ImageHandling.ReadBitmapFromFile(fn))
                        Assert.Equal(new Size(4, 2), back.Size);
                }
                // PNG is lossless, so the red corner pixel must come back exactly.
                using (Bitmap png = ImageHandling.ReadBitmapFromFile(Path.Combine(dir, "image.png")))
                    Assert.Equal(Color.Red.ToArgb(), png.GetPixel(0, 0).ToArgb());
                // The .jpeg spelling is expected to fail with -1 and leave no file behind, just as
                // a path into a missing directory fails.
                Assert.Equal(-1, ImageHandling.WriteImageToFile(bmp, Path.Combine(dir, "image.jpeg"), 0));
                Assert.False(File.Exists(Path.Combine(dir, "image.jpeg")));
                Assert.Equal(-1, ImageHandling.WriteImageToFile(bmp, Path.Combine(dir, "no", "such", "dir.png"), 0));
            }
            // Reading a file that does not exist gives null, not an exception.
            Assert.Null(ImageHandling.ReadBitmapFromFile(Path.Combine(dir, "missing.png")));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void GetsAndSetsTheBitmapBuffer()
        {
            using (Bitmap bmp = Sample())
            {
                // Four pixels of 3 bytes make a 12-byte row, already a multiple of 4, so two rows
                // give 24 bytes with no padding. Bytes run blue, green, red, so red at (0, 0)
                // reads 0, 0, 255, and the blue pixel that starts row 1 at offset 12 reads 255, 0,
                // 0.
                byte[] buf = ImageHandling.GetBitmapBuffer(bmp);
                Assert.Equal(24, buf.Length);
                Assert.Equal(new byte[] { 0, 0, 255 }, new[] { buf[0], buf[1], buf[2] });
                Assert.Equal(new byte[] { 255, 0, 0 }, new[] { buf[12], buf[13], buf[14] });
                // Writing 0, 255, 0 in that order turns pixel (0, 1) pure green, which is
                // Color.Lime.
                buf[12] = 0; buf[13] = 255; buf[14] = 0;
                Assert.Equal(0, ImageHandling.SetBitmapBuffer(bmp, buf));
                Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(0, 1).ToArgb());
                // A buffer one byte short is refused with -1 and leaves the bitmap as it was.
                Assert.Equal(-1, ImageHandling.SetBitmapBuffer(bmp, new byte[23]));
                Assert.Equal(Color.Lime.ToArgb(), bmp.GetPixel(0, 1).ToArgb());
            }
        }

        [Fact]
        public void ResizesScalesAndRotates()
        {
            using (Bitmap bmp = Sample())
            {
                // One factor scales both sides, two factors scale width and height apart, and two
                // ints give an exact size. With true, a 10 by 10 target gives 10 by 5 to keep the
                // 2:1 shape; with false, a zero width is expected to leave 4 by 2.
                Assert.Equal(new Size(8, 4), ImageHandling.ResizeImage(bmp, 2.0, 0).Size);
                Assert.Equal(new Size(2, 4), ImageHandling.ResizeImage(bmp, 0.5, 2.0, 0).Size);
                Assert.Equal(new Size(6, 3), ImageHandling.ResizeImage(bmp, 6, 3, 0).Size);
                Assert.Equal(new Size(10, 5), ImageHandling.ResizeImage(bmp, new Size(10, 10), 0, true).Size);
                Assert.Equal(new Size(4, 2), ImageHandling.ResizeImage(bmp, new Size(0, 5), 0, false).Size);
            }
            using (var big = new Bitmap(20, 20, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(big))
                {
                    g.Clear(Color.Black);
                    g.FillRectangle(Brushes.White, 0, 0, 10, 10);
                }
                // The last argument of 180 turns the image so the white top-left quadrant lands at
                // the bottom right. The thresholds leave room for smoothing.
                var turned = (Bitmap)ImageHandling.ResizeImage(big, 20, 20, 180);
                Assert.True(turned.GetPixel(15, 15).R > 200);
                Assert.True(turned.GetPixel(4, 4).R < 50);
            }
        }
    }
}
