using System.Security.Cryptography;
using System.Text;
using ValbeRio.QRCodes;
using Xunit;

namespace ValbeRio.Tests
{
    public class QrEncodingTests
    {
        private static readonly string Key = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

        private static QrInvoice Invoice() => new QrInvoice
        {
            Seller = "Bobs Records", VatNumber = "310122393500003", InvoiceNo = "I001-261210-00007",
            Timestamp = "2026-12-10T14:05:00", Total = "1000.00", VatTotal = "150.00"
        };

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

            QrDecoded decoded = QrEncoding.Decode(code, Key);

            AssertSame(Invoice(), decoded.Invoice);
            Assert.Equal(signed, decoded.Signed);
            Assert.Equal(signed, decoded.Intact);
        }

        [Fact]
        public void Tlv_matches_the_zatca_byte_layout_and_round_trips()
        {
            string code = QrEncoding.Encode(Invoice(), "TlvBase64", Key);
            byte[] bytes = Convert.FromBase64String(code);

            Assert.Equal(1, bytes[0]);
            Assert.Equal(12, bytes[1]);
            Assert.Equal("Bobs Records", Encoding.UTF8.GetString(bytes, 2, 12));
            Assert.Equal(2, bytes[14]);
            Assert.Equal(15, bytes[15]);
            AssertSame(Invoice(), QrEncoding.DecodeTlv(code), withInvoiceNo: false);
        }

        [Fact]
        public void A_changed_signed_code_is_not_intact()
        {
            string code = QrEncoding.Encode(Invoice(), "SignedBase64", Key);
            string[] parts = code.Split('.');
            var changed = Invoice();
            changed.Total = "1.00";
            string forged = QrEncoding.Encode(changed, "Base64", Key) + "." + parts[1];

            Assert.False(QrEncoding.Decode(forged, Key).Intact);
            Assert.False(QrEncoding.Decode(code, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))).Intact);
        }

        [Theory]
        [InlineData("hello world")]
        [InlineData("not: an invoice")]
        [InlineData("aGVsbG8=")]
        public void Text_that_is_not_a_code_is_refused(string text)
        {
            Assert.Throws<FormatException>(() => QrEncoding.Decode(text, Key));
            Assert.Throws<FormatException>(() => QrEncoding.DecodeTlv(text));
        }

        [Fact]
        public void A_cut_tlv_code_is_refused()
        {
            byte[] bytes = Convert.FromBase64String(QrEncoding.Encode(Invoice(), "TlvBase64", Key));

            Assert.Throws<FormatException>(() => QrEncoding.DecodeTlv(Convert.ToBase64String(bytes, 0, bytes.Length - 3)));
        }
    }
}
