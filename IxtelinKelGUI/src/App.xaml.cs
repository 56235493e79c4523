using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;
using Ixtelin.Kel.Model.System;
using Ixtelin.Kel.GUI.Properties;
using Ixtelin.Emily.Common; // for CLocalization
using Ixtelin.Kel.ViewModel;
using Ixtelin.Kel.Model.Games;
using Ixtelin.Kel.Services;
using Ixtelin.Kel.Services.Core;
using Ixtelin.Kel.Services.System;
using Ixtelin.Kel.Services.WindowsSystem;
using Ixtelin.WPF.Library.MVVM;
using Ixtelin.WPF.Library.Logging;
using Ixtelin.WPF.Library.MVVM.Messaging;
using Ixtelin.WPF.Library.MVVM.Threading;
using System.Globalization;
using System.Threading;
using Ixtelin.Kel.Model.Core;
using Ixtelin.Kel.Services.GameStore;
using Ixtelin.Kel.Services.BigData;

namespace Ixtelin.Kel.GUI {
	/// <summary>
	/// App
	/// </summary>
	public partial class App : Application, ISettings
    {
        #region Fields

        private LanguageType? _languageType;

        //Handle Unexpected Exception
        private ExceptionHandleWindow _exceptionHandleWindow;
        private int _isHandingExceptionFlag;
     
        //StartWithWindows Init
        private bool _isStartWithWindows;

        private static bool _userExit = false;

        public static bool UserExit
        {
            get
            {
                return _userExit;
            }
        }

        #endregion

        public App()
        {
            DispatcherHelper.Initialize();
            ThemeProxy.Disable();
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Main has already called this. _contentLoaded makes the second call return
            // immediately.
            this.InitializeComponent();

            // When the check fails, Shutdown has already been requested, so startup stops here.
            if (!this.CheckCoreConfigFile()) return;
            this.ForceLatestIEVersionStandardMode();
            
            try
            {
                BootstrapperService.Install();
                BootstrapperService.RunNone();
            } 
            catch { }

            //First check cmd to see if in silence startup mode
            foreach (string s in e.Args)
            {
                // The argument must equal "StartWithWindows" exactly after trimming, and the
                // comparison is case-sensitive.
                if (s.Trim() == "StartWithWindows")
                {
                    _isStartWithWindows = true;
                    DataRepository.Default["KeepInSystemTray"] = true;
                    break;
                }
            }

            // These handlers are attached only after the config check and bootstrapper calls, so
            // errors raised earlier are not routed to the exception window.
            this.DispatcherUnhandledException += this.App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

            this.RegisterMessage();

            // configLog4net
            this.ConfigureLog();

            // initialize basic resources before loading user config
            await InitBasicResources();

            // This is registered only after the await, so currency changes during startup do not
            // trigger the resource rewrite.
            this.RegisterLanguageMessage();// Should NOT be called during start up period, otherwise, multiple notifications will pop up
        }

        /// <summary>
        /// listen user logoff/shut down machine
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            base.OnSessionEnding(e);

            string tempFile = ConstantResource.ConfigDirectory + "\\temp.ini";

            try
            {
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
            catch { }

            // The session end is never blocked. Only the temp file cleanup runs, and its failures
            // are ignored.
            e.Cancel = false;
        }

