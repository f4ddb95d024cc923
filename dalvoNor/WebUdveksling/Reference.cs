/*
 * SOAP client proxy for the exchange server. Each method makes one document/literal call through
 * SoapHttpClientProtocol.Invoke and casts element 0 of the returned array to its result type. The
 * endpoint URL comes from the application settings when the proxy is built.
 */
namespace dalvoNor.WebUdveksling {
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Web reference proxy for the exchange server's WebUdveksling.asmx (document/literal SOAP).
    /// </summary>
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name="WebUdvekslingSoap", Namespace=WebUdveksling.CN_NAMESPACE)]
    public class WebUdveksling : SoapHttpClientProtocol {

        public const string CN_NAMESPACE = "http://tempuri.org/";

        public WebUdveksling() {
            // Each new proxy reads the URL from the settings when it is constructed, and setting
            // Url afterwards redirects only that instance.
            this.Url = global::My.Settings.Default.dalvoNor_WebUdveksling_WebUdveksling;
        }

        [SoapDocumentMethod(CN_NAMESPACE + "Authorize_v2", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public bool Authorize_v2(int brugerid, string password, string version, string installGuid) {
            // Arguments go in the order of this method's parameters. Invoke returns an array whose
            // element 0 is the return value, and a SOAP fault from the server surfaces as a
            // SoapException rather than as false.
            return (bool)this.Invoke("Authorize_v2", new object[] { brugerid, password, version, installGuid })[0];
        }

        [SoapDocumentMethod(CN_NAMESPACE + "LogOut", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public void LogOut() {
            // Calls without parameters send an empty array. Void calls ignore Invoke's result, but
            // they still throw on a fault.
            this.Invoke("LogOut", new object[0]);
        }

        [SoapDocumentMethod(CN_NAMESPACE + "ReportOS", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public void ReportOS(string osVersion, string installGuid) {
            this.Invoke("ReportOS", new object[] { osVersion, installGuid });
        }

        [SoapDocumentMethod(CN_NAMESPACE + "HentNyVersion_v2", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public VersionsOpdateringDst HentNyVersion_v2(string version, string installGuid) {
            // The server's answer is deserialized into VersionsOpdateringDst before this cast. A
            // mismatched response type fails here with an InvalidCastException.
            return (VersionsOpdateringDst)this.Invoke("HentNyVersion_v2", new object[] { version, installGuid })[0];
        }

        [SoapDocumentMethod(CN_NAMESPACE + "CheckOffline", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public OfflineDst CheckOffline() {
            return (OfflineDst)this.Invoke("CheckOffline", new object[0])[0];
        }

        [SoapDocumentMethod(CN_NAMESPACE + "SendEmail", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public void SendEmail(string mailTo, string message) {
            this.Invoke("SendEmail", new object[] { mailTo, message });
        }

        [SoapDocumentMethod(CN_NAMESPACE + "HentKlientTransaktioner", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public Til_KlientDst HentKlientTransaktioner() {
            return (Til_KlientDst)this.Invoke("HentKlientTransaktioner", new object[0])[0];
        }

        [SoapDocumentMethod(CN_NAMESPACE + "KvitterForTransaktioner", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public void KvitterForTransaktioner(ToClientKvittering kvittering) {
            // The receipt data set is sent as the single document parameter, and nothing comes
            // back to check.
            this.Invoke("KvitterForTransaktioner", new object[] { kvittering });
        }

        [SoapDocumentMethod(CN_NAMESPACE + "ModtagKlientData", RequestNamespace=CN_NAMESPACE, ResponseNamespace=CN_NAMESPACE)]
        public ServerKvitteringDst ModtagKlientData(To_Server data) {
            // The client's data set goes out, and the server's receipt data set comes back as
            // element 0.
            return (ServerKvitteringDst)this.Invoke("ModtagKlientData", new object[] { data })[0];
        }
    }
}
