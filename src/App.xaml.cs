using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace TELDETEC
{
    public partial class App : Application
    {

        /// <summary>
        /// Built while App itself is still being constructed, so SaveSettings may find no current
        /// App yet. CityNameSetting then only persists the value, and the caller sets CityName
        /// itself, as Application_Launching does.
        /// </summary>
        SaveSettings mysave = new SaveSettings();
        /// <summary>
        /// Single shared instance, created on the first read of ViewModel.
        /// </summary>
        private static MainViewModel viewModel = null;
        // Easy access to the root frame of the Phone Application
        public PhoneApplicationFrame RootFrame { get; private set; }
        public bool favchange { get; set; }
        public string CityName { get; set; }
        /// <summary>
        /// True only when the database had to be created during this launch.
        /// </summary>
        public bool First { get; set; }
        public DealTableClass TransDeal;
        // Creating the viewModel object itself.
        public static MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = new MainViewModel();
                }
                return viewModel;
            }
        }
        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard XAML initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters   
               Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the app from going to idle.
               Microsoft.Phone.Shell.PhoneApplicationService.Current.UserIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Disabled;
            }
        }
        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            //设置或获取默认城市
            using (DealContext db = new DealContext(DealContext.DBConnectionStr))
            {
               
                // A missing database file marks the first run. Create the tables and store the
                // default city so that later launches read it back.
                if (db.DatabaseExists() == false)
                {
                    db.CreateDatabase();
                    First = true;
                    CityName = "北京";
                    mysave.CityNameSetting("北京");
                }
                else
                {
                    First = false;
                    // Falls back to the same default city if the setting was never written.
                    CityName = mysave.getSavedCityName();
                }
            }
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Ensure that application state is restored appropriately
            if (CityName == null)
            {
                // After the app was removed from memory in the background, Launching does not run
                // again and in-memory properties start empty, so the city is reloaded from
                // settings.
                CityName = mysave.getSavedCityName();
            }
            // If the process stayed in memory, the view model keeps its data; load only when it is
            // empty.
            if (!ViewModel.IsDataLoaded)
            {
                ViewModel.LoadData();
            }
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {

        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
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
            // Outside the debugger nothing is marked handled, so the platform's default handling
            // of the exception applies.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }
        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // RootVisual is assigned only once the first navigation completes, which keeps the
            // splash screen up until a page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
