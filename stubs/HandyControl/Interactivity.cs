// Stand-in for HandyControl.Interactivity (HandyControl is not served by the registry here): Close shuts the window it runs in.
using System.Windows;
using System.Windows.Input;

namespace HandyControl.Interactivity
{
    public static class ControlCommands
    {
        public static RoutedCommand Close { get; } = new RoutedCommand(nameof(Close), typeof(ControlCommands));

        static ControlCommands()
        {
            CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(Close, (s, e) => ((Window)s).Close()));
        }
    }
}
