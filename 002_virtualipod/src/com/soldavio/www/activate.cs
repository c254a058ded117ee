/*
 * Client proxy for a SOAP web service with three operations: LastError, ActivationCount and
 * ActivateProduct. Each operation has a blocking form that calls Invoke and casts the first
 * element of the reply. Each also has a Begin/End pair for asynchronous use through BeginInvoke
 * and EndInvoke. Messages use document/literal wrapped style, and the target address is fixed in
 * the constructor. Warning 1591, about missing XML documentation on public members, is suppressed
 * for this file and restored at its end.
 */
#pragma warning disable 1591

namespace virtualipod.com.soldavio.www {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="activateSoap", Namespace="http://tempuri.org/")]
    public class activate : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public activate() {
            // Every call goes to this address unless Url is changed before invoking.
            this.Url = "http://www.soldavio.com/activate.asmx";
        }
        
        /// <summary>
        /// This attribute fixes the SOAP action and the request and response namespaces. Invoke
        /// finds it through the method name string, so that string must match this method's name.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/LastError", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int LastError() {
            object[] results = this.Invoke("LastError", new object[0]);
            // The first element of the reply is cast to int. A reply of another type throws
            // InvalidCastException.
            return ((int)(results[0]));
        }
        
        /// <summary>
        /// Starts the call without blocking. The callback runs when the call completes, and
        /// EndLastError must be given the returned IAsyncResult to get the value.
        /// </summary>
        public System.IAsyncResult BeginLastError(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LastError", new object[0], callback, asyncState);
        }
        
        public int EndLastError(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ActivationCount", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ActivationCount(string license) {
            // The license string is the only argument sent.
            object[] results = this.Invoke("ActivationCount", new object[] {
                        license});
            return ((int)(results[0]));
        }
        
        public System.IAsyncResult BeginActivationCount(string license, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ActivationCount", new object[] {
                        license}, callback, asyncState);
        }
        
        public int EndActivationCount(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ActivateProduct", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool ActivateProduct(int productid, string license, string uniqueid, string signature, string hash) {
            // The arguments are packed in parameter-list order, which must match the parameters
            // the attribute describes.
            object[] results = this.Invoke("ActivateProduct", new object[] {
                        productid,
                        license,
                        uniqueid,
                        signature,
                        hash});
            // A SOAP fault or a network failure throws instead of returning false.
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginActivateProduct(int productid, string license, string uniqueid, string signature, string hash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ActivateProduct", new object[] {
                        productid,
                        license,
                        uniqueid,
                        signature,
                        hash}, callback, asyncState);
        }
        
        /// <summary>
        /// EndInvoke rethrows any error raised during the asynchronous call and otherwise returns
        /// the boolean reply.
        /// </summary>
        public bool EndActivateProduct(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
    }
}

#pragma warning restore 1591
