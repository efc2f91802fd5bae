/*
 * Shows the running assembly version and checks a remote XML document for a newer one. checkUpdate
 * reads the document with an XmlTextReader and takes the text under a version element. It compares
 * that with the executing assembly version, then navigates to a MessagePage offering Yes/No when
 * the remote one is newer, or Ok otherwise. The wait cursor is set while the document is read.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace ValbeRio.UpdateApp
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : Page
    {
        public MainPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                txtVersion.Text = "Version: " + version.ToString();
            }
            catch (Exception)
            {
                txtVersion.Text = "Not installed";                
            }
        }

        private void btnChkUpdate_Click(object sender, RoutedEventArgs e)
        {
            checkUpdate();
        }

        private void checkUpdate()
        {
            Version newVersion = null;

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            string url = "https://downloads.example/2021/downloads/ZallaNix/ValbeRio.xml";
            string appname = "ValbeRio";
            XmlTextReader reader = null;

            try
            {
                reader = new XmlTextReader(url);
                // DTDs are skipped and, with no resolver, no external resources are fetched while
                // parsing.
                reader.DtdProcessing = DtdProcessing.Ignore;
                reader.XmlResolver = null;
                reader.MoveToContent();
                string elementName = "";
                // The root element must carry the app name; otherwise only a message box appears,
                // newVersion stays null and the code below reports no updates.
                if ((reader.NodeType == XmlNodeType.Element) && (reader.Name == appname))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Remembers the most recent element name so the following text node
                            // can be matched to it; when several version elements exist, the last
                            // one wins.
                            elementName = reader.Name;
                        }
                        else
                        {
                            if ((reader.NodeType == XmlNodeType.Text) && (reader.HasValue))
                            {
                                switch (elementName)
                                {
                                    case "version":
                                        // Text that is not a valid version string throws here and
                                        // ends in the catch block's message page.
                                        newVersion = new Version(reader.Value);
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Error not found ZallaNix App");
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                NavigationService?.Navigate(new MessagePage(ex.Message, "Ok"));
                if (reader != null)
                {
                    reader.Close();
                    Mouse.OverrideCursor = null;
                }
                // Returning skips the comparison; the finally block still runs on the way out.
                return;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    Mouse.OverrideCursor = null;
                }

            }

            Version applicationVersion = Assembly.GetExecutingAssembly().GetName().Version;

            if (applicationVersion.CompareTo(newVersion) < 0)
            {
                string text = "Version " + newVersion.Major.ToString() + "." + newVersion.Minor.ToString() + "." + newVersion.Build.ToString() + "." + newVersion.Revision.ToString() + " of ZallaNix POS is now available.\nWould you like to download the new version?";
                NavigationService?.Navigate(new MessagePage(text, "YesNo"));
            }
            else
            {
                NavigationService?.Navigate(new MessagePage("No updates are available.", "Ok"));
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window w = Window.GetWindow(this);
            w?.Close();
        }
    }
}
