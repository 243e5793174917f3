/*
 * Decodes image bytes into a bitmap that is shrunk by a power-of-two factor to suit a requested
 * size, and turns an existing bitmap into a new, rotated one.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;

namespace LanleLio.Droid
{
    public static class BitmapHelpers
    {
        public static async Task<Bitmap> GetImageForDisplay(byte[] data, int reqWidth, int reqHeight)
        {
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            await BitmapFactory.DecodeByteArrayAsync(data, 0, data.Length, options);

            options.InSampleSize = 1;
            // Doubles the factor while a further halving still leaves both sides at or above the
            // request. For example, 4000x3000 requested at 1000x750 goes 1, 2, 4 and stops because
            // 500 < 1000.
            while (options.OutWidth / (options.InSampleSize * 2) >= reqWidth && options.OutHeight / (options.InSampleSize * 2) >= reqHeight)
            {
                options.InSampleSize *= 2;
            }
            // Must be reset, or the second decode would again return only the bounds and no
            // bitmap.
            options.InJustDecodeBounds = false;

            return await BitmapFactory.DecodeByteArrayAsync(data, 0, data.Length, options);
        }

        public static Bitmap RotateImage(Bitmap source, int degrees)
        {
            Matrix matrix = new Matrix();
            matrix.PostRotate(degrees);
            return Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height, matrix, true);
        }
    }
}
