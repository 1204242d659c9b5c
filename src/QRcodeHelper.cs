/*
 * Renders text as a QR code image: ZXing encodes the text into a bit matrix, which is expanded
 * into a 32-bit BGRA pixel buffer and returned as a frozen BitmapSource.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace mdaTool
{
    public class QRcodeHelper
    {
        /// <summary>
        /// Draws text as a black-on-white QR code of the given pixel size, ready for Image.Source.
        /// </summary>
        public ImageSource CreateQRCodeImage(string text, int width, int height)
        {
            BitMatrix matrix = new QRCodeWriter().encode(text, BarcodeFormat.QR_CODE, width, height);

            // Bgra32 uses four bytes per pixel; for example, a matrix 200 pixels wide gives a
            // stride of 800 bytes.
            int stride = matrix.Width * 4;
            byte[] pixels = new byte[stride * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
            {
                for (int x = 0; x < matrix.Width; x++)
                {
                    byte value = matrix[x, y] ? (byte)0 : (byte)255;
                    int offset = y * stride + x * 4;
                    pixels[offset] = value;
                    pixels[offset + 1] = value;
                    pixels[offset + 2] = value;
                    pixels[offset + 3] = 255;
                }
            }

            BitmapSource bitmap = BitmapSource.Create(matrix.Width, matrix.Height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
            // Freezing makes the bitmap immutable, so threads other than the one that created it
            // can use it.
            bitmap.Freeze();
            return bitmap;
        }
    }
}
