/*
 * A WPF window whose only handler, a routed event handler, closes the window.
 */
using System.Windows;

namespace Ixtelin.Kel.GUI
{
	public partial class ExceptionHandleWindow : Window
	{
		public ExceptionHandleWindow()
		{
			// Loads the XAML-defined layout.
			InitializeComponent();
		}

		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
