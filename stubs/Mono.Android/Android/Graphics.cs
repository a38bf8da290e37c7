// Stands in for Android.Graphics of Mono.Android: bitmaps decoded from files and the app's drawables, and the drawables renderers set.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public class Bitmap
    {
        Bitmap(string source, int width, int height)
        {
            Source = source;
            Width = width;
            Height = height;
        }

        public string Source { get; }

        public int Width { get; }

        public int Height { get; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
            {
                throw new Java.Lang.NullPointerException("src");
            }
            return new Bitmap(src.Source, dstWidth, dstHeight);
        }

        /// <summary>
        /// Only a header is read, with no pixels decoded: a PNG gives its stored size, a JPEG gives
        /// 0 by 0, anything else null.
        /// </summary>
        internal static Bitmap Decode(string source, Stream stream)
        {
            var header = new byte[24];
            int read = stream.Read(header, 0, header.Length);
            if (read == 24 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
            {
                return new Bitmap(source, ReadInt(header, 16), ReadInt(header, 20));
            }
            if (read >= 2 && header[0] == 0xFF && header[1] == 0xD8)
            {
                return new Bitmap(source, 0, 0);
            }
            return null;
        }

        static int ReadInt(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            if (string.IsNullOrEmpty(pathName) || !File.Exists(pathName))
            {
                return null;
            }
            using (var stream = File.OpenRead(pathName))
            {
                return Bitmap.Decode(System.IO.Path.GetFileName(pathName), stream);
            }
        }

        public static Bitmap DecodeResource(Resources res, int id)
        {
            using (var stream = res.OpenRawResource(id))
            {
                return Bitmap.Decode(res.GetResourceEntryName(id), stream);
            }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }

    public class GradientDrawable : Drawable
    {
        public float[] CornerRadii { get; private set; }

        public void SetCornerRadii(float[] radii)
        {
            CornerRadii = radii;
        }
    }
}
