using System.Windows.Controls;

namespace ValbeRio
{
    /// <summary>The WHERE clause of a list page's search: the column in the chosen item's Tag LIKE the escaped term.</summary>
    static class SearchFilter
    {
        public static string Where(ComboBox cmbSearch, string term)
        {
            if (string.IsNullOrEmpty(term))
                return "";
            string column = ((ComboBoxItem)cmbSearch.SelectedItem).Tag.ToString();
            string escaped = Properties.Settings.Default.DBType == "SQLite" ? term.Replace("'", "''") : MySql.Data.MySqlClient.MySqlHelper.EscapeString(term);
            return $" WHERE {column} LIKE '%{escaped}%'";
        }
    }
}
