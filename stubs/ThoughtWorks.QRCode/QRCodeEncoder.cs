// Stand-in for the ThoughtWorks.QRCode library (not served on NuGet), drawing through QRCoder.
// Only the members that JaltaNex calls are provided.
using System;
using System.Drawing;
using System.Text;
using QRCoder;
using QRCoderCode = QRCoder.QRCode;

namespace ThoughtWorks.QRCode.Codec
{
    /// <summary>
    /// QR code encoder: set the properties, then call <see cref="Encode(string, Encoding)"/>.
    /// </summary>
    public class QRCodeEncoder
    {
        /// <summary>
        /// Data encoding mode of the symbol.
        /// </summary>
        public enum ENCODE_MODE
        {
            /// <summary>8-bit byte mode (the text is written as UTF-8 bytes).</summary>
            BYTE
        }

        /// <summary>
        /// Error correction level: with M, 15% of the symbol can be restored.
        /// </summary>
        public enum ERROR_CORRECTION
        {
            /// <summary>About 15% recoverable.</summary>
            M
        }

        /// <summary>
        /// Data encoding mode (only <see cref="ENCODE_MODE.BYTE"/>).
        /// </summary>
        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        /// <summary>
        /// Error correction level (only <see cref="ERROR_CORRECTION.M"/>).
        /// </summary>
        public ERROR_CORRECTION QRCodeErrorCorrect { get; set; }

        /// <summary>
        /// Size of one module in pixels (at least 1).
        /// </summary>
        public int QRCodeScale { get; set; }

        /// <summary>
        /// Symbol version 1-40 (21 + 4 × (version − 1) modules a side); 0 picks the smallest
        /// version that holds the data. When the data does not fit the version asked for, the
        /// smallest version that holds it is used instead.
        /// </summary>
        public int QRCodeVersion { get; set; }

        /// <summary>
        /// Draws the QR code of <paramref name="content"/>: black modules on white,
        /// <see cref="QRCodeScale"/> pixels each, without a quiet zone (callers add the margin).
        /// </summary>
        /// <param name="content">Text to encode.</param>
        /// <param name="encoding">Byte encoding of the text (callers pass UTF-8, which QRCoder writes).</param>
        /// <returns>A new bitmap owned by the caller.</returns>
        /// <exception cref="QRCoder.Exceptions.DataTooLongException">The text does not fit even version 40.</exception>
        public Bitmap Encode(string content, Encoding encoding)
        {
            QRCodeGenerator.ECCLevel level = QRCodeGenerator.ECCLevel.M;
            int version = QRCodeVersion >= 1 && QRCodeVersion <= 40 ? QRCodeVersion : -1;

            using (var generator = new QRCodeGenerator())
            {
                // The smallest version that holds the data; a larger version asked for is honoured.
                QRCodeData data = generator.CreateQrCode(content, level, true, false, QRCodeGenerator.EciMode.Default, -1);
                if (version > data.Version)
                {
                    data.Dispose();
                    data = generator.CreateQrCode(content, level, true, false, QRCodeGenerator.EciMode.Default, version);
                }
                using (data)
                using (var code = new QRCoderCode(data))
                {
                    return code.GetGraphic(Math.Max(1, QRCodeScale), Color.Black, Color.White, false);
                }
            }
        }
    }
}
