/*
 * Hosts the database pages in a borderless-style window. The constructor sets HandyControl's
 * language to English before InitializeComponent, loading navigates ParentFrame to
 * Database.MainPage, a mouse-down on a StackPanel drags the window, and the close button closes
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValbeRio
{
    /// <summary>
    /// Interaction logic for DatabaseFile.xaml
    /// </summary>
    public partial class DatabaseFile : Window
    {
        public DatabaseFile()
        {
            HandyControl.Tools.ConfigHelper.Instance.SetLang("en");
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ParentFrame.Navigate(new Database.MainPage());
        }

        #region Drag/move window
        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        #endregion

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
