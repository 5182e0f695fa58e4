// Stand-in for the TesseractOCR package (namespace TesseractOCR), used where the real package can't be
// had: it wraps the native Tesseract and Leptonica libraries, which are not here. Only the members
// ObdaRix.Infrastructure.Screenshots calls, with the package's signatures. Images hold their pixels in
// Leptonica's layout (32-bit words per line); recognition finds no text.
using System.Runtime.InteropServices;
using TesseractOCR.Enums;

namespace TesseractOCR
{
    public class Engine : IDisposable
    {
        /// <param name="languages">The languages to load, e.g. eng, or eng+nld.</param>
        public Engine(string dataPath, string languages, EngineMode engineMode = EngineMode.Default)
        {
        }

        public Page Process(Pix.Image image) => new();

        public void Dispose()
        {
        }
    }

    public sealed class Page : IDisposable
    {
        /// <summary>The page's content as Tesseract's TSV; empty, since nothing is recognised.</summary>
        public string TsvText => "";

        public void Dispose()
        {
        }
    }
}

namespace TesseractOCR.Enums
{
    public enum EngineMode
    {
        TesseractOnly,
        LstmOnly,
        TesseractAndLstm,
        Default,
    }
}

namespace TesseractOCR.Pix
{
    public sealed class Image : IDisposable
    {
        private nint data;

        private Image(int width, int height, int depth)
        {
            Width = width;
            Height = height;
            Depth = depth;
            WordsPerLine = (width * depth + 31) / 32;
            data = Marshal.AllocHGlobal(WordsPerLine * 4 * height);
        }

        public int Width { get; }

        public int Height { get; }

        public int Depth { get; }

        internal int WordsPerLine { get; }

        internal nint Pixels => data;

        public static Image Create(int width, int height, int depth)
        {
            if (depth is not (1 or 2 or 4 or 8 or 16 or 32))
                throw new ArgumentException("Depth must be 1, 2, 4, 8, 16, or 32 bits", nameof(depth));
            if (width <= 0) throw new ArgumentException("Width must be greater than zero", nameof(width));
            if (height <= 0) throw new ArgumentException("Height must be greater than zero", nameof(height));
            return new Image(width, height, depth);
        }

        public Data GetData() => new(this);

        /// <summary>An image of the scaled size and the same depth; its pixels are not resampled.</summary>
        public Image Scale(float scaleX, float scaleY) =>
            new(Math.Max(1, (int)(Width * scaleX)), Math.Max(1, (int)(Height * scaleY)), Depth);

        public void Dispose()
        {
            Marshal.FreeHGlobal(data);
            data = 0;
        }
    }

    public class Data
    {
        internal Data(Image pix)
        {
            Pix = pix;
            PixData = pix.Pixels;
            WordsPerLine = pix.WordsPerLine;
        }

        public Image Pix { get; }

        public IntPtr PixData { get; }

        public int WordsPerLine { get; }
    }
}
