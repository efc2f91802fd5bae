/*
 * Holds one expense line as shown in the report grid; ExpID stays null until the item is read back
 * from the database.
 */
namespace ValbeRio.Expenses
{
    public class ExpenseRecords
    {
        public int ExpSN { get; set; }
        public string ExpID { get; set; }
        public string ExpCode { get; set; }
        public string ExpDate { get; set; }
        public string ExpTitle { get; set; }
        public string ExpCategory { get; set; }
        public double ExpCost { get; set; }
    }
}
