/*
 * Holds AppHandler's app-wide configuration and the constructor that seeds it. The constructor
 * passes the depth argument to ApplicationBase and stores the two App Center secrets in a new
 * AppCenterString. It then gives the handler a blank ClientViewClass as its active view and calls
 * InitializeAppParameters with the supplied parameters. The many static properties belong to the
 * process: every AppHandler instance and any other code read and write the same values, and each
 * stays null, zero or false until something assigns it.
 */
namespace AndroidApp
{
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Resources;

    using Rg.Plugins.Popup.Services;

    using Xamarin.Essentials;
    using Xamarin.Forms;
    using XamarinDeviceInfo = Xamarin.Essentials.DeviceInfo;

    using DTO = DataTransferObjectsLib.DataTransferObjects;

    using BoosterXamarinClientLib;
    using DataTransferObjectsLib;

    using Contracts;

    using AppCenterString = Plugin.AppCenter.AppCenterString;

    using Utils;

    public partial class AppHandler : ApplicationBase
    {
        /// <summary>
        /// The static constructor is empty, so it sets none of the static settings below; they keep
        /// their default values until assigned.
        /// </summary>
        static AppHandler()
        {
        }

        public AppHandler(string a_AppCenterIosSecret,
                          string a_AppCenterAndroidSecret,
                          int a_InitialReferenceViewNumContainerGoFurtherDepth,
                          AppParameters a_AppParameters) : base(a_InitialReferenceViewNumContainerGoFurtherDepth)
        {
            AppC = new AppCenterString();
            // Both platform secrets are stored whichever platform the app is running on.
            AppC.IosSecret = a_AppCenterIosSecret;
            AppC.AndroidSecret = a_AppCenterAndroidSecret;

            // ActiveView starts as an empty ClientViewClass, with null strings and zero balances,
            // before InitializeAppParameters runs.
            ActiveView = new ClientViewClass();

            // Runs last, after AppC and ActiveView are set, so both are already in place while it
            // executes.
            InitializeAppParameters(a_AppParameters);
        }

        /// <summary>
        /// Static, so these values belong to the process rather than to one AppHandler; changing
        /// one affects every reader.
        /// </summary>
        public static string ServerUrl { get; set; }
        public static string TokensServerUrl { get; set; }
        public static string Product { get; set; }
        public static string AppVersion { get; set; }
        public static string AppVersionReply { get; set; }
        public static string SupportEmail { get; set; }
        public static string EnterpriseIdentifier { get; set; }

        public static bool CheckSslCertificate { get; set; }
        public static string CheckSslCertificateByCaPoolFilename { get; set; }
        public static string CheckSslCertificateByThumbPrint { get; set; }

        public static string Ios_refetch_balance_interval { get; set; }
        public static string Device_Platform { get; set; }
        public static string New_version_check_iteration_type { get; set; }
        public static string Uid { get; set; }

        public static string InAppBillingDeveloperPayload { get; set; }
        public static string InAppBillingPublicKey { get; set; }
        public static string UwpInAppStoreLocalTestXmlFileRelativePath { get; set; }
        public static string InAppBillingCurrencyCode { get; set; }

        public static string Android_AnyNetworkAvailable_iteration_type { get; set; }
        public static string AdmobAppId { get; set; }
        public static string Ios_YandexMetrica_KEY { get; set; }
        public static string Android_YandexMetrica_KEY { get; set; }

        /// <summary>
        /// These interval and count settings hold 0 until assigned.
        /// </summary>
        public static int RequestingInterval { get; set; }
        public static int RequestTimeout { get; set; }
        public static int VersionCheckingInterval { get; set; }
        public static int NetworkCheckingInterval { get; set; }
        public static int TopUpPageAppearenceMinimumInterval { get; set; }
        public static int InAppBalanceQueryInterval { get; set; }
        public static int InAppBalanceQueryMaximumNumber { get; set; }
        public static int TokenExpirationCheckingInterval { get; set; }
        public static int ReceivedInAppPurchasesManagingInterval { get; set; }
        public static int DailyBonusCheckingInterval { get; set; }
        public static int NewVersionLaunchControlMaximumInterval { get; set; }

        public static int Android_InAppPurchaseRetryNumber { get; set; }

        public static int Ios_AlertVersionToleranceDays { get; set; }
        /// <summary>
        /// These int values sit beside string properties with similar names, but each is separate
        /// storage, so setting one does not update the other.
        /// </summary>
        public static int New_version_check_iteration_type_int { get; set; }
        public static int Android_AnyNetworkAvailable_iteration_type_int { get; set; }
        public static int Android_InAppPurchaseMaxTransactionSuccessfullyProcessTime { get; set; }

        public static int ErrorDisplaying_emails_number { get; set; }
        public static int ErrorDisplaying_emails_max_interval { get; set; }
        public static int MinimumInAppPurchaseExecutionInTheLastDaysInterval { get; set; }
    }
}
