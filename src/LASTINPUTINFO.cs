/*
 * Sequential-layout mirror of the Win32 LASTINPUTINFO structure, for native interop.
 */
using System.Runtime.InteropServices;

namespace ValbeRio {
    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO {
        public uint cbSize;
        public uint dwTime;
    }
}
