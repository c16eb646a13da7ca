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
        /// Error correction level: L 7%, M 15%, Q 25%, H 30% of the symbol can be restored.
        /// </summary>
        public enum ERROR_CORRECTION
        {
            /// <summary>About 7% recoverable.</summary>
            L,
            /// <summary>About 15% recoverable.</summary>
            M,
            /// <summary>About 25% recoverable.</summary>
            Q,
            /// <summary>About 30% recoverable.</summary>
            H
        }

        /// <summary>
        /// Creates an encoder: byte mode, level M, 4 pixels a module, smallest version that fits.
        /// </summary>
        public QRCodeEncoder()
        {
            QRCodeEncodeMode = ENCODE_MODE.BYTE;
            QRCodeErrorCorrect = ERROR_CORRECTION.M;
            QRCodeScale = 4;
            QRCodeVersion = 0;
        }

        /// <summary>
        /// Data encoding mode (only <see cref="ENCODE_MODE.BYTE"/>).
        /// </summary>
        public ENCODE_MODE QRCodeEncodeMode { get; set; }

        /// <summary>
        /// Error correction level.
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
        /// <param name="encoding">Byte encoding of the text; only UTF-8 is supported.</param>
        /// <returns>A new bitmap owned by the caller.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="content"/> is null.</exception>
        /// <exception cref="NotSupportedException">The encoding is not UTF-8.</exception>
        /// <exception cref="QRCoder.Exceptions.DataTooLongException">The text does not fit even version 40.</exception>
        public Bitmap Encode(string content, Encoding encoding)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            if (encoding != null && encoding.CodePage != Encoding.UTF8.CodePage)
            {
                throw new NotSupportedException("Only UTF-8 is supported.");
            }

            QRCodeGenerator.ECCLevel level;
            switch (QRCodeErrorCorrect)
            {
                case ERROR_CORRECTION.L: level = QRCodeGenerator.ECCLevel.L; break;
                case ERROR_CORRECTION.Q: level = QRCodeGenerator.ECCLevel.Q; break;
                case ERROR_CORRECTION.H: level = QRCodeGenerator.ECCLevel.H; break;
                default: level = QRCodeGenerator.ECCLevel.M; break;
            }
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
