/*
 * Fills the title, message and buttons of the MyMessageBox window, shows it modally over the main
 * window, and maps the base class's _result to Yes or No once the window closes.
 */
using System.Windows;

namespace ValbeRio.Dialogs
{
    /// <summary>The modal message window: ShowMessage blocks until a button is pressed, then result tells which.</summary>
    public class mbx : MyMessageBox
    {
        public enum buttons { Ok, YesNo }
        public enum results { Yes, No }
        public results result = results.No;

        public void ShowMessage(string message, string title, buttons b)
        {
            Title = title;
            txtTitle.Text = title;
            txtMessage.Text = message;
            (b == buttons.Ok ? btnOk : btnYes).Visibility = Visibility.Visible;
            (b == buttons.Ok ? btnOk : btnYes).IsDefault = true;
            btnNo.Visibility = b == buttons.YesNo ? Visibility.Visible : Visibility.Collapsed;
            Window owner = Application.Current?.MainWindow;
            // The owner is set only when it is a loaded main window other than this one, because a
            // window cannot own itself.
            if (owner != this && owner?.IsLoaded == true) Owner = owner;
            ShowDialog();
            // An OK press and a Yes press both map to Yes; every other _result value maps to No.
            result = _result == MessageBoxResult.Yes || _result == MessageBoxResult.OK ? results.Yes : results.No;
        }
    }
}
