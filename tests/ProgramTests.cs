/*
 * Tests the Convert32BMP program end to end by invoking its entry point with a file path and
 * capturing what it prints to the console. Each test builds a two-pixel 24-bit bitmap in a
 * per-instance temporary directory, runs the program, then inspects the "32_"-prefixed output file
 * or the printed text. The checks cover the help text, a 32-bit BMP whose white bottom pixel
 * becomes fully transparent, PNG output chosen by an upper-case extension, and a save that fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Convert32BMP.Tests {
    public class ProgramTests {
        static readonly Color Mark = Color.FromArgb(200, 30, 40);

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own fresh directory
        /// and the files never collide.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        // Starts the program through its own entry point and returns what it printed.
        static string Run(params string[] args) {
            var old = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try {
                // The entry point is static, hence the null target, and the args array is wrapped
                // so it arrives as the single string[] parameter.
                Assembly.Load("Convert32BMP").EntryPoint.Invoke(null, new object[] { args });
            }
            finally {
                Console.SetOut(old);
            }
            return output.ToString();
        }

        // A 24-bit source one column wide: the background at the bottom, another colour above it.
        string MakeSource(string name) {
            string path = Path.Combine(dir, name);
            using (var bmp = new Bitmap(1, 2, PixelFormat.Format24bppRgb)) {
                bmp.SetPixel(0, 0, Mark);
                bmp.SetPixel(0, 1, Color.White);
                bmp.Save(path, ImageFormat.Bmp);
            }
            return path;
        }

        [Fact]
        public void NoArgumentPrintsHelp() {
            Assert.Contains("usage: Convert32BMP file.bmp", Run());
        }

        [Fact]
        public void BmpIsRewrittenAs32BitWithTransparentBackground() {
            string dest = Path.Combine(dir, "32_pic.bmp");

            Assert.Contains(dest, Run(MakeSource("pic.bmp")));

            // System.Drawing drops a 32-bit BMP's alpha when it reads one, so the file's bytes are read.
            byte[] bytes = File.ReadAllBytes(dest);
            // In a BMP header, offset 10 holds the pixel data offset and offset 28 the bit count.
            int at = BitConverter.ToInt32(bytes, 10);
            Assert.Equal(32, BitConverter.ToInt16(bytes, 28));
            // Rows are stored bottom-up as BGRA, so the first pixel is the white background and
            // its alpha must be 0; the next is Mark, stored as 40, 30, 200 with alpha 255.
            Assert.Equal(0, bytes[at + 3]);
            Assert.Equal(new byte[] { 40, 30, 200, 255 }, bytes.Skip(at + 4).Take(4));
        }

        [Fact]
        public void UpperCasePngNameIsSavedAsPng() {
            string dest = Path.Combine(dir, "32_pic.PNG");

            Run(MakeSource("pic.PNG"));

            // These four bytes open every PNG signature.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, File.ReadAllBytes(dest).Take(4));
            using (var img = new Bitmap(dest)) {
                Assert.Equal(0, img.GetPixel(0, 1).A);
                Assert.Equal(Mark.ToArgb(), img.GetPixel(0, 0).ToArgb());
            }
        }

        [Fact]
        public void FailedSavePrintsTheErrorMessage() {
            string src = MakeSource("pic.bmp");
            // A directory occupying the output path makes the save fail.
            Directory.CreateDirectory(Path.Combine(dir, "32_pic.bmp"));

            string output = Run(src);

            Assert.NotEqual("", output.Trim());
            Assert.DoesNotContain("生成", output);
        }
    }
}
