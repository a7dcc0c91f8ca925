/*
 * Picks one view from the first command-line argument and opens it with generated test bitmaps.
 * The names cube, globe and mailbox go to a Controller3D with a model type. "splash" runs a plain
 * window holding SplashContent, and a path to an existing .xaml or .3ds file is shown with two
 * bitmaps. CreateDialog wires the dialog's events before Show is called, and DrawBitmaps makes one
 * numbered square per colour.
 */
namespace Lanviro.BRANOVEL.Example
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows;

    /// <summary>
    /// A short host program that opens each view of PTB3DWIN
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application application = new Application();
            // With no arguments the view is empty and falls to the default case, where the
            // extension is empty too, so the usage line is printed.
            string view = args.Length > 0 ? args[0] : "";
            switch (view)
            {
                case "cube":
                    // Six colours give six bitmaps, labelled 1 to 6 in this order.
                    CreateDialog().Show(DrawBitmaps(Color.Red, Color.Green, Color.Blue, Color.Yellow, Color.Orange, Color.Violet), Model3DTypes.Cube);
                    break;
                case "globe":
                    CreateDialog().Show(DrawBitmaps(Color.LightBlue), Model3DTypes.Globe);
                    break;
                case "mailbox":
                    CreateDialog().Show(DrawBitmaps(Color.Yellow), Model3DTypes.MailBox);
                    break;
                case "splash":
                    Window window = new Window();
                    window.Title = "Splash";
                    window.SizeToContent = SizeToContent.WidthAndHeight;
                    window.Content = new SplashContent();
                    application.Run(window);
                    break;
                default:
                    string extension = Path.GetExtension(view).ToLowerInvariant();
                    // The extension is lowercased first, so MODEL.XAML matches as well; a missing
                    // file prints the usage.
                    if ((extension == ".xaml" || extension == ".3ds") && File.Exists(view))
                    {
                        // modeless: the application runs until the dialog closes
                        Controller3D dialog = CreateDialog();
                        dialog.Show(DrawBitmaps(Color.Red, Color.Green), view);
                        application.Run(dialog);
                    }
                    else
                    {
                        Console.WriteLine("usage: PTB3DWIN.Example cube | globe | mailbox | splash | MODEL.xaml | MODEL.3ds");
                    }
                    break;
            }
        }

        /// <summary>
        /// The dialog with the host's answers: Output saves layer.png, Reload draws new bitmaps
        /// </summary>
        /// <returns></returns>
        private static Controller3D CreateDialog()
        {
            Controller3D dialog = new Controller3D();
            dialog.Output += (sender, e) =>
            {
                // GetFullPath resolves against the current working directory, so each Output
                // overwrites layer.png there and prints its path.
                string path = Path.GetFullPath("layer.png");
                dialog.ResultBitmap.Save(path, ImageFormat.Png);
                Console.WriteLine(path);
            };
            // Each refresh draws a new pair of squares numbered 1 and 2 for this same dialog.
            dialog.TextureRefresh += (sender, e) => dialog.RefreshTexture(DrawBitmaps(Color.Gold, Color.Teal));
            return dialog;
        }

        /// <summary>
        /// One 400x400 square a colour, with its number written on it
        /// </summary>
        /// <param name="colors"></param>
        /// <returns></returns>
        private static List<Bitmap> DrawBitmaps(params Color[] colors)
        {
            List<Bitmap> bitmaps = new List<Bitmap>();
            foreach (Color color in colors)
            {
                Bitmap bitmap = new Bitmap(400, 400);
                // Graphics and Font are disposed after each square, while the bitmap itself goes
                // to the caller.
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (Font font = new Font(FontFamily.GenericSansSerif, 160))
                {
                    graphics.Clear(color);
                    // Count is still 0 when the first colour is drawn, so the labels run from 1.
                    graphics.DrawString((bitmaps.Count + 1).ToString(), font, Brushes.Black, 100, 60);
                }
                bitmaps.Add(bitmap);
            }
            return bitmaps;
        }
    }
}
