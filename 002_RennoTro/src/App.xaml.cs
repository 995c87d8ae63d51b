using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using RennoTro.lang;
using System.IO.IsolatedStorage;

namespace RennoTro
{
    public partial class App : Application
    {
        public static bool IsTrial = true;
        /// <summary>
        /// 20000 metres, that is 20 km.
        /// </summary>
        public const double TrialMeters = 1000 * 20;
        /// <summary>
        /// When set, Application_Closing records that no training is in progress and saves no
        /// session.
        /// </summary>
        public static bool IsClosing = false;

        static void CheckIfTrial()
        {
            // IsTrial stays true until this check has run.
            LicenseInformation LicInfo = new LicenseInformation();
            IsTrial = LicInfo.IsTrial();
        }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            // Global handler for uncaught exceptions
            UnhandledException += Application_UnhandledException;

            InitializeComponent();

            InitializePhoneApplication();

            CheckIfTrial();

            // This must follow InitializePhoneApplication, which creates RootFrame. Before that
            // RootFrame is null.
            TiltEffect.SetIsTiltEnabled((Application.Current as App).RootFrame, true);
        }

        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            checkTmpSessions();
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            checkTmpSessions();
        }
        

        /// <summary>
        /// The app may be terminated after deactivation. The training flag and a running session
        /// are therefore saved here. Nothing is saved if the main page was never created.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            if (Settings.mainPage != null)
            {
                Settings.SaveValue("TmpIsTraining", MainPage.IsTraining);

                if (MainPage.IsTraining)
                    Settings.mainPage.SaveSession(true);
            }
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Closing on purpose clears the flag so the next start does not treat the workout as
            // unfinished.
            if (IsClosing)
            {
                Settings.SaveValue("TmpIsTraining", false);
                return;
            }

            if (Settings.mainPage != null)
            {
                Settings.SaveValue("TmpIsTraining", MainPage.IsTraining);

                if (MainPage.IsTraining)
                    Settings.mainPage.SaveSession(true);
            }
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        /// <summary>
        /// Picks the first .dat file in TmpSession and passes its lower-cased name without the
        /// extension on for loading. If the main page does not exist yet, the name is kept in
        /// MainPage.TempSession instead.
        /// </summary>
        private void checkTmpSessions()
        {
            string tmpFile = "";

            // Storage errors are swallowed and leave tmpFile empty, so nothing is restored.
            try
            {
                var store = IsolatedStorageFile.GetUserStoreForApplication();

                if (store.DirectoryExists("TmpSession"))
                {
                    foreach (var file in store.GetFileNames("TmpSession\\*"))
                    {
                        if (file.ToLower().EndsWith(".dat"))
                        {
                            // Replace removes every ".dat" in the name, not only the trailing one,
                            // so "a.dat.dat" becomes "a".
                            tmpFile = file.ToLower().Replace(".dat", "");
                            break;
                        }
                    }
                }

                store.Dispose();
            }
            catch { }

            if (tmpFile.Length > 0)
            {
                if (Settings.mainPage != null)
                    Settings.mainPage.LoadSession(tmpFile, true);
                else
                    MainPage.TempSession = tmpFile;
            }
        }
    }
}
