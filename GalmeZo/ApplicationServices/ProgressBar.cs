using System;

namespace GalmeZo.ApplicationServices
{
    /// <summary>
    /// The CAD program's two progress bars, drawn on the console: the caption, then the percentage
    /// on that line, ended by Hide.
    /// </summary>
    public static class ProgressBar
    {
        private static string[] _captions = new string[2];

        public static void Show(string caption)
        {
            Console.WriteLine();
            Draw(0, caption, 0);
        }

        public static void SetPos(int percent)
        {
            Draw(0, _captions[0], percent);
        }

        public static void Hide()
        {
            Console.WriteLine();
        }

        public static void Show2(string caption)
        {
            Console.WriteLine();
            Draw(1, caption, 0);
        }

        public static void SetPos2(int percent)
        {
            Draw(1, _captions[1], percent);
        }

        public static void Hide2()
        {
            Console.WriteLine();
        }

        private static void Draw(int bar, string caption, int percent)
        {
            _captions[bar] = caption;
            Console.Write("\r" + caption + " " + percent + "%");
        }
    }
}
