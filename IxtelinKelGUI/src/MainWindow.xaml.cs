using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;

namespace Ixtelin.Kel.GUI
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// The tray icon; a double click brings the window back.
		/// </summary>
		public NotifyIcon appNotifyIcon;

		public MainWindow()
		{
			InitializeComponent();

			appNotifyIcon = new NotifyIcon
			{
				Icon = SystemIcons.Application,
				Text = Title,
				Visible = true,
			};
			appNotifyIcon.DoubleClick += (sender, e) => AppCommands.Show.Execute(null, this);
			// Disposing takes the icon out of the tray.
			Closed += (sender, e) => appNotifyIcon.Dispose();
			Closing += (sender, e) =>
			{
				// Unless App.UserExit is set, the close is cancelled and left to App.ShutdownApp.
				if (!App.UserExit)
				{
					e.Cancel = true;
					App.ShutdownApp();
				}
			};
		}

		private void OnShowExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			Show();
			// Show alone leaves a minimized window minimized.
			WindowState = WindowState.Normal;
			Activate();
		}
	}
}
