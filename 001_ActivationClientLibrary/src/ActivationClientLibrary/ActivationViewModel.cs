using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ServiceClient.WAFService;

namespace ActivationClientLibrary
{
    /// <summary>
    /// Data of the activation window (its DataContext): licence state, registration data and page texts.
    /// </summary>
    public class ActivationViewModel : INotifyPropertyChanged
    {
        private string oem;
        private string productKey = string.Empty;
        private string licenseFilePath = string.Empty;
        private string activationFilePath = string.Empty;
        private string firstName;
        private string lastName;
        private string email;
        private string company;
        private string comments;
        private string secretKey;
        private string edition;
        private string errorMessage;
        private string errorDate;
        private string manualActivationEmail;
        private string headerTitle;
        private string firstPageLabel;
        private string trialPageTitle;
        private string trialPageDescription;
        private string webServiceURL;
        private string privacyPolicyURL;
        private int quantity = 1;
        private int licenseType;
        private int gracePeriod;
        private int errorCode;
        private bool expired;
        private bool hasActivation;
        private bool firstActivation;
        private bool isLiteMagEdition;
        private bool manualActivationStarted;
        private bool keyBasedOnlineActivation;
        private bool isProChecked;
        private bool isStdChecked;
        private bool isLiteChecked;
        private DateTime reccurentCheck;
        private DateTime expirationDate;
        private States state;
        private ProxyData proxyData;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Oem { get => oem; set => Set(ref oem, value); }
        public string ProductKey { get => productKey; set => Set(ref productKey, value); }
        public string LicenseFilePath { get => licenseFilePath; set => Set(ref licenseFilePath, value); }
        public string ActivationFilePath { get => activationFilePath; set => Set(ref activationFilePath, value); }
        public string FirstName { get => firstName; set => Set(ref firstName, value); }
        public string LastName { get => lastName; set => Set(ref lastName, value); }
        public string Email { get => email; set => Set(ref email, value); }
        public string Company { get => company; set => Set(ref company, value); }
        public string Comments { get => comments; set => Set(ref comments, value); }
        public string SecretKey { get => secretKey; set => Set(ref secretKey, value); }
        public string Edition { get => edition; set => Set(ref edition, value); }
        public string ErrorMessage { get => errorMessage; set => Set(ref errorMessage, value); }
        public string ErrorDate { get => errorDate; set => Set(ref errorDate, value); }
        public string ManualActivationEmail { get => manualActivationEmail; set => Set(ref manualActivationEmail, value); }
        public string HeaderTitle { get => headerTitle; set => Set(ref headerTitle, value); }
        public string FirstPageLabel { get => firstPageLabel; set => Set(ref firstPageLabel, value); }
        public string TrialPageTitle { get => trialPageTitle; set => Set(ref trialPageTitle, value); }
        public string TrialPageDescription { get => trialPageDescription; set => Set(ref trialPageDescription, value); }
        public string WebServiceURL { get => webServiceURL; set => Set(ref webServiceURL, value); }
        public string PrivacyPolicyURL { get => privacyPolicyURL; set => Set(ref privacyPolicyURL, value); }
        public int Quantity { get => quantity; set => Set(ref quantity, value); }
        public int LicenseType { get => licenseType; set => Set(ref licenseType, value); }
        public int GracePeriod { get => gracePeriod; set => Set(ref gracePeriod, value); }
        public int ErrorCode { get => errorCode; set => Set(ref errorCode, value); }
        public bool Expired { get => expired; set => Set(ref expired, value); }
        public bool HasActivation { get => hasActivation; set => Set(ref hasActivation, value); }
        public bool FirstActivation { get => firstActivation; set => Set(ref firstActivation, value); }
        public bool IsLiteMagEdition { get => isLiteMagEdition; set => Set(ref isLiteMagEdition, value); }
        public bool ManualActivationStarted { get => manualActivationStarted; set => Set(ref manualActivationStarted, value); }
        public bool KeyBasedOnlineActivation { get => keyBasedOnlineActivation; set => Set(ref keyBasedOnlineActivation, value); }
        public bool IsProChecked { get => isProChecked; set => Set(ref isProChecked, value); }
        public bool IsStdChecked { get => isStdChecked; set => Set(ref isStdChecked, value); }
        public bool IsLiteChecked { get => isLiteChecked; set => Set(ref isLiteChecked, value); }
        public DateTime ReccurentCheck { get => reccurentCheck; set => Set(ref reccurentCheck, value); }
        public DateTime ExpirationDate { get => expirationDate; set => Set(ref expirationDate, value); }
        public States State { get => state; set => Set(ref state, value); }
        public ProxyData ProxyData { get => proxyData; set => Set(ref proxyData, value); }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
