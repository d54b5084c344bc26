/*
 * Packs a 2 by 2 RGB888 frame into the 16-bit RGB565 format, unpacks it, writes it as a BMP and
 * checks the colours read back from that file.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace BelriTia.Tests
{
    public class LibraryExample
    {
        [Fact]
        public void PacksUnpacksAndWritesABitmap()
        {
            // The README's example.
            var fd = new FrameData { X = 2, Y = 2,
                pixels = new byte[] { 255,0,0, 0,255,0, 0,0,255, 255,255,255 } };
            Assert.Equal(0, FrameConvert.RGB888_To_FrameFormat(fd, FrameConvert.RGB565_16));
            // Four pixels at two bytes each leave 8 bytes.
            Assert.Equal(8, fd.pixels.Length);
            Assert.True(FrameConvert.FrameFormat_To_RGB888(fd, false) >= 0);
            string file = Path.GetTempFileName() + ".bmp";
            Assert.Equal(0, FrameConvert.WriteBMPFromBuffer(fd, file));

            using (var bmp = new Bitmap(file))
            {
                Color[] want = { Color.Red, Color.Lime, Color.Blue, Color.White };
                for (int i = 0; i < 4; i++)
                {
                    Color got = bmp.GetPixel(i % 2, i / 2);
                    // Pixels are read row by row, with i % 2 as x and i / 2 as y. Five bits for
                    // red and blue drop three low bits, so a tolerance of 8 covers the rounding.
                    Assert.InRange(got.R, want[i].R - 8, want[i].R + 8);
                    Assert.InRange(got.G, want[i].G - 8, want[i].G + 8);
                    Assert.InRange(got.B, want[i].B - 8, want[i].B + 8);
                }
            }
            File.Delete(file);
        }
    }
}
