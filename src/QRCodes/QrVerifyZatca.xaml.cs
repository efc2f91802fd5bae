/*
 * Parses a TLV Base64 code with QrEncoding.DecodeTlv and lists its five fields by tag number, with
 * no signature check; a FormatException from parsing is shown as its message.
 */
using System;
using System.Windows;

namespace ValbeRio.QRCodes
{
    /// <summary>Shows ZATCA's tags 1 to 5 of a TlvBase64 code.</summary>
    public partial class QrVerifyZatca : Window
    {
        public QrVerifyZatca()
        {
            InitializeComponent();
        }

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                QrInvoice i = QrEncoding.DecodeTlv(txtCode.Text);
                txtResult.Text = $"1 Seller: {i.Seller}\n2 VAT No: {i.VatNumber}\n3 Time: {i.Timestamp}\n4 Total with VAT: {i.Total}\n5 VAT total: {i.VatTotal}";
            }
            catch (FormatException ex)
            {
                txtResult.Text = ex.Message;
            }
        }
    }
}
