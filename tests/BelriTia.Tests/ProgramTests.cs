/*
 * Tests the ImageMagickServer program both as a separate process and through reflection. The
 * conversion test runs the executable under mono on a BMP it writes itself, then checks the PNG
 * that comes out. The argument test calls Main inside the test host, so the host's own command
 * line serves as the wrong input.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using Xunit;

namespace BelriTia.Tests
{
    public class ProgramTests
    {
        static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ImageMagickServer.exe");

        /// <summary>
        /// Loads the executable beside the test assembly and invokes one of its static methods by
        /// name, public or not.
        /// </summary>
        static object Call(string method, params object[] args)
        {
            Type program = Assembly.LoadFrom(Exe).GetType("ImageMagickServer.Program");
            return program.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, args);
        }

        [Fact]
        public void ConvertsABmpToAPng()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string input = Path.Combine(dir, "in.bmp"), output = Path.Combine(dir, "out.png");
            using (var bmp = new Bitmap(5, 3))
            {
                bmp.SetPixel(1, 1, Color.Red);
                bmp.Save(input, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            // Each path is quoted so that one containing spaces still passes as a single argument.
            var start = new ProcessStartInfo("mono", "\"" + Exe + "\" \"" + input + "\" \"" + output + "\"") { UseShellExecute = false };
            using (Process p = Process.Start(start))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            byte[] head = File.ReadAllBytes(output);
            // These four bytes open the standard PNG signature, so the output really is PNG and
            // not just a file with that name.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { head[0], head[1], head[2], head[3] });
            using (var png = new Bitmap(output))
            {
                Assert.Equal(new Size(5, 3), png.Size);
                Assert.Equal(Color.Red.ToArgb(), png.GetPixel(1, 1).ToArgb());
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void WrongArgumentCountShowsTheArguments()
        {
            // The test host's command line does not hold exactly two arguments.
            string[] args = Environment.GetCommandLineArgs();
            string text = null;
            Ui.Answer(() => Call("Main"), box => { text = Ui.Texts(box); Ui.Click(box, "OK"); });
            // Main reads the process command line. The message lists each argument after the
            // program path followed by "; ", so args[1] appears but args[0] does not.
            Assert.Contains("ImageMagickServer: Invalid arguments: " + args[1] + "; ", text);
            Assert.DoesNotContain(args[0] + ";", text);
        }
    }
}
