/*
 * Builds the app's single window around MainPage. At construction it also subscribes handlers to
 * process-wide unhandled exceptions and to task exceptions that nobody observed.
 */
namespace AndroidApp
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        protected override Window CreateWindow(IActivationState activationState)
        {
            return new Window(new MainPage());
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var exception = (Exception)e.ExceptionObject;
        }

        /// <summary>
        /// Calling SetObserved marks the faulted task's exception as handled, so the runtime's
        /// unobserved-exception policy does not escalate it.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Handle unobserved exceptions from tasks.
            e.SetObserved();
        }
    }
}
