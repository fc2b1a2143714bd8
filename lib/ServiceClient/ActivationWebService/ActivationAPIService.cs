using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace ServiceClient.ActivationWebService
{
    /// <summary>
    /// Client of the maker's activation web service. Its Url comes from the program's configuration
    /// (appSettings key ServiceClient_ActivationWebService_ActivationAPIService) unless the caller sets it.
    /// </summary>
    [WebServiceBinding(Name = "ActivationAPIServiceSoap", Namespace = ActivationAPIService.SoapNamespace)]
    public partial class ActivationAPIService : SoapHttpClientProtocol
    {
        public const string SoapNamespace = "http://www.novapdf.com/ActivationWebService/";

        public ActivationAPIService()
        {
            string urlSetting = ConfigurationManager.AppSettings["ServiceClient_ActivationWebService_ActivationAPIService"];
            if (urlSetting != null)
            {
                this.Url = urlSetting;
            }
        }

        /// <summary>
        /// Activates a product key on a computer.
        /// </summary>
        /// <param name="productKey">Product key</param>
        /// <param name="oemID">OEM ID</param>
        /// <param name="hardwareID">Hardware ID of the computer</param>
        /// <param name="quantity">Number of licences</param>
        /// <param name="info">Registration information (Name=value)</param>
        /// <param name="reactivation">True when the licence is activated again</param>
        /// <returns>The activation response</returns>
        [SoapDocumentMethod(SoapNamespace + "Activate", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string Activate(string productKey, string oemID, string hardwareID, int quantity, string[] info, bool reactivation)
        {
            object[] results = this.Invoke("Activate", new object[] { productKey, oemID, hardwareID, quantity, info, reactivation });
            return ((string)(results[0]));
        }

        /// <summary>
        /// Moves an activation (identified by its sticker code) to a product key.
        /// </summary>
        [SoapDocumentMethod(SoapNamespace + "ChangeActivation", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string ChangeActivation(string stickerCode, string productKey, string oemID, string hardwareID, int quantity, string[] info)
        {
            object[] results = this.Invoke("ChangeActivation", new object[] { stickerCode, productKey, oemID, hardwareID, quantity, info });
            return ((string)(results[0]));
        }

        /// <summary>
        /// Deactivates a product key on a computer.
        /// </summary>
        [SoapDocumentMethod(SoapNamespace + "DeactivateEx", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string DeactivateEx(string productKey, string oemID, string hardwareID, string[] env)
        {
            object[] results = this.Invoke("DeactivateEx", new object[] { productKey, oemID, hardwareID, env });
            return ((string)(results[0]));
        }
    }
}
