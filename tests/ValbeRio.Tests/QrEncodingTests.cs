/*
 * Checks the QR encodings of an invoice. The clear-text, Base64 and signed forms must decode back
 * to the same fields, and only signed codes may report being intact. The TLV form must match an
 * exact byte layout. Altered codes, codes checked with another key and text that is not a code are
 * all tested.
 */
using System.Security.Cryptography;
using System.Text;
using ValbeRio.QRCodes;
using Xunit;

namespace ValbeRio.Tests
{
    public class QrEncodingTests
    {
        /// <summary>
        /// A fresh random 32-byte key for each test run, so no result depends on a fixed key.
        /// </summary>
        private static readonly string Key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

        private static QrInvoice Invoice() => new QrInvoice
        {
            Seller = "Bobs Records", VatNumber = "310122393500003", InvoiceNo = "I001-261210-00007",
            Timestamp = "2026-12-10T14:05:00", Total = "1000.00", VatTotal = "150.00"
        };

        /// <summary>
        /// The expected clear-text form: one "Label: value" line for each field, joined by "\n".
        /// </summary>
        private const string Clear = "Seller: Bobs Records\nVAT No: 310122393500003\nInvoice: I001-261210-00007\nTime: 2026-12-10T14:05:00\nTotal: 1000.00\nVAT: 150.00";

        private static void AssertSame(QrInvoice expected, QrInvoice actual, bool withInvoiceNo = true)
        {
            Assert.Equal(expected.Seller, actual.Seller);
            Assert.Equal(expected.VatNumber, actual.VatNumber);
            if (withInvoiceNo) Assert.Equal(expected.InvoiceNo, actual.InvoiceNo);
            Assert.Equal(expected.Timestamp, actual.Timestamp);
            Assert.Equal(expected.Total, actual.Total);
            Assert.Equal(expected.VatTotal, actual.VatTotal);
        }

        [Theory]
        [InlineData("ClearText", false)]
        [InlineData("Base64", false)]
        [InlineData("SignedBase64", true)]
        public void Each_encoding_round_trips_the_invoice_fields(string encoding, bool signed)
        {
            string code = QrEncoding.Encode(Invoice(), encoding, Key);
            // The Base64 forms are the clear text's UTF-8 bytes in Base64.
            string form = encoding == "ClearText" ? Clear : Convert.ToBase64String(Encoding.UTF8.GetBytes(Clear));
            // A signed code is the Base64 form, then ".", then a signature.
            if (signed) Assert.StartsWith(form + ".", code); else Assert.Equal(form, code);

            QrDecoded decoded = QrEncoding.Decode(code, Key);

            AssertSame(Invoice(), decoded.Invoice);
            Assert.Equal(signed, decoded.Signed);
            // An unsigned code never counts as intact; only a signature that checks out does.
            Assert.Equal(signed, decoded.Intact);
        }

        [Fact]
        public void A_clear_text_code_with_one_dot_is_read_as_clear_text()
        {
            var invoice = Invoice();
            invoice.Total = "10.50";
            // With Total "10.50" and VatTotal "2" the text holds exactly one dot. It then splits
            // into two parts, as "payload.signature" would, yet it must still be read as clear
            // text.
            invoice.VatTotal = "2";

            QrDecoded decoded = QrEncoding.Decode(QrEncoding.Encode(invoice, "ClearText", Key), Key);

            AssertSame(invoice, decoded.Invoice);
            Assert.False(decoded.Signed);
        }

        [Fact]
        public void Tlv_matches_the_zatca_byte_layout_and_round_trips()
        {
            string code = QrEncoding.Encode(Invoice(), "TlvBase64", Key);
            var expected = new List<byte>();
            string[] values = { "Bobs Records", "310122393500003", "2026-12-10T14:05:00", "1000.00", "150.00" };
            // Each of tags 1 to 5 is one tag byte, one length byte and the UTF-8 value. The values
            // are ASCII, so their character count equals their byte count. The invoice number has
            // no tag.
            for (int tag = 1; tag <= 5; tag++)
                expected.AddRange(new[] { (byte)tag, (byte)values[tag - 1].Length }.Concat(Encoding.UTF8.GetBytes(values[tag - 1])));

            Assert.Equal(expected.ToArray(), Convert.FromBase64String(code));
            // The invoice number is skipped because TLV does not carry it.
            AssertSame(Invoice(), QrEncoding.DecodeTlv(code), withInvoiceNo: false);
        }

        [Fact]
        public void A_changed_signed_code_is_not_intact()
        {
            string code = QrEncoding.Encode(Invoice(), "SignedBase64", Key);
            string[] parts = code.Split('.');
            var changed = Invoice();
            changed.Total = "1.00";
            // The changed invoice's Base64 with the original signature appended must fail the
            // check.
            string forged = QrEncoding.Encode(changed, "Base64", Key) + "." + parts[1];

            Assert.False(QrEncoding.Decode(forged, Key).Intact);
            // An unchanged code checked with another random key is not intact either.
            Assert.False(QrEncoding.Decode(code, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))).Intact);
        }

        [Theory]
        [InlineData("hello world")]
        [InlineData("not: an invoice")]
        [InlineData("aGVsbG8=")]
        public void Text_that_is_not_a_code_is_refused(string text)
        {
            // Covers plain text, text shaped like one label line, and valid Base64 that holds no
            // invoice.
            Assert.Throws<FormatException>(() => QrEncoding.Decode(text, Key));
            Assert.Throws<FormatException>(() => QrEncoding.DecodeTlv(text));
        }

        [Fact]
        public void A_tlv_code_without_tag_5_is_refused()
        {
            byte[] bytes = Convert.FromBase64String(QrEncoding.Encode(Invoice(), "TlvBase64", Key));
            // Dropping the last 8 bytes (the tag byte, the length byte and the six bytes of
            // "150.00") leaves only tags 1 to 4.
            string withoutVat = Convert.ToBase64String(bytes, 0, bytes.Length - 2 - "150.00".Length);

            Assert.Contains("tags 1 to 5", Assert.Throws<FormatException>(() => QrEncoding.DecodeTlv(withoutVat)).Message);
        }
    }
}
