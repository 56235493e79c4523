// Stand-in for Ixtelin.WPF.Library's DispatcherHelper: runs work on the UI thread's dispatcher.
using System;
using System.Windows.Threading;

namespace Ixtelin.WPF.Library.MVVM.Threading
{
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Called on the UI thread, whose dispatcher it keeps.
        /// </summary>
        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        public static void Invoke(Action action)
        {
            if (UIDispatcher.CheckAccess()) action();
            else UIDispatcher.Invoke(action);
        }
    }
}
