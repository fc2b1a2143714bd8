using Ops;

namespace DeactivationClientLibrary
{
    /// <summary>
    /// Data of the manual deactivation window.
    /// </summary>
    public class DeactivationViewModel
    {
        public string Oem { get; set; }

        public string ManualDeactivationURL { get; set; }

        public string ManualActivationEmail { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Reads the product name from the OEM's .ctm file.
        /// </summary>
        public void LoadCTMData(string oem)
        {
            ProductName = UtilOps.GetKey(oem, "CPN", FileType.Ctm);
        }
    }
}
