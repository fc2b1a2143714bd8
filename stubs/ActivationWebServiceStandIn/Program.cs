// Stand-in for the maker's activation web service (ActivationAPIService.asmx), not the real server: it answers the SOAP
// calls the client sends (Activate, ChangeActivation, DeactivateEx) and refuses every one of them, as the server refuses
// a request it does not grant. It makes no licence: the client's licence checks stay in force.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace ActivationWebServiceStandIn
{
    public static class Program
    {
        private const string SoapNamespace = "http://www.novapdf.com/ActivationWebService/";
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        // the server's refusal: a response code the client has no special handling for, with the server's message
        private const int REFUSED_CODE = 1;
        private const string REFUSED_MESSAGE = "The activation server refused the request (this is a stand-in for the activation server: it grants no activation, reactivation or deactivation).";

        /// <summary>
        /// Usage: ActivationWebServiceStandIn.exe [url]. Without a url, the appSetting ServiceClient_ActivationWebService_ActivationAPIService.
        /// Listens on every path of the url's host and port.
        /// </summary>
        public static int Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ServiceClient_ActivationWebService_ActivationAPIService"];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(new Uri(url).GetLeftPart(UriPartial.Authority) + "/");
            listener.Start();
            Console.WriteLine("Stand-in for the activation web service listening at " + url + " (refuses every request; stop it with Ctrl+C)");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Cannot answer " + context.Request.Url + ": " + e.Message);
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "POST")
            {
                Write(context.Response, 200, "text/plain", REFUSED_MESSAGE);
                return;
            }

            XElement body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = XDocument.Load(reader).Root.Element(Soap + "Body");
            }
            string method = (context.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
            method = method.StartsWith(SoapNamespace) ? method.Substring(SoapNamespace.Length) : string.Empty;
            bool known = method == "Activate" || method == "ChangeActivation" || method == "DeactivateEx";
            if (!known || body == null || body.Element(XName.Get(method, SoapNamespace)) == null)
            {
                Write(context.Response, 500, "text/xml; charset=utf-8", Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"),
                    new XElement("faultstring", "Server did not recognize the value of HTTP Header SOAPAction: " + context.Request.Headers["SOAPAction"]))));
                return;
            }

            Console.WriteLine(method + " refused");

            // the client takes any DeactivateEx answer for a done deactivation: the server refuses one with a fault
            if (method == "DeactivateEx")
            {
                Write(context.Response, 500, "text/xml; charset=utf-8", Envelope(new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", REFUSED_MESSAGE))));
                return;
            }

            // the response document ActivateApp reads: ResponseCode, ResponseMessage and faq_link in base64, ActivationToken's first attribute
            XElement response = new XElement("ActivationResponse",
                new XElement("ResponseCode", REFUSED_CODE),
                new XElement("ResponseMessage", Base64(REFUSED_MESSAGE)),
                new XElement("ActivationToken", new XAttribute("type", "activate")),
                new XElement("faq_link", Base64(context.Request.Url.GetLeftPart(UriPartial.Path))));
            XNamespace ns = SoapNamespace;
            Write(context.Response, 200, "text/xml; charset=utf-8",
                Envelope(new XElement(ns + (method + "Response"), new XElement(ns + (method + "Result"), response.ToString(SaveOptions.DisableFormatting)))));
        }

        private static string Envelope(XElement content)
        {
            XElement envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap.NamespaceName), new XElement(Soap + "Body", content));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting);
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        private static void Write(HttpListenerResponse response, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