        // Cleanup before actual exit
        public static async void ShutdownApp()
        {
            // Set first so the unhandled-exception handler does not start a second shutdown while
            // this one is in progress.
            _userExit = true;

            // If application is boosted now, restore it firstly 
            if (ServiceLocator.GameBoostService.CheckIsBoosted())
            {
                await StartRestoreAsync();
            }

            // Hide main window and settings? This operation will reduce UI response time after user press close
            WindowState mainWindowState = Application.Current.MainWindow.WindowState;
            DispatcherHelper.Invoke(() =>
            {
                Current.MainWindow.Hide();
                (Current.MainWindow as MainWindow).appNotifyIcon.Visible = false;
            });

            FPSService.SetHook(false);

            try
            {
                #region Save configuration files.

                // save app configuration
                var appConfig = DataRepository.Default["AppConfig"] as AppConfig;
                if (appConfig != null)
                {
                    await ConfigService.SaveAppConfigAsync(appConfig);
                }
                var currentUser = Singleton<Ixtelin.Storage.MainStorage>.Instance.CurrentUser;
                // release IxtelinSDK anyway here
                if (currentUser == null)
                {
                    await RzSDKController.ShutdownIxtelinSDKAsync();
                    // Stop DCS timer here
                    await DCSService.Stop();
                }
                else
                {
                    // stop cloud timer
                    IxtelinCloudService.Default.CancelSync();

                    // The SDK shutdown and DCS stop run in both branches. The cloud sync is
                    // cancelled and the profile and user config are saved only when a user is
                    // signed in.
                    await RzSDKController.ShutdownIxtelinSDKAsync();
                    // Stop DCS timer here
                    await DCSService.Stop();
                    var userProfile = DataRepository.Default["UserProfile"];
                    if (userProfile != null)
                    {
                        await ConfigService.SaveUserProfileAsync(userProfile);
                    }

                    // save user config
                    var userConfig = DataRepository.Default["UserConfig"] as UserConfig;
                    if (userConfig != null)
                    {
                        if (mainWindowState == WindowState.Normal || mainWindowState == WindowState.Maximized)
                            userConfig.LastWindowState = mainWindowState;
                        await ConfigService.SaveUserConfigAsync(userConfig);
                    }
                }

                var accountService = ServiceLocator.AccountService;
                // With auto sign-in, the account switches to offline mode before logout.
                if (appConfig != null && appConfig.AutoSignIn)
                {
                    await accountService.SwitchToOfflineMode();
                }
                // autologin will use this flag to decide if need login or not
                // do not depend on AccountModel which is a mirror which save in/out operation by user
                // it has a life cycle for current user, even Account window is still open
                // it can be wrong if sso connection(websocket) connection is closed by sso server or offline User case.
                await accountService.LogoutAsync();
             
                #endregion

            }
            catch (Exception e)
            {
                // When an inner exception exists, only the inner one is logged and the outer one
                // is dropped.
                if (e.InnerException == null)
                {
                    Ixtelin.WPF.Library.Singleton<Log4netLogger>.Instance.LogError(e.ToString());
                }
                else
                {
                    Ixtelin.WPF.Library.Singleton<Log4netLogger>.Instance.LogError(e.InnerException.ToString());
                }
            }
            finally
            {
                // we might not reach here due to app close exception, if above code was not clean fully.
                // even if the app failed, we still kill the cap
                // this will stop ProcessCapturer being kept running
                Process[] captures = Process.GetProcessesByName("ProcessCapturer");
                // Each kill is wrapped separately so that a process which has already exited or
                // cannot be killed does not stop the rest.
                foreach (var capture in captures)
                {
                    try
                    {
                        capture.Kill();
                    }
                    catch { }
                }
                // this will make the app exit, main window has been closed
                Process.GetCurrentProcess().Kill();
            }
        }

