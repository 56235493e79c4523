using System.Windows.Input;

namespace Ixtelin.Kel.GUI
{
    public static class AppCommands
    {
        /// <summary>
        /// Brings the main window back in normal state.
        /// </summary>
        public static readonly RoutedUICommand Show = new RoutedUICommand("Show", "Show", typeof(AppCommands));
    }
}
