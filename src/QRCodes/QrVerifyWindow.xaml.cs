/*
 * Decodes the pasted code with the same stored key that QrCode signs with, then lists the invoice
 * fields and one of three signature states; malformed input shows the FormatException message
 * instead.
 */
using System;
using System.Windows;

namespace ValbeRio.QRCodes
{
    /// <summary>Shows the fields of a ClearText, Base64 or SignedBase64 code, and whether a signed one is intact.</summary>
    public partial class QrVerifyWindow : Window
    {
        public QrVerifyWindow()
        {
            InitializeComponent();
        }

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                QrDecoded decoded = QrEncoding.Decode(txtCode.Text, QrCode.SigningKey());
                QrInvoice i = decoded.Invoice;
                // Intact is only read when Signed is true, so any unsigned code reports "Not
                // signed." whatever Intact holds.
                string signature = !decoded.Signed ? "Not signed." : decoded.Intact ? "Signature is valid: the code is intact." : "Signature does NOT match: the code was changed.";
                txtResult.Text = $"Seller: {i.Seller}\nVAT No: {i.VatNumber}\nInvoice: {i.InvoiceNo}\nTime: {i.Timestamp}\nTotal: {i.Total}\nVAT: {i.VatTotal}\n\n{signature}";
            }
            catch (FormatException ex)
            {
                txtResult.Text = ex.Message;
            }
        }
    }
}
