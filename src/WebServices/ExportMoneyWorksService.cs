/*
 * Client proxy for the MoneyWorks export SOAP service. All four calls take the company and user,
 * and CheckLogin and GetInvoicesAndAssets also send a password hash. CheckLogin replies with a
 * string, which the stub server sets to "true" or "false", not with a bool.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

namespace PelriVan.MoneyWorksWebService
{
    /// <summary>
    /// Web-reference proxy of the MoneyWorks export web service. The default Url is the stub server
    /// on this machine; MainPage sets it from the WebServiceSetting row when there is one.
    /// </summary>
    [WebServiceBinding(Name = "ExportMoneyWorksServiceSoap", Namespace = "http://tempuri.org/")]
    public class ExportMoneyWorksService : SoapHttpClientProtocol
    {
        public ExportMoneyWorksService()
        {
            Url = "http://localhost:5085/ExportMoneyWorksService.asmx";
        }

        [SoapDocumentMethod("http://tempuri.org/GetPasswordKey")]
        public string GetPasswordKey(string companyLoginId, string username)
        {
            return (string)Invoke("GetPasswordKey", new object[] { companyLoginId, username })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/CheckLogin")]
        public string CheckLogin(string companyLoginId, string username, string passwordHash)
        {
            return (string)Invoke("CheckLogin", new object[] { companyLoginId, username, passwordHash })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetInvoicesAndAssets")]
        public InvoicesAndAssets GetInvoicesAndAssets(string companyLoginId, string username, string passwordHash)
        {
            return (InvoicesAndAssets)Invoke("GetInvoicesAndAssets", new object[] { companyLoginId, username, passwordHash })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/UpdateExportedAssets")]
        public void UpdateExportedAssets(string companyLoginId, string username)
        {
            // The result is discarded because the operation returns nothing. A SOAP fault still
            // surfaces as an exception from Invoke.
            Invoke("UpdateExportedAssets", new object[] { companyLoginId, username });
        }
    }
}