        private static async Task StartRestoreAsync()
        {
            ViewModelLocator.BoostAndRestoreProgressVM.BoostOrRestoreTip = UtilityHelper.GetStringResources("Games_RestoreTip");
            // The progress is reset before the modal window appears, so it does not start from the
            // value left by an earlier boost or restore.
            ViewModelLocator.BoostAndRestoreProgressVM.RestoreProgress = 0;

            ViewModelLocator.MainWindowVM.ShowModalWindow(ViewModelLocator.BoostAndRestoreProgressVM, false);
            // Ensure we're on main panel
            DispatcherHelper.Invoke(() =>
            {
                AppCommands.Show.Execute(null, Application.Current.MainWindow);
            });

            // NOTIFY: Start restore game
            Messenger.Default.Send(new GameBoostAndRestoreNotifyMessage(BoostOrRestoreState.Restoring, true));

            IGameBoostService boostService = ServiceLocator.GameBoostService;
            // Every progress report from the boost service is forwarded to the restore progress
            // view model.
            boostService.BoostProgressChanged += delegate(object s, BoostProgressChangedEventArgs e)
            {
                ViewModelLocator.BoostAndRestoreProgressVM.RestoreProgress = e.ProgressPercentage;
            };
            await boostService.RestoreAsync();

            // NOTIFY: Restore ended
            Messenger.Default.Send(new GameBoostAndRestoreNotifyMessage(BoostOrRestoreState.RestoreFinished, true));
        }

        /// <summary>
        /// this wont start a new thread
        /// </summary>
        /// <returns></returns>
        // You have to operate window on UI thread
        private async Task InitBasicResources()
        {
            // configs should load before any operation, due to their difference.
            // IMPORTANT: rewrite user config loading process for account service, no need to save current user now
            AppConfig appConfig;
            // On first run a default config is written immediately, so later starts read it from
            // disk.
            if (!File.Exists(ConstantResource.AppConfigFilePath))
            {
                appConfig = new AppConfig();
                await ConfigService.SaveAppConfigAsync(appConfig);
            }
            else
            {
                appConfig = await ConfigService.ReadAppConfigAsync();
            }
            DataRepository.Default["AppConfig"] = appConfig;
            UserConfig userConfig = null;
            // put current user account into constantresource
            // no need to reinitialize the path info
            ConstantResource.CurrentUserAccount = appConfig.UserAccount;
            // empty autologin info will also make program start in kel mode
            if (!appConfig.AutoSignIn || String.IsNullOrEmpty(appConfig.UserAccount))
            {
                // modify autologin flag to ensure UI knows the program start by kel
                appConfig.AutoSignIn = false;
                UpdateCulture(CultureInfo.InstalledUICulture.ToLanguage());
            }
            else
            {
                userConfig = await ConfigService.ReadUserConfigAsync();
                // update datarepository
                DataRepository.Default["UserConfig"] = userConfig;
                // this way to set culture to avoid many callback
                UpdateCulture(userConfig.Language);
            }

            if (appConfig.StartWithWindows)
            {
                UtilityHelper.StartWithWindows(true);
            }

            // A silent launch needs both the StartWithWindows argument and the
            // MinimizeToSystemTray setting.
            bool isSilenceLaunch = _isStartWithWindows && appConfig.MinimizeToSystemTray;

            MainWindow mainWindow = new MainWindow();
            mainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // always show main window at beginning
            mainWindow.ShowActivated = true;
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();

            if (userConfig != null && userConfig.LastWindowState == WindowState.Maximized)
            {
                // Maximize main window
                mainWindow.WindowState = WindowState.Maximized;
            }
            // hide it if app runs from windows startup in minimized window way
            // note: move these codes behind show(), because wpf can not activate hided window by show()
            // we can not Kel::Activate an invisible window
            if (isSilenceLaunch)
            {
                mainWindow.Hide();
            }
        }

