// Stand-in of Android.Graphics: colours, and bitmaps decoded, scaled and encoded for real by SkiaSharp.
using System;
using System.Globalization;
using System.IO;
using Android.StandIn;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb) { this.argb = argb; }

        public static implicit operator int(Color c) => c.argb;
        public override string ToString() => (argb >> 24 & 255) == 255 ? "#" + (argb & 0xFFFFFF).ToString("x6") : "#" + ((uint)argb).ToString("x8");

        /// <summary>"#RRGGBB", "#AARRGGBB" or a colour name, as on the phone.</summary>
        public static Color ParseColor(string colorString)
        {
            // Unlike Android, the string is trimmed and names come from this struct's properties,
            // so "orange" parses here but throws on the phone, while "blue" throws here but parses
            // there.
            var s = colorString?.Trim() ?? "";
            if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9) && uint.TryParse(s.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                return new Color(unchecked((int)(s.Length == 7 ? v | 0xFF000000 : v)));
            var named = typeof(Color).GetProperty(s, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            return named != null ? (Color)named.GetValue(null) : throw new ArgumentException("Unknown color: " + colorString);
        }

        static Color Of(uint argb) => new Color(unchecked((int)argb));
        public static Color Black => Of(0xFF000000);
        public static Color White => Of(0xFFFFFFFF);
        public static Color Red => Of(0xFFFF0000);
        public static Color DarkRed => Of(0xFF8B0000);
        public static Color Orange => Of(0xFFFFA500);
        public static Color OrangeRed => Of(0xFFFF4500);
        public static Color GreenYellow => Of(0xFFADFF2F);
        public static Color LightGreen => Of(0xFF90EE90);
        public static Color LightSlateGray => Of(0xFF778899);
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix M = SKMatrix.Identity;

        public bool PostScale(float sx, float sy) { M = M.PostConcat(SKMatrix.CreateScale(sx, sy)); return true; }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Sk;

        internal Bitmap(SKBitmap sk) { Sk = sk; }

        /// <summary>
        /// After Recycle, Width and Height report 0, whereas Android's Bitmap keeps reporting its
        /// size.
        /// </summary>
        public int Width => Sk?.Width ?? 0;
        public int Height => Sk?.Height ?? 0;
        public int ByteCount => Sk?.ByteCount ?? 0;

        public void Recycle() { Sk?.Dispose(); Sk = null; }

        /// <summary>
        /// A recycled bitmap gives false here, where Android throws "Can't compress a recycled
        /// bitmap".
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) => Sk != null && Sk.Encode(stream, format.Format, quality);

        /// <summary>The part (x, y, width, height) of the source, transformed by the matrix.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // Always a new bitmap; Android hands back an immutable source itself when the whole of
            // it is taken with no transform, so recycling one recycles both there.
            var src = SKRect.Create(x, y, width, height);
            var matrix = m?.M ?? SKMatrix.Identity;
            var dst = matrix.MapRect(SKRect.Create(0, 0, width, height));
            var result = new SKBitmap(Math.Max(1, (int)Math.Round(dst.Width)), Math.Max(1, (int)Math.Round(dst.Height)));
            using (var canvas = new SKCanvas(result))
            {
                canvas.SetMatrix(matrix.PostConcat(SKMatrix.CreateTranslation(-dst.Left, -dst.Top)));
                canvas.DrawBitmap(source.Sk, src, SKRect.Create(0, 0, width, height),
                    filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest), null);
            }
            return new Bitmap(result);
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(SKEncodedImageFormat f) { Format = f; }
            public static readonly CompressFormat Jpeg = new CompressFormat(SKEncodedImageFormat.Jpeg), Png = new CompressFormat(SKEncodedImageFormat.Png);
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName)) return null;
            using (var s = File.OpenRead(pathName)) return Decode(s, opts);
        }

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(new MemoryStream(data, offset, length), null);

        public static Bitmap DecodeStream(Stream stream) => stream == null ? null : Decode(stream, null);

        /// <summary>A drawable/mipmap of the app; a placeholder square when its file is no image.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var f = ResourceFiles.File(id);
            var b = f == null || f.EndsWith(".xml") ? null : DecodeFile(f);
            if (b != null) return b;
            // Android answers null when the resource is no image; here a 48 by 48 gray square
            // comes back instead.
            var sk = new SKBitmap(48, 48);
            sk.Erase(SKColors.Gray);
            return new Bitmap(sk);
        }

        /// <summary>Decodes like the phone: InSampleSize rounded down to a power of two, bounds only on request.</summary>
        static Bitmap Decode(Stream s, Options o)
        {
            var ms = new MemoryStream();
            s.CopyTo(ms);
            ms.Position = 0;
            using (var codec = SKCodec.Create(ms))
            {
                if (codec == null) { if (o != null) o.OutWidth = o.OutHeight = -1; return null; }
                int sample = 1;
                while (sample * 2 <= Math.Max(1, o?.InSampleSize ?? 1)) sample *= 2;
                int w = codec.Info.Width / sample, h = codec.Info.Height / sample;
                if (o != null) { o.OutWidth = w; o.OutHeight = h; }
                if (o?.InJustDecodeBounds == true) return null;
                var full = SKBitmap.Decode(codec);
                if (full == null || sample == 1) return full == null ? null : new Bitmap(full);
                var small = full.Resize(new SKImageInfo(w, h), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
                full.Dispose();
                return new Bitmap(small);
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    using Android.Content;

    /// <summary>A background or image: described by what it is ("@drawable/border", a colour).</summary>
    public class Drawable : Java.Lang.Object
    {
        readonly string what;
        public Drawable(string what) { this.what = what; }
        public override string ToString() => what;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) : base(color.ToString()) { Color = color; }
        public Color Color { get; }
    }

    public sealed class Icon : Java.Lang.Object
    {
        Icon(int resId) { ResId = resId; }
        public int ResId { get; }
        public static Icon CreateWithResource(Context context, int resId) => new Icon(resId);
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object { }
}
