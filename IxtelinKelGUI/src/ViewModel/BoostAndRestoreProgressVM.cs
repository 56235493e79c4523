using GalaSoft.MvvmLight;

namespace Ixtelin.Kel.ViewModel
{
    public class BoostAndRestoreProgressVM : ViewModelBase
    {
        private string _boostOrRestoreTip;
        private int _restoreProgress;

        public string BoostOrRestoreTip
        {
            get { return _boostOrRestoreTip; }
            set { Set(ref _boostOrRestoreTip, value); }
        }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public int RestoreProgress
        {
            get { return _restoreProgress; }
            // Nothing here clamps the value to 0–100; that is left to the caller.
            set { Set(ref _restoreProgress, value); }
        }
    }
}