        private void UpdateCulture(LanguageType languageType)
        {
            // The first call always loads, because _languageType starts null. After that, a reload
            // happens only when the language actually changes.
            if (languageType != _languageType || !_languageType.HasValue)
            {
                // Language dictionaries are always appended at the end. Once the count passes 15,
                // the last entry is taken as the previous language dictionary and removed before
                // the new one is added.
                if (Current.Resources.MergedDictionaries.Count > 15)
                {
                    var oldDictionary = Current.Resources.MergedDictionaries.Last();
                    Current.Resources.MergedDictionaries.Remove(oldDictionary);
                }
                Uri langResourcesUri;
                if (languageType == LanguageType.ChineseTraditional)
                {
                    langResourcesUri = new Uri(@".\Resources\Langs\LangResource.zh_CHT.xaml", UriKind.Relative);
                }
                else
                {
                    // The file name is the enum name, for example
                    // LangResource.<LanguageType>.xaml. Chinese Traditional is the only language
                    // mapped to a different suffix.
                    langResourcesUri = new Uri(String.Format(@".\Resources\Langs\LangResource.{0}.xaml", languageType.ToString()), UriKind.Relative);
                }

                var newDictionary = LoadComponent(langResourcesUri) as ResourceDictionary;

                // Add the new dictionary at the end
                Current.Resources.MergedDictionaries.Add(newDictionary);
                this._languageType = languageType;

                IxtelinUpdaterLocalizationService.UpdateLocalizationRegistryKey(languageType);

                // set thread culture when changing languages
                try
                {
                    System.Globalization.CultureInfo culture = Ixtelin.Emily.Common.CLocalization.getInstance().getCulture();
                    // The defaults apply to threads created afterwards. A failure here is ignored,
                    // leaving the resources switched but the culture unchanged.
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
                    System.Globalization.CultureInfo.InstalledUICulture.ClearCachedData();
                }
                catch { }
            }
        }

        #region Message

        private void RegisterMessage()
        {
            RegisterConfigChangedMessage();
            RegisterNativeDllCrashMessage();
        }

        public void RegisterConfigChangedMessage()
        {
            Messenger.Default.Register<NotificationMessage<LanguageType>>(this, delegate(NotificationMessage<LanguageType> msg)
            {
                UpdateCulture(msg.Content);
                // UpdateCulture has already stored this value, so this assignment leaves it
                // unchanged.
                _languageType = msg.Content;
            });
        }

        // register after startup, register before will cause all kind of notification show up all time

        void RegisterLanguageMessage()
        {
            Messenger.Default.Register<object>(this, "GameStoreClientExExchangeRateChanged", GameStoreCurrencyChanged);
        }
        /// <summary>
        ///  Replace the current currency with some str
        /// </summary>
        /// <param name="msg"></param>
        void GameStoreCurrencyChanged(object msg)
        {
#region Update some current currency
            // Every distinct currency symbol of every region is collected, including the current
            // one. Replacing the current symbol with itself has no effect.
            List<RegionInfo> regionInfos = GameStoreClientEx.GetAllRegionInfos();
            List<string> oldCurrencyStrings = new List<string>();
            foreach (RegionInfo regionInfo in regionInfos)
            {
                var str = regionInfo.CurrencySymbol;
                if (!oldCurrencyStrings.Contains(str))
                {
                    oldCurrencyStrings.Add(str);
                }
            }
            RegionInfo currentCurrencyInfo = GameStoreClientEx.GetCurrentCurrencyInfo();
            string currentCurrencyString = currentCurrencyInfo.CurrencySymbol;
            string[] resourceKeys = new string[]
            {
                "Ixtelin.GameStore.Models.GameSorts.Save",
                "GameStore_WithCoupon_upper"
            };
            foreach (string resourceKey in resourceKeys)
            {
                string text = UtilityHelper.GetStringResources(resourceKey);
                if (!String.IsNullOrEmpty(text))
                {
                    foreach (string oldCurrencyString in oldCurrencyStrings)
                    {
                        // For example, with the symbols {$, €} and € current, "Save $5" becomes
                        // "Save €5".
                        text = text.Replace(oldCurrencyString, currentCurrencyString);
                    }
                }
                // The value is written back even when it is empty, so a missing resource becomes
                // an empty string in the application resources.
                Application.Current.Resources[resourceKey] = text;
            }
#endregion
        } 

        private void RegisterNativeDllCrashMessage()
        {
            Messenger.Default.Register<NotificationMessage<NativeDllCrashMessage>>(this, HandleNativeDllCrash);
        }

