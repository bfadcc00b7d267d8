/*
 * Turns the image named on the command line into a 32-bit ARGB copy with its background made
 * transparent, and saves it beside the source under a "32_" prefix. Main prints usage when there
 * is no argument, and DoConvert does the redraw, transparency and save.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Convert32BMP {
    internal class Program {
        private static void Main(string[] args) {
            if (args.Length < 1) {
                ShowHelp("Convert32BMP");
                return;
            }
            DoConvert(args[0]);
        }

        static void ShowHelp(string sexe) {
            Console.WriteLine("用来将bitmap转换成32位bitmap（画图工具生成的是24位）");
            Console.WriteLine("usage: {0} file.bmp", sexe);
        }

        private static void DoConvert(string sbmp) {
            string dir = Path.GetDirectoryName(sbmp);
            // The extension is kept, so "a.png" becomes "32_a.png" and is saved as PNG, while any
            // other name is saved as BMP.
            string fname = "32_" + Path.GetFileName(sbmp);
            string sdest = Path.Combine(dir, fname);

            using (var imgsrc = Image.FromFile(sbmp)) {
                int w = imgsrc.Width;
                int h = imgsrc.Height;

                using (var img = new Bitmap(w, h, PixelFormat.Format32bppArgb)) {
                    using (var gphcs = Graphics.FromImage(img)) {
                        // The explicit rectangle forces w by h pixels, so any DPI difference
                        // between the two images is ignored.
                        gphcs.DrawImage(imgsrc, new Rectangle(0, 0, w, h));
                    }

                    try {
                        // The bottom-left pixel is taken as the background
                        // colour, so every pixel matching it exactly becomes transparent.
                        img.MakeTransparent(img.GetPixel(0, h - 1));

                        ImageFormat imgfmt = fname.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) ?
                            ImageFormat.Png : ImageFormat.Bmp;
                        img.Save(sdest, imgfmt);

                        Console.WriteLine("生成：{0}", sdest);
                    }
                    catch (Exception e) {
                        // Failures while loading the source happen outside this try, so they are
                        // not caught here.
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }
    }
}
