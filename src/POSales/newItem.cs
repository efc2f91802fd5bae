/*
 * Plain data holders. newItem is one sale line built by PO.AddItem, and MainInvoice is the invoice
 * header PO builds when issuing; PO passes both to ConfirmIssueInvoice.
 */
namespace ValbeRio
{
    /// <summary>A line of the sale at the till, as it is saved to tblpos.</summary>
    public class newItem
    {
        public string ItemCode { get; set; }
        public string ItemUPC { get; set; }
        public string ItemDescription { get; set; }
        public string ItemAttribute { get; set; }
        public string ItemSize { get; set; }
        public string ItemVendor { get; set; }
        public string ItemCustomerID { get; set; }
        public string ItemCustomerName { get; set; }
        public int ItemQty { get; set; }
        /// <summary>
        /// Not set by PO when it builds lines.
        /// </summary>
        public int ItemRefundedQty { get; set; }
        public double ItemCost { get; set; }
        /// <summary>
        /// ItemPrice is the unit price, while ItemTotalPrice, ItemDiscount, ItemTax and
        /// ItemNetSales are money amounts for the whole line quantity, not rates.
        /// </summary>
        public double ItemPrice { get; set; }
        public double ItemTotalPrice { get; set; }
        public double ItemDiscount { get; set; }
        public int ItemTaxCode { get; set; }
        public double ItemTax { get; set; }
        public double ItemNetSales { get; set; }
    }

    /// <summary>The header of an invoice about to be issued, as it is saved to tblposmain.</summary>
    public class MainInvoice
    {
        public string InvNo { get; set; }
        public string InvDate { get; set; }
        public string InvTime { get; set; }
        public string InvQtySold { get; set; }
        public string InvPrice { get; set; }
        public string InvTotalPrice { get; set; }
        public string InvDiscount { get; set; }
        public string InvTax { get; set; }
        /// <summary>
        /// The only amount held with the currency symbol in front; the others are plain numbers
        /// with two decimals.
        /// </summary>
        public string InvNet { get; set; }
        public string InvTotalCost { get; set; }
        public string InvCustomerName { get; set; }
        public string InvCustomerContact { get; set; }
        public string InvCreatedBy { get; set; }
    }
}