        private void HandleNativeDllCrash(NotificationMessage<NativeDllCrashMessage> msg)
        {
            // Generate the exception object
            Exception e = new Exception("Native dll is crashed. Log file path: " + msg.Content.MinidumpFilePath);
            // Handle exception and shut down
            InitExceptionHandleWindow(e , msg.Content.MinidumpFilePath);
        }

        #endregion

        public void ConfigureLog()
        {
            // RelativeSearchPath is null in the default domain, so log4net.config is then looked
            // up next to the executable.
            string assemblyLocation = AppDomain.CurrentDomain.RelativeSearchPath ?? AppDomain.CurrentDomain.BaseDirectory;
            string configPath = Path.Combine(assemblyLocation, @"log4net.config");
            Ixtelin.WPF.Library.Singleton<Log4netLogger>.Instance.Configure(configPath);
            Ixtelin.WPF.Library.Singleton<Log4netLogger>.Instance.CreateLogger("KelLoggerError");
        }

        #region  global exception
        /// <summary>
        /// UI thread exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The exception is marked handled before the automation check, so automation errors
            // are also swallowed and the dispatcher keeps running.
            e.Handled = true;
            // don not show auto test error message
            if (IsQTPError(e.Exception))
            {
                return;
            }
            InitExceptionHandleWindow(e.Exception, null);
        }

        private bool IsQTPError(string err)
        {
            // The match is a case-insensitive substring test, so any message or stack trace
            // containing "automation" also suppresses the window. Null text never matches.
            return err != null && (err.ToLower().Contains("qtp") || err.ToLower().Contains("automation"));
        }
        /// <summary>
        /// other thread exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may be something other than an Exception. In that case ex is null,
            // the automation check returns false, and the window gets a null exception.
            Exception ex = e.ExceptionObject as Exception;
            // don not show auto test error message
            if (IsQTPError(ex))
            {
                return;
            }

