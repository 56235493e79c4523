namespace Ixtelin.Kel.ViewModel
{
    /// <summary>
    /// The one instance of each view model the views and the App share.
    /// </summary>
    public static class ViewModelLocator
    {
        public static MainWindowVM MainWindowVM { get; } = new MainWindowVM();

        public static BoostAndRestoreProgressVM BoostAndRestoreProgressVM { get; } = new BoostAndRestoreProgressVM();

        public static ExceptionHandleVM ExceptionHandleVM { get; } = new ExceptionHandleVM();
    }
}
