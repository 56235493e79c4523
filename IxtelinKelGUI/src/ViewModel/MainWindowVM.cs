using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Ixtelin.Kel.ViewModel
{
    public class MainWindowVM : ViewModelBase
    {
        private object _modalContent;
        private bool _canCloseModal;

        public MainWindowVM()
        {
            // The command has no can-execute check, so it clears ModalContent whatever
            // CanCloseModal says.
            CloseModalCommand = new RelayCommand(() => ModalContent = null);
        }

        /// <summary>
        /// The view model the main window shows over its content, null when none.
        /// </summary>
        public object ModalContent
        {
            get { return _modalContent; }
            private set { Set(ref _modalContent, value); }
        }

        public bool CanCloseModal
        {
            get { return _canCloseModal; }
            private set { Set(ref _canCloseModal, value); }
        }

        public RelayCommand CloseModalCommand { get; }

        public void ShowModalWindow(object viewModel, bool canClose)
        {
            // The flag is set first, so views reacting to the ModalContent change already see the
            // new CanCloseModal.
            CanCloseModal = canClose;
            ModalContent = viewModel;
        }
    }
}
