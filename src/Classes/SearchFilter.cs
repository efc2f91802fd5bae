using System.Windows.Controls;

namespace ValbeRio
{
    /// <summary>The WHERE clause of a list page's search: the column in the chosen item's Tag LIKE the escaped term.</summary>
    static class SearchFilter
    {
        public static string Where(ComboBox cmbSearch, string term)
        {
            // A null or empty term yields no clause, so callers can append the result without
            // checking.
            if (string.IsNullOrEmpty(term))
                return "";
            string column = ((ComboBoxItem)cmbSearch.SelectedItem).Tag.ToString();
            // SQLite needs only its quotes doubled; every other DBType value goes through the
            // MySQL escaper, which also escapes backslashes and control characters.
            string escaped = Properties.Settings.Default.DBType == "SQLite" ? term.Replace("'", "''") : MySql.Data.MySqlClient.MySqlHelper.EscapeString(term);
            return $" WHERE {column} LIKE '%{escaped}%'";
        }

        /// <summary>The term as text inside a DataView RowFilter LIKE pattern: quotes doubled, wildcards and brackets taken literally.</summary>
        public static string Like(string term) => System.Text.RegularExpressions.Regex.Replace(term.Replace("'", "''"), @"[\[\]*%]", "[$0]");
    }
}
