using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight;
using Ixtelin.WPF.Library.Logging;

namespace Ixtelin.Kel.ViewModel
{
    public class ExceptionHandleVM : ViewModelBase
    {
        private Exception _appException;

        public Window WindowUI { get; set; }

        /// <summary>
        /// Files that go with the error report, such as a native minidump.
        /// </summary>
        public List<string> SupplementalFiles { get; } = new List<string>();

        /// <summary>
        /// The exception shown; setting it writes it to the error log with the supplemental files.
        /// </summary>
        public Exception AppException
        {
            get { return _appException; }
            set
            {
                Set(ref _appException, value);
                Ixtelin.WPF.Library.Singleton<Log4netLogger>.Instance.LogError(value + Environment.NewLine + "Supplemental files: " + string.Join(", ", SupplementalFiles));
            }
        }
    }
}
