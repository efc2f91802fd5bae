/*
 * Looks up one user by name and shows the stored questions only when all four question and answer
 * fields are filled. Typed answers are compared trimmed and ignoring case, and when both match the
 * flow moves on to NewPassword with that username. btnShow_Click must run first, since it sets the
 * row that btnVerify_Click reads.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValbeRio.ResetPassword
{
    /// <summary>Asks the user's two security questions (tblusers Q1/Q2); both right answers lead to NewPassword.</summary>
    public partial class SecurityQuestions : Page
    {
        private DataRow user;

        public SecurityQuestions()
        {
            InitializeComponent();
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            DataTable dt = DoSql.ExecuteReader($"SELECT * FROM tblusers WHERE Username='{Inventory.Inventory.EscapeSql(txtUsername.Text.Trim())}';");
            // Zero rows, more than one row and a null result all count as no data.
            if (dt == null || dt.Rows.Count != 1)
            {
                NavigationService.Navigate(new ResetMessage("No data exists for the given username"));
                return;
            }
            if (new[] { "Q1", "A1", "Q2", "A2" }.Any(field => string.IsNullOrWhiteSpace(dt.Rows[0][field].ToString())))
            {
                NavigationService.Navigate(new ResetMessage("This user has not set security questions."));
                return;
            }
            user = dt.Rows[0];
            txtQ1.Text = user["Q1"].ToString();
            txtQ2.Text = user["Q2"].ToString();
            stackQuestions.Visibility = Visibility.Visible;
            txtA1.Focus();
        }

        /// <summary>
        /// Both sides are trimmed and compared ordinally ignoring case, so " Paris " matches a
        /// stored "paris".
        /// </summary>
        private static bool Same(string answer, object stored) => string.Equals(answer.Trim(), stored.ToString().Trim(), StringComparison.OrdinalIgnoreCase);

        private void btnVerify_Click(object sender, RoutedEventArgs e)
        {
            if (Same(txtA1.Text, user["A1"]) && Same(txtA2.Text, user["A2"]))
                NavigationService.Navigate(new NewPassword(user["Username"].ToString()));
            else
                NavigationService.Navigate(new ResetMessage("The answers are not correct."));
        }
    }
}
