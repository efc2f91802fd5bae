/*
 * Prices one line: gross is Price × Qty, the discount is gross × Discount, tax applies to gross
 * minus discount, and net is gross − discount + tax; for example, 2 × 50 with 0.1 and 0.15 gives
 * 100 − 10 + 13.5 = 103.5.
 */
namespace ValbeRio
{
    class Calculations
    {
        public int Qty { get; set; }
        public double Price { get; set; }
        public double Discount { get; set; }
        public double Tax { get; set; }
        public double TotalPrice()
        {
            return Price * Qty;
        }
        public double TotalDiscount()
        {
            return TotalPrice() * Discount;
        }
        public double TotalTaxes()
        {
            return (TotalPrice() - TotalDiscount()) * Tax;
        }
        public double NetPrice()
        {
            return TotalPrice() - TotalDiscount() + TotalTaxes();
        }
    }
}
