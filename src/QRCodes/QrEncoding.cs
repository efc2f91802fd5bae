/*
 * Turns an invoice's QR fields into the text of a QR code and back. Encode picks one of four forms
 * by the encoding-type name: three of them build on the same labelled clear text, one line per
 * field, and the signed form appends an HMAC-SHA256 of the Base64 payload. Decode reverses the
 * clear-text forms and checks the signature when there is one, and DecodeTlv reverses the tag,
 * length and value form. Malformed input throws FormatException with a short reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ValbeRio.QRCodes
{
    /// <summary>The fields an invoice's QR code carries.</summary>
    public class QrInvoice
    {
        public string Seller { get; set; }
        public string VatNumber { get; set; }
        public string InvoiceNo { get; set; }
        public string Timestamp { get; set; }
        public string Total { get; set; }
        public string VatTotal { get; set; }
    }

    /// <summary>What a pasted code decodes to: its fields, whether it is signed and whether the signature matches.</summary>
    public class QrDecoded
    {
        public QrInvoice Invoice { get; set; }
        public bool Signed { get; set; }
        public bool Intact { get; set; }
    }

    /// <summary>
    /// The encodings of Settings.EncodingType: ClearText, Base64, SignedBase64 (Base64 payload "." HMAC-SHA256 signature)
    /// and TlvBase64 (ZATCA: tag, length and UTF-8 value for tags 1 to 5, in Base64).
    /// </summary>
    public static class QrEncoding
    {
        /// <summary>
        /// This order sets the line order of the clear text and must match the values array in
        /// ClearText; ParseClearText requires every one of these labels.
        /// </summary>
        private static readonly string[] Labels = { "Seller", "VAT No", "Invoice", "Time", "Total", "VAT" };

        public static string Encode(QrInvoice invoice, string encodingType, string key)
        {
            switch (encodingType)
            {
                case "ClearText":
                    return ClearText(invoice);
                case "Base64":
                    return ToBase64(ClearText(invoice));
                case "TlvBase64":
                    return Tlv(invoice);
                // Any name not matched above, SignedBase64 included, gets the signed form.
                default:
                    string payload = ToBase64(ClearText(invoice));
                    // Produces "payload.signature" with both parts in Base64. Base64 never
                    // contains a dot, so Decode can split the result on the single dot.
                    return payload + "." + Sign(payload, key);
            }
        }

        /// <summary>Decodes a ClearText, Base64 or SignedBase64 code; text that is none of them throws FormatException.</summary>
        public static QrDecoded Decode(string code, string key)
        {
            code = (code ?? "").Trim();
            string[] parts = code.Split('.');
            // Exactly two dot-separated parts and no colon mark a signed code, because clear text
            // always contains colons and plain Base64 contains no dot.
            if (parts.Length == 2 && !code.Contains(':'))
            {
                return new QrDecoded
                {
                    Invoice = ParseClearText(FromBase64(parts[0])),
                    Signed = true,
                    Intact = CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(parts[0], key)), Encoding.ASCII.GetBytes(parts[1]))
                };
            }
            // Text with a colon is read as clear text; anything else must be Base64 of clear text.
            string text = code.Contains(':') ? code : FromBase64(code);
            return new QrDecoded { Invoice = ParseClearText(text) };
        }

        /// <summary>Decodes a ZATCA TLV code (tags 1 to 5); anything else throws FormatException.</summary>
        public static QrInvoice DecodeTlv(string code)
        {
            byte[] bytes;
            try { bytes = Convert.FromBase64String((code ?? "").Trim()); }
            catch (FormatException) { throw new FormatException("The text is not Base64."); }

            var tags = new Dictionary<int, string>();
            for (int i = 0; i < bytes.Length;)
            {
                // Each record needs a tag byte and a length byte, followed by that many value
                // bytes. For example, bytes 01 03 'A' 'B' 'C' give tag 1 = "ABC" and move i
                // forward by 5.
                if (i + 2 > bytes.Length || i + 2 + bytes[i + 1] > bytes.Length)
                    throw new FormatException("The TLV data is cut short.");
                // A repeated tag keeps its last value; tags outside 1 to 5 are read but not used.
                tags[bytes[i]] = Encoding.UTF8.GetString(bytes, i + 2, bytes[i + 1]);
                i += 2 + bytes[i + 1];
            }
            if (!Enumerable.Range(1, 5).All(tags.ContainsKey))
                throw new FormatException("The code lacks one of ZATCA's tags 1 to 5.");
            // The TLV form carries no invoice number, so InvoiceNo is left null.
            return new QrInvoice { Seller = tags[1], VatNumber = tags[2], Timestamp = tags[3], Total = tags[4], VatTotal = tags[5] };
        }

        private static string ClearText(QrInvoice i)
        {
            string[] values = { i.Seller, i.VatNumber, i.InvoiceNo, i.Timestamp, i.Total, i.VatTotal };
            // For example, Seller "X" becomes the line "Seller: X"; the lines are joined with \n
            // and there is no trailing newline.
            return string.Join("\n", Labels.Select((label, n) => label + ": " + values[n]));
        }

        private static QrInvoice ParseClearText(string text)
        {
            var fields = new Dictionary<string, string>();
            foreach (string line in text.Split('\n'))
            {
                // Splits at the first ": ", so a value may itself contain ": ". Lines without it,
                // or starting with it, are skipped, and TrimEnd removes the \r left by \r\n line
                // endings.
                int colon = line.IndexOf(": ", StringComparison.Ordinal);
                if (colon > 0)
                    fields[line.Substring(0, colon)] = line.Substring(colon + 2).TrimEnd('\r');
            }
            // Extra labels are allowed, but a missing one rejects the text.
            if (!Labels.All(fields.ContainsKey))
                throw new FormatException("The text is not an invoice QR code.");
            return new QrInvoice
            {
                Seller = fields["Seller"], VatNumber = fields["VAT No"], InvoiceNo = fields["Invoice"],
                Timestamp = fields["Time"], Total = fields["Total"], VatTotal = fields["VAT"]
            };
        }

        private static string Tlv(QrInvoice i)
        {
            using (var stream = new MemoryStream())
            {
                // Tags 1 to 5 are seller, VAT number, time, total and VAT total, in that order; a
                // null value is written as an empty value.
                string[] values = { i.Seller, i.VatNumber, i.Timestamp, i.Total, i.VatTotal };
                for (int tag = 1; tag <= values.Length; tag++)
                {
                    byte[] value = Encoding.UTF8.GetBytes(values[tag - 1] ?? "");
                    // The length field is a single byte, so a value longer than 255 UTF-8 bytes
                    // cannot be written.
                    if (value.Length > 255)
                        throw new ArgumentException($"TLV tag {tag} is longer than 255 bytes.");
                    stream.WriteByte((byte)tag);
                    stream.WriteByte((byte)value.Length);
                    stream.Write(value, 0, value.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private static string Sign(string payload, string key)
        {
            // The key must be Base64 text, otherwise Convert.FromBase64String throws
            // FormatException.
            using (var hmac = new HMACSHA256(Convert.FromBase64String(key)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(payload)));
        }

        private static string ToBase64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static string FromBase64(string text)
        {
            // Bad Base64 is reported with the same FormatException message as bad clear text.
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(text)); }
            catch (FormatException) { throw new FormatException("The text is not an invoice QR code."); }
        }
    }
}
