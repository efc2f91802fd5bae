// Stand-in for HandyControl.Data (HandyControl is not served by the registry here): the event and notice types ValbeRio uses.
using System.Windows;

namespace HandyControl.Data
{
    public class GrowlInfo
    {
        public string Message { get; set; }
        public int WaitTime { get; set; } = 6;
    }

    public class FunctionEventArgs<T> : RoutedEventArgs
    {
        public FunctionEventArgs(T info) { Info = info; }
        public T Info { get; set; }
    }
}
