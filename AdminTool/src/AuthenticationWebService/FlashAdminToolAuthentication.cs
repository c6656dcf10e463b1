/*
 * Calls an authentication web service over SOAP and returns its reply as a string. The constructor
 * sets a default endpoint. AuthenticateUser sends the username and password as a wrapped, literal
 * document call and returns the first result element. BeginAuthenticateUser and
 * EndAuthenticateUser make the same call asynchronously.
 */
namespace AdminTool.AuthenticationWebService {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="FlashAdminToolAuthenticationSoap", Namespace="http://tempuri.org/")]
    public partial class FlashAdminToolAuthentication : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public FlashAdminToolAuthentication() {
            // The default endpoint is set here, so assign Url after construction to reach a
            // different server.
            this.Url = "http://localhost/ZALRIMEX.FlashAdminTool.AuthenticationWebService/FlashAdminToolA" +
                "uthentication.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/AuthenticateUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string AuthenticateUser(string username, string password) {
            // Invoke sends the arguments in this order under the operation name, and the reply's
            // return value comes back as the first array element.
            object[] results = this.Invoke("AuthenticateUser", new object[] {
                        username,
                        password});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginAuthenticateUser(string username, string password, System.AsyncCallback callback, object asyncState) {
            // The IAsyncResult returned here must be passed to EndAuthenticateUser to get the
            // reply string.
            return this.BeginInvoke("AuthenticateUser", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndAuthenticateUser(System.IAsyncResult asyncResult) {
            // The reply array has the same shape as in the synchronous call, so element 0 is the
            // returned string.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
}
