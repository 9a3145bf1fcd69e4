/*
 * Turns a bitmap into black and white in place. ToGrey writes a luminance grey into each pixel.
 * Thresholding then builds a histogram of those greys, picks an Otsu threshold and sets each pixel
 * to 0 or 255. Alpha is kept in both steps.
 */
using System.Drawing;

namespace PdfSigner
{
    /// <summary>
    /// 图片灰度化和二值化，用于印章图片比较
    /// </summary>
    public class BMP2Gray
    {
        /// <summary>
        /// 灰度化：每个像素换成 0.299R+0.587G+0.114B 的灰度，保留透明度
        /// </summary>
        public static void ToGrey(Bitmap bmp)
        {
            for (int i = 0; i < bmp.Width; i++)
            {
                for (int j = 0; j < bmp.Height; j++)
                {
                    Color c = bmp.GetPixel(i, j);
                    // The weights sum to 1, so gray stays within 0..255. The cast truncates: pure
                    // red (255,0,0) gives 76.245, which becomes 76.
                    int gray = (int)(c.R * 0.299 + c.G * 0.587 + c.B * 0.114);
                    bmp.SetPixel(i, j, Color.FromArgb(c.A, gray, gray, gray));
                }
            }
        }

        /// <summary>
        /// 二值化：按灰度直方图求最大类间方差(Otsu)阈值，高于阈值的像素为白，否则为黑。
        /// 须先调用 ToGrey。
        /// </summary>
        public static void Thresholding(Bitmap bmp)
        {
            int[] histogram = new int[256];
            for (int i = 0; i < bmp.Width; i++)
                for (int j = 0; j < bmp.Height; j++)
                    histogram[bmp.GetPixel(i, j).R]++;

            int total = bmp.Width * bmp.Height;
            double sum = 0;
            for (int t = 0; t < 256; t++)
                sum += t * histogram[t];

            double sumB = 0, maxVar = -1;
            int wB = 0, threshold = 0;
            for (int t = 0; t < 256; t++)
            {
                wB += histogram[t];
                if (wB == 0) continue;
                int wF = total - wB;
                if (wF == 0) break;
                sumB += t * histogram[t];
                double mB = sumB / wB;
                double mF = (sum - sumB) / wF;
                // This is the between-class variance wB*wF*(mB-mF)^2. Only a strictly larger value
                // moves the threshold, so ties keep the lowest t. Example: with half the pixels at
                // 10 and half at 200, the maximum is at t=10. Levels 11..199 add no pixels and
                // give the same variance, so the threshold stays at 10.
                double var = (double)wB * wF * (mB - mF) * (mB - mF);
                if (var > maxVar)
                {
                    maxVar = var;
                    threshold = t;
                }
            }

            for (int i = 0; i < bmp.Width; i++)
            {
                for (int j = 0; j < bmp.Height; j++)
                {
                    Color c = bmp.GetPixel(i, j);
                    int v = c.R > threshold ? 255 : 0;
                    bmp.SetPixel(i, j, Color.FromArgb(c.A, v, v, v));
                }
            }
        }
    }
}
