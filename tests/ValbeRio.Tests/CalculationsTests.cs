using Xunit;

namespace ValbeRio.Tests
{
    public class CalculationsTests
    {
        [Fact]
        public void A_till_line_is_priced_with_its_discount_and_the_tax_on_the_discounted_price()
        {
            // 3 x 20.00 with a 10% discount and 15% tax, as the PO page computes a line
            var line = new Calculations { Qty = 3, Price = 20.0, Discount = 0.10, Tax = 0.15 };

            // 60 = 3 × 20. The discount is 10% of 60 = 6. The tax is 15% of 54 = 8.1. Net = 54 +
            // 8.1 = 62.1.
            Assert.Equal(60.0, line.TotalPrice(), 6);
            Assert.Equal(6.0, line.TotalDiscount(), 6);
            Assert.Equal(8.1, line.TotalTaxes(), 6);
            Assert.Equal(62.1, line.NetPrice(), 6);
        }
    }
}
