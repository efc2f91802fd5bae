// Stand-in for HandyControl.Controls (HandyControl is not served by the registry here): the controls and notices ValbeRio uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using HandyControl.Data;

[assembly: System.Windows.Markup.XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
[assembly: System.Windows.Markup.XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Interactivity")]

namespace HandyControl.Controls
{
    public class TextBox : System.Windows.Controls.TextBox { }
    public class ComboBox : System.Windows.Controls.ComboBox { }
    public class DatePicker : System.Windows.Controls.DatePicker { public DatePicker() { Language = Tools.ConfigHelper.Instance.Language; } }

    /// <summary>WPF's PasswordBox is sealed, so this wraps one, with its InfoElement.Title above it.</summary>
    public class PasswordBox : Border
    {
        private readonly System.Windows.Controls.PasswordBox box = new System.Windows.Controls.PasswordBox();
        private readonly TextBlock title = new TextBlock { Margin = new Thickness(0, 0, 0, 2), Visibility = Visibility.Collapsed };
        public PasswordBox()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(title, Dock.Top);
            panel.Children.Add(title);
            panel.Children.Add(box);
            Child = panel;
        }
        internal void ShowTitle(string text)
        {
            title.Text = text;
            title.Visibility = text == null ? Visibility.Collapsed : Visibility.Visible;
        }
        public string Password { get => box.Password; set => box.Password = value; }
        public new bool Focus() => box.Focus();
    }

    /// <summary>Title and Placeholder are drawn by the hc:TextBox and hc:ComboBox templates in Themes/Theme.xaml, and by PasswordBox.</summary>
    public static class InfoElement
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached("Placeholder", typeof(string), typeof(InfoElement));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached("Title", typeof(string), typeof(InfoElement),
            new PropertyMetadata(null, (d, e) => (d as PasswordBox)?.ShowTitle((string)e.NewValue)));
        public static string GetPlaceholder(DependencyObject d) => (string)d.GetValue(PlaceholderProperty);
        public static void SetPlaceholder(DependencyObject d, string value) => d.SetValue(PlaceholderProperty, value);
        public static string GetTitle(DependencyObject d) => (string)d.GetValue(TitleProperty);
        public static void SetTitle(DependencyObject d, string value) => d.SetValue(TitleProperty, value);
    }

    /// <summary>Previous and next buttons around "page / pages"; PageUpdated is raised when the user changes the page.</summary>
    public class Pagination : StackPanel
    {
        private readonly TextBlock text = new TextBlock { Margin = new Thickness(10, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center };
        private int maxPageCount = 1, pageIndex = 1;
        public event EventHandler<FunctionEventArgs<int>> PageUpdated;

        public Pagination()
        {
            Orientation = Orientation.Horizontal;
            var previous = new Button { Content = "<", Width = 30 };
            var next = new Button { Content = ">", Width = 30 };
            previous.Click += (s, e) => Move(-1);
            next.Click += (s, e) => Move(1);
            Children.Add(previous);
            Children.Add(text);
            Children.Add(next);
            Show();
        }

        public int MaxPageCount { get => maxPageCount; set { maxPageCount = Math.Max(1, value); pageIndex = Math.Min(pageIndex, maxPageCount); Show(); } }
        public int PageIndex { get => pageIndex; set { pageIndex = Math.Clamp(value, 1, maxPageCount); Show(); } }

        private void Move(int step)
        {
            int page = Math.Clamp(pageIndex + step, 1, maxPageCount);
            if (page == pageIndex) return;
            PageIndex = page;
            PageUpdated?.Invoke(this, new FunctionEventArgs<int>(page));
        }

        private void Show() => text.Text = $"{pageIndex} / {maxPageCount}";
    }

    /// <summary>A notice in the top right corner of the screen, shown for WaitTime seconds.</summary>
    public static class Growl
    {
        public static void Success(GrowlInfo info) => Show(info, Brushes.SeaGreen);
        public static void Error(GrowlInfo info) => Show(info, Brushes.Crimson);
        public static void Warning(GrowlInfo info) => Show(info, Brushes.DarkOrange);
        public static void Info(GrowlInfo info) => Show(info, Brushes.SteelBlue);
        /// <summary>
        /// The token argument is ignored here; in HandyControl it selects the Growl panel
        /// registered under that token with Growl.SetToken.
        /// </summary>
        public static void Success(string message, string token = "") => Success(new GrowlInfo { Message = message });
        public static void Error(string message, string token = "") => Error(new GrowlInfo { Message = message });
        public static void Info(string message, string token = "") => Info(new GrowlInfo { Message = message });

        private static void Show(GrowlInfo info, Brush background)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true, ShowInTaskbar = false, ShowActivated = false, Background = background,
                Content = new TextBlock { Text = info.Message, Foreground = Brushes.White, Margin = new Thickness(14), MaxWidth = 360, TextWrapping = TextWrapping.Wrap }
            };
            window.Loaded += (s, e) =>
            {
                window.Left = SystemParameters.WorkArea.Right - window.ActualWidth - 10;
                window.Top = SystemParameters.WorkArea.Top + 10;
            };
            window.Show();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(info.WaitTime) };
            timer.Tick += (s, e) => { timer.Stop(); window.Close(); };
            timer.Start();
        }
    }
}
