/*
 * Checks that a list page's search text is escaped for a DataView LIKE filter, so wildcards,
 * brackets and quotes in the typed text match only themselves.
 */
using System.Data;
using Xunit;

namespace ValbeRio.Tests
{
    public class SearchFilterTests
    {
        [Theory]
        [InlineData("50%", "50% off")]
        [InlineData("A*", "A*B")]
        [InlineData("[x]", "[x] tag")]
        [InlineData("O'N", "O'Neil")]
        public void A_grid_search_finds_the_typed_text_literally(string typed, string expected)
        {
            // the rows a list page's DataView holds, filtered as its search box does
            var table = new DataTable();
            table.Columns.Add("ItemDescription");
            foreach (var text in new[] { "50% off", "500 g", "A*B", "AB", "[x] tag", "x tag", "O'Neil" })
                table.Rows.Add(text);
            var view = table.DefaultView;

            // Each case needs escaping to give one row. Unescaped, "50%" would also match "500 g"
            // and "A*" would also match "AB", while "O'N" would end the quoted string early.
            view.RowFilter = "ItemDescription like '%" + SearchFilter.Like(typed) + "%'";

            Assert.Equal(new[] { expected }, view.Cast<DataRowView>().Select(r => r["ItemDescription"].ToString()));
        }
    }
}
