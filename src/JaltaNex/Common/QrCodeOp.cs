/*
 * Renders QR codes as bitmaps that the caller must dispose. QrCodeEncoderUtil uses fixed encoder
 * settings and pads the encoder's image with a white quiet zone. CreateQrCodeWithLogo takes the
 * settings and an output size and scales the code into a square white canvas with
 * nearest-neighbour sampling. If the logo icon exists on disk, it is drawn in the centre on a
 * white backing square. Both methods dispose the encoder's intermediate image and return a new
 * bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text;
using ThoughtWorks.QRCode.Codec;

namespace JaltaNex.Common
{
    /// <summary>
    /// 二维码生成
    /// </summary>
    public static class QrCodeOp
    {
        /// <summary>
        /// 生成二维码图片：字节模式（UTF-8），纠错级别 M，每个模块 4 像素，版本自动，四周留 4 个模块的白边
        /// </summary>
        /// <param name="qrCodeContent">二维码内容</param>
        /// <returns>新建的图片，由调用方释放</returns>
        public static Bitmap QrCodeEncoderUtil(string qrCodeContent)
        {
            // Pixels per module; the border below is four modules of this size.
            const int scale = 4;
            var encoder = new QRCodeEncoder
            {
                QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE,
                QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M,
                QRCodeScale = scale,
                QRCodeVersion = 0
            };
            // Null content is encoded as an empty string.
            using (Bitmap code = encoder.Encode(qrCodeContent ?? string.Empty, Encoding.UTF8))
            {
                // Four modules of quiet zone, 4 × 4 = 16 pixels per side, so a 100-pixel code
                // gives a 132-pixel image.
                int border = 4 * scale;
                var bitmap = new Bitmap(code.Width + 2 * border, code.Height + 2 * border);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    g.DrawImageUnscaled(code, border, border);
                }
                return bitmap;
            }
        }

        /// <summary>
        /// 生成带 Logo 的二维码图片：二维码缩放到 size×size 的白底图片中（四周留 border 像素），
        /// Logo 居中，边长为二维码的 1/5；Logo 文件不存在时生成不带 Logo 的二维码
        /// </summary>
        /// <param name="content">二维码内容</param>
        /// <param name="encodeMode">编码模式</param>
        /// <param name="errorCorrect">纠错级别</param>
        /// <param name="scale">每个模块的像素数（缩放前）</param>
        /// <param name="version">二维码版本（1-40，0 为自动；内容放不下时自动加大）</param>
        /// <param name="size">输出图片边长（像素），不大于 2×border 时取二维码原始尺寸加白边</param>
        /// <param name="border">四周白边（像素）</param>
        /// <param name="logoPath">Logo 图标（.ico）的物理路径</param>
        /// <returns>新建的图片，由调用方释放</returns>
        public static Bitmap CreateQrCodeWithLogo(string content, QRCodeEncoder.ENCODE_MODE encodeMode,
            QRCodeEncoder.ERROR_CORRECTION errorCorrect, int scale, int version, int size, int border, string logoPath)
        {
            var encoder = new QRCodeEncoder
            {
                QRCodeEncodeMode = encodeMode,
                QRCodeErrorCorrect = errorCorrect,
                QRCodeScale = scale,
                QRCodeVersion = version
            };
            // A negative border is treated as zero.
            border = Math.Max(0, border);
            using (Bitmap code = encoder.Encode(content ?? string.Empty, Encoding.UTF8))
            {
                // e.g. size 300 and border 10 draw a 280×280 code inside a 300×300 image; with
                // size 20 and border 10, 20 is not above 20, so the encoder's width is used and
                // the image is that width plus 20.
                int inner = size > 2 * border ? size - 2 * border : code.Width;
                var bitmap = new Bitmap(inner + 2 * border, inner + 2 * border);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    // Nearest-neighbour sampling with a half-pixel offset keeps module edges sharp
                    // when scaling, with no blur between black and white.
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    g.DrawImage(code, new Rectangle(border, border, inner, inner));

                    // The logo is skipped when the path is empty or the file is missing; a file
                    // that is not a readable icon still throws.
                    if (!string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
                    {
                        using (Image logo = LoadLogo(logoPath))
                        {
                            // For inner 280 the logo is 56 pixels, the pad is max(2, 5) = 5, and
                            // the white backing square is 66 pixels.
                            int logoSize = inner / 5;
                            int pad = Math.Max(2, logoSize / 10);
                            // The logo is centred in the code area and offset by the border: (280
                            // − 56) / 2 + 10 = 122.
                            int x = border + (inner - logoSize) / 2;
                            int y = border + (inner - logoSize) / 2;
                            // Bicubic sampling is switched on only now, so the logo scales
                            // smoothly while the code was drawn with sharp edges.
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            // Clears the modules under and around the logo so it sits on white.
                            g.FillRectangle(Brushes.White, x - pad, y - pad, logoSize + 2 * pad, logoSize + 2 * pad);
                            g.DrawImage(logo, new Rectangle(x, y, logoSize, logoSize));
                        }
                    }
                }
                return bitmap;
            }
        }

        /// <summary>
        /// 读取 .ico Logo：取最接近 256×256 的图标
        /// </summary>
        private static Image LoadLogo(string logoPath)
        {
            // Requests the 256×256 image in the icon, or the nearest size the file holds; ToBitmap
            // returns a new Bitmap that is still usable after the icon is disposed.
            using (var icon = new Icon(logoPath, 256, 256))
            {
                return icon.ToBitmap();
            }
        }
    }
}