            InitExceptionHandleWindow(ex, null);
            // closing the exception window has begun the shutdown already; else it runs on the UI thread
            if (e.IsTerminating && !UserExit)
            {
                this.Dispatcher.Invoke(ShutdownApp);
            }
        }

        private bool IsQTPError(Exception ex)
        {
            if (ex != null)
            {
                // The outer exception is checked by message and stack trace, but the first inner
                // exception only by stack trace. Deeper inner exceptions are not checked.
                if (IsQTPError(ex.Message) || IsQTPError(ex.StackTrace))
                {
                    return true;
                }
           }
            if (ex != null && ex.InnerException != null)
            {
                return IsQTPError(ex.InnerException.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Only one exception window may exist at a time. The exchange returns the previous flag
        /// value, so any exception raised while a window is already showing is dropped here.
        /// </summary>
        private void InitExceptionHandleWindow(Exception exception, string logPath)
        {
            // make sure only one window is running
            if (Interlocked.Exchange(ref _isHandingExceptionFlag, 1) == 1)
            {
                // now this is useless due to we have replace the global handler dialog to MessageBox
                // so the UI thread may be shutdown before WndProc execute
                return;
            }
            // Invoke blocks the reporting thread until the dialog is closed and ShutdownApp has
            // been started, even when the exception came from a background thread.
            this.Dispatcher.Invoke(() =>
            {
                // initailized exception window
                this._exceptionHandleWindow = new ExceptionHandleWindow();
                var vm = ViewModelLocator.ExceptionHandleVM;
                vm.WindowUI = this._exceptionHandleWindow;
                if(!string.IsNullOrEmpty(logPath))
                    vm.SupplementalFiles.Add(logPath);
                this._exceptionHandleWindow.Owner = Current.MainWindow;
                this._exceptionHandleWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this._exceptionHandleWindow.DataContext = vm;
                // show it after window is rendered
                vm.AppException = exception;
                // ShowDialog blocks until the user closes the window. Only then is the flag
                // cleared and shutdown started.
                this._exceptionHandleWindow.ShowDialog();
                this._exceptionHandleWindow = null;
                // make sure only one window is running, so restore the flag as soon as possible
                Interlocked.Exchange(ref _isHandingExceptionFlag, 0);
                ShutdownApp();
            });

        }

        #endregion


        private bool CheckCoreConfigFile()
        {
            string tip = UtilityHelper.GetStringResources("LoseCoreConfigFileTip");
            string catption = UtilityHelper.GetStringResources("InformationTitle");

            if (Directory.Exists(ConstantResource.ConfigDirectory))
            {
                var coreConfigFileList = new List<string>()
                {
                    "DocumentApps.xml",
                    "ProcessBlackList.txt",
                    "ProcessWhiteList.txt",
                    "Service.ini",
                    "ServiceWhiteList.txt",
                    "default.db",
                    "SystemTweaks.db"
                };


                // check if some files are lost
                var configDirectoryInfo = new DirectoryInfo(ConstantResource.ConfigDirectory);
                // A required file counts as present if it sits in the config directory or in its
                // opt subdirectory, top level only. Name matching is case-sensitive.
                var files = configDirectoryInfo.EnumerateFiles("*", SearchOption.TopDirectoryOnly);

                foreach (FileInfo f in files)
                {
                    if (coreConfigFileList.Contains(f.Name))
                        coreConfigFileList.Remove(f.Name);
                }

                configDirectoryInfo = new DirectoryInfo(ConstantResource.ConfigDirectory + "\\opt");
                files = configDirectoryInfo.Exists ? configDirectoryInfo.EnumerateFiles("*", SearchOption.TopDirectoryOnly) : Enumerable.Empty<FileInfo>();

                foreach (FileInfo f in files)
                {
                    if (coreConfigFileList.Contains(f.Name))
                        coreConfigFileList.Remove(f.Name);
                }

                // Any required file found in neither place shows the error and shuts the app down.
                if (coreConfigFileList.Count != 0)
                {
                    MessageBox.Show(tip, catption, MessageBoxButton.OK, MessageBoxImage.Error);
                    App.Current.Shutdown();
                    return false;
                }

            }
            else
            {
                MessageBox.Show(tip, catption, MessageBoxButton.OK, MessageBoxImage.Error);
                App.Current.Shutdown();
                return false;
            }
            return true;
        }


        #region ISettings Members

        public object this[string propertyName] 
        {
            get 
            {
                // Indexer access goes straight through to the application settings. Changes
                // persist only after Save is called.
                return Settings.Default[propertyName];
            }
            set
            {
                Settings.Default[propertyName] = value;
            }
        }

        public void Save()
        {
            Settings.Default.Save();
        }

        #endregion

        public void ForceLatestIEVersionStandardMode()
        {
            var ieVersion = UtilityHelper.GetCurrentIEMajorVersion();
            // Only IE major versions 9 to 11 write an emulation value. Any other version leaves
            // the registry untouched.
            switch (ieVersion)
            {
                case 9:
                    SetBrowerEmulation(9999);
                    break;
                case 10:
                    SetBrowerEmulation(10001);
                    break;
                case 11:
                    SetBrowerEmulation(11001);
                    break;
                default: break;
            }
        }

        private void SetBrowerEmulation(object ieVersion)
        {
            try
            {
                // The value is keyed by the entry assembly's exe name. A missing key or a denied
                // write to LocalMachine is silently ignored.
                using (
                    Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\Microsoft\Internet Explorer\MAIN\FeatureControl\FEATURE_BROWSER_EMULATION",
                        true))
                {
                    if (regKey != null)
                        regKey.SetValue(string.Format("{0}.exe", System.Reflection.Assembly.GetEntryAssembly().GetName().Name), ieVersion);
                }
            }
            catch  // ignored
            {
            }
        }

    }
}
