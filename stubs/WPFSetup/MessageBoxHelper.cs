// Plain stand-in for WPFSetup.Util.MessageBoxHelper (not served): the original centres the next
// message box on the owner window through Win32 hooks; here the box keeps its default position.
using System.Windows;

namespace WPFSetup.Util
{
    public static class MessageBoxHelper
    {
        public static void PrepToCenterMessageBoxOnForm(Window owner) { }
    }
}
