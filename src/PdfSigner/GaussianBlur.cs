/*
 * Blurs an image with a normalized one-dimensional Gaussian kernel that the constructor builds
 * once. ProcessImage redraws the source into a new 32bpp ARGB bitmap and copies its locked pixel
 * bytes into an array. It then runs a horizontal and then a vertical Convolve pass over that
 * array, writes the result back and returns the new bitmap. The source image is not changed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PdfSigner
{
    /// <summary>
    /// 模糊方向
    /// </summary>
    public enum BlurType
    {
        /// <summary>
        /// This is the only value, and ProcessImage convolves only when it is set.
        /// </summary>
        Both,
    }

    /// <summary>
    /// 高斯模糊：半径 radius 的可分离高斯核（sigma = radius/3），BlurType.Both 先水平后垂直卷积，
    /// ARGB 四个通道分别处理，边缘像素取最近的像素。
    /// </summary>
    public class GaussianBlur
    {
        private readonly int _radius;
        private readonly BlurType _blurType;
        private readonly double[] _kernel;

        public GaussianBlur(int radius, BlurType type)
        {
            // Radii below 1 are raised to 1, and sigma is at least 0.5. So radius 1 gives sigma
            // 0.5, and radius 3 gives sigma 1.0.
            _radius = radius < 1 ? 1 : radius;
            _blurType = type;
            double sigma = Math.Max(_radius / 3.0, 0.5);
            _kernel = new double[_radius * 2 + 1];
            double total = 0;
            for (int i = -_radius; i <= _radius; i++)
            {
                double w = Math.Exp(-(i * i) / (2 * sigma * sigma));
                _kernel[i + _radius] = w;
                total += w;
            }
            for (int i = 0; i < _kernel.Length; i++)
                _kernel[i] /= total;
        }

        public Image ProcessImage(Image src)
        {
            int width = src.Width;
            int height = src.Height;
            // Drawing into a fresh 32bpp ARGB bitmap fixes the layout at 4 bytes per pixel in B,
            // G, R, A order, which Convolve relies on.
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.DrawImage(src, new Rectangle(0, 0, width, height));
            }

            Rectangle rect = new Rectangle(0, 0, width, height);
            BitmapData data = bmp.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            int stride = data.Stride;
            // Stride is the byte length of one locked row, and pixels are addressed as row*stride
            // + x*4.
            byte[] pixels = new byte[stride * height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);

            if (_blurType == BlurType.Both)
            {
                pixels = Convolve(pixels, width, height, stride, true);
                pixels = Convolve(pixels, width, height, stride, false);
            }

            Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
            bmp.UnlockBits(data);
            return bmp;
        }

        private byte[] Convolve(byte[] src, int width, int height, int stride, bool horizontal)
        {
            // Each pass writes to a separate array, so it reads only unmodified input pixels.
            byte[] dst = new byte[src.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double b = 0, g = 0, r = 0, a = 0;
                    for (int k = -_radius; k <= _radius; k++)
                    {
                        // A neighbour that falls outside the image is clamped to the nearest edge
                        // pixel.
                        int sx = horizontal ? Math.Min(Math.Max(x + k, 0), width - 1) : x;
                        int sy = horizontal ? y : Math.Min(Math.Max(y + k, 0), height - 1);
                        int p = sy * stride + sx * 4;
                        double w = _kernel[k + _radius];
                        b += src[p] * w;
                        g += src[p + 1] * w;
                        r += src[p + 2] * w;
                        a += src[p + 3] * w;
                    }
                    int o = y * stride + x * 4;
                    dst[o] = (byte)Math.Round(b);
                    dst[o + 1] = (byte)Math.Round(g);
                    dst[o + 2] = (byte)Math.Round(r);
                    dst[o + 3] = (byte)Math.Round(a);
                }
            }
            return dst;
        }
    }
}
