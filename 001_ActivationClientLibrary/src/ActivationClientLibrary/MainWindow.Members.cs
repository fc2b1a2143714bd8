namespace ActivationClientLibrary
{
    public partial class MainWindow
    {
        //the silent activation data (TryActivateLicense), in the OEM's data folder
        public const string ACTIVATION_INI = "activation.ini";

        //the registration data and the last activation error, in the OEM's data folder
        public const string ACTIVATION_DESC = "activation.desc";

        //the longest activation request a mailto link carries
        private const int MAX_REQUEST_LENGTH = 2048;

        //days to complete a manual activation
        private const int MANUAL_ACTIVATION_GRACE_PERIOD = 30;

        //days between the checks of a licence registered in the registry (secret key), and the days of grace after a missed check
        private const int SECRET_KEY_REC_CHECK = 365;
        private const int SECRET_KEY_GRACE_PERIOD = 30;

        //help topic shown by F1 (the current page's)
        private static int helpId = 52;

        //captions of the trial and buy buttons of the magazine edition, and its description (.ctm)
        private string buyButtonCaption;
        private string upgradeButtonCaption;
        private string magazineDescription;
    }
}
