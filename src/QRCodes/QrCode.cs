/*
 * Builds invoice QR text through QrEncoding in the encoding named by the EncodingType setting,
 * signed with a key that is created on first use and kept in the settings, and renders any text as
 * a frozen bitmap at error-correction level Q.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Media.Imaging;
using QRCoder;

namespace ValbeRio.QRCodes
{
    /// <summary>The invoice QR code in the encoding the admin chose, its signing key and its image.</summary>
    public static class QrCode
    {
        /// <summary>The SignedBase64 key: made once, then kept in the settings.</summary>
        public static string SigningKey()
        {
            if (string.IsNullOrEmpty(Properties.Settings.Default.QrSigningKey))
            {
                // 32 random bytes from the cryptographic generator, Base64-encoded; saving at once
                // keeps the same key across runs, so the verify window can still check codes
                // signed earlier.
                Properties.Settings.Default.QrSigningKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
                Properties.Settings.Default.Save();
            }
            return Properties.Settings.Default.QrSigningKey;
        }

        public static string ForInvoice(QrInvoice invoice) => QrEncoding.Encode(invoice, Properties.Settings.Default.EncodingType, SigningKey());

        public static BitmapImage Image(string text)
        {
            using (var generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image no longer needs the
                // MemoryStream, and Freeze makes it usable from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(new PngByteQRCode(data).GetGraphic(5));
                image.EndInit();
                image.Freeze();
                return image;
            }
        }
    }
}
