/*
 * Converts one image file into another, taking the input and output paths from the command line
 * and reporting every problem in a message box. Main checks the arguments and hands both paths to
 * FileConvertImage, which loads the image with ImageMagick, applies a gamma correction, sets the
 * sRGB colorspace and writes the result.
 */
using System;
using System.IO.Pipes;
using System.Windows.Forms;
using BelriTia;
using ImageMagick;

namespace ImageMagickServer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            string[] args = Environment.GetCommandLineArgs();
            // Index 0 holds the program path, so a length of 3 means exactly two user arguments.
            if ((args == null) || (args.Length != 3))
            {
                string msg = "ImageMagickServer: Invalid arguments: ";
                if (args != null)
                {
                    // Starts at 1 so the program path is left out of the error message.
                    for (int i=1; i<args.Length; i++)
                    {
                        msg += args[i] + "; ";
                    }
                }
                MsgBox.OK(msg);
                return;
            }

            // The result code is ignored, so Main ends the same way whether the conversion worked
            // or failed.
            FileConvertImage(args[1], args[2]);
        }

        static public int FileConvertImage(string fnIn, string fnOut)
        {
            try
            {
                using (MagickImage image = new MagickImage(fnIn))
                {
                    // Corrected with the image's own gamma setting.
                    image.GammaCorrect(image.Gamma);
                    image.SetAttribute("colorspace", "sRGB");
                    image.Write(fnOut);
                }
            }
            catch (Exception e)
            {
                MsgBox.OK("ImageMagickServer: exception while converting file: " + e.ToString());
                // Any failure gives -1 after the message box is closed; success gives 0.
                return (-1);
            }

            return (0);
        }
    }
}
