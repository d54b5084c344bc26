/*
 * Provides System.Drawing helpers used to move between bitmaps and raw bytes, to load and save
 * image files, and to scale or rotate images. The buffer helpers lock the bitmap and copy exactly
 * stride times height bytes, including row padding, in either direction. Loading returns null on
 * failure. Saving picks the encoder from the file extension. Every resize overload funnels into
 * one method that draws onto a new 24-bit RGB canvas.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BelriTia {

   public class ImageHandling {
      // This function assumes that a Bitmap image was loaded with  PixelFormat Format24bppRgb
      // The image is treated as an array of bytes, following the DotNet convention of filling each line with additional
      // white space so that the number of bytes per bitmap line is a multiple of 4
      public static byte[] GetBitmapBuffer(System.Drawing.Bitmap bitmap) {
         // Locks the whole image in its own pixel format, so the byte layout follows whatever
         // format the bitmap already has.
         Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
         BitmapData bmpData   = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
         IntPtr ptr = bmpData.Scan0;          // Get the address of the first line.
         // Stride includes row padding, for example 24-bit width 5 gives 15 bytes padded to 16;
         // Abs covers a negative bottom-up stride.
         int bytes = Math.Abs(bmpData.Stride) * bitmap.Height;        
         byte[] buf = new byte[bytes];        // Declare array to hold the bytes
         Marshal.Copy(ptr, buf, 0, bytes);    // Copy the values into the array
         // The lock must be released before returning, or later GDI+ calls on this bitmap fail.
         bitmap.UnlockBits(bmpData);
         return buf;
      }

      // Set the bitmap buffer from external source.  Generally unsafe, and uses Marshal.Copy, which ignores
      // byte padding, so is probably very slow.
      public static int SetBitmapBuffer(System.Drawing.Bitmap bitmap, byte[] buf) {
         Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
         BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadWrite, bitmap.PixelFormat);
         IntPtr ptr = bmpData.Scan0;          // Get the address of the first line.
         int bytes = Math.Abs(bmpData.Stride) * bitmap.Height;
         // The buffer must match stride times height exactly, padding included, usually one
         // produced by GetBitmapBuffer on a same-sized bitmap.
         if (buf.Length != bytes) {
            // Unlocks on the error path too, so the bitmap is not left locked.
            bitmap.UnlockBits(bmpData);
            return ERR.RErr(-1, "Error: incorrect buffer size (SetBitmapBuffer)");
         }
         Marshal.Copy(buf, 0, ptr, bytes);    // Copy the buffer into the Bitmap
         bitmap.UnlockBits(bmpData);
         return 0;
      }

      public static Bitmap ReadBitmapFromFile(string fn) {
         Image im = ReadImageFromFile(fn);
         if (im == null) return null;
         if (im is Bitmap) return (Bitmap)im;
         // A non-Bitmap image, such as a metafile, is drawn into a new Bitmap, and the original is
         // disposed because only the copy is returned.
         using (im) return new Bitmap(im);
      }

      public static System.Drawing.Image ReadImageFromFile(string fn) {
         try {
            // Image.FromFile keeps the file open for the life of the returned image, and any load
            // failure becomes null.
            return System.Drawing.Image.FromFile(fn);
         } catch {
            return null;
         }
      }

      public static int WriteImageToFile(Image im, string fn, int format) {
         // Only the five listed extensions are accepted, compared case-insensitively, so ".jpeg"
         // and ".tif" are rejected.
         string ext = System.IO.Path.GetExtension(fn).ToUpper();
         try {
            if (ext == ".BMP") im.Save(fn, ImageFormat.Bmp);
            else if (ext == ".JPG") im.Save(fn, ImageFormat.Jpeg);
            else if (ext == ".GIF") im.Save(fn, ImageFormat.Gif);
            else if (ext == ".PNG") im.Save(fn, ImageFormat.Png);
            else if (ext == ".TIFF") im.Save(fn, ImageFormat.Tiff);
            else return ERR.RErr(-1, "Error: image file must have extension: .jpg, .bmp, .gif, .png, or .tiff");
         } catch { return ERR.RErr(-1, "Error saving image file (SaveImageToFile)"); };

         return 0;
      }

      public static System.Drawing.Image ResizeImage(System.Drawing.Image image, double scale, double degRotate) {
         // Sizes are truncated, for example scale 0.5 on 101x51 gives 50x25; a result that
         // truncates to 0 falls into the keep-original-size case below.
         System.Drawing.Size newSize = new System.Drawing.Size((int)(scale * image.Width), (int)(scale * image.Height));
         return ResizeImage(image, newSize, degRotate, false);
      }

      public static System.Drawing.Image ResizeImage(System.Drawing.Image image, double xscale, double yscale, double degRotate) {
         System.Drawing.Size newSize = new System.Drawing.Size((int)(xscale * image.Width), (int)(yscale * image.Height));
         return ResizeImage(image, newSize, degRotate, false);
      }

      public static System.Drawing.Image ResizeImage(System.Drawing.Image image, int newWidth, int newHeight, double degRotate) {
         return ResizeImage(image, new System.Drawing.Size(newWidth, newHeight), degRotate, false);
      }

      public static System.Drawing.Image ResizeImage(System.Drawing.Image image, System.Drawing.Size size, double degRotate, bool preserveAspectRatio) {
         try {
            int newWidth, newHeight;
            // A zero width or height means keep the source dimensions, applying only the rotation.
            if (size.Width == 0 || size.Height == 0) {
               newWidth = image.Width;
               newHeight = image.Height;
            } else if (preserveAspectRatio) {
               int originalWidth = image.Width;
               int originalHeight = image.Height;
               float percentWidth = (float)size.Width / (float)originalWidth;
               float percentHeight = (float)size.Height / (float)originalHeight;
               // Uses the smaller ratio so the image fits inside the box, for example 400x300 into
               // 200x200 gives ratios 0.5 and 0.667, so 200x150.
               float percent = percentHeight < percentWidth ? percentHeight : percentWidth;
               newWidth = (int)(originalWidth * percent);
               newHeight = (int)(originalHeight * percent);
            } else {
               newWidth = size.Width;
               newHeight = size.Height;
            }
            System.Drawing.Image newimage = new System.Drawing.Bitmap(newWidth, newHeight, PixelFormat.Format24bppRgb);
            using (System.Drawing.Graphics graphicsHandle = System.Drawing.Graphics.FromImage(newimage)) {
               graphicsHandle.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
               // Translating to the centre, rotating, then translating back rotates about the
               // canvas centre; the canvas size does not change, so rotated corners can be cut
               // off.
               graphicsHandle.TranslateTransform((float)newimage.Width / 2,
                                                 (float)newimage.Height / 2);
               graphicsHandle.RotateTransform((float)degRotate);
               graphicsHandle.TranslateTransform(-(float)newimage.Width / 2,
                                                 -(float)newimage.Height / 2);
               graphicsHandle.DrawImage(image, 0, 0, newWidth, newHeight);
            }
            return newimage;
         } catch {
            // Logs the error code and returns null instead of throwing.
            ERR.RErr(-1, "Resize Image: error resizing image.");
            return null;
         }
      }
   }
}
