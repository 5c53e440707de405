/*
 * Holds two uint fields, whose declaration order sets the struct's sequential layout.
 */
using System.Windows.Interop;
using System.Timers;

namespace ElroNex
{
    struct LASTINPUTINFO
    {
        public uint cbSize;

        public uint dwTime;
    }
}
