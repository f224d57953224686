/*
 * Client proxy for the EstImage SOAP service. Each method sends its arguments as a document-style
 * request to the current Url and casts the first return value to the expected type. TestConnection
 * takes only the company and user; the other calls also send a password hash. The image ids that
 * GetEstImageXml returns are the values GetEstImageImage takes.
 */
using System.Web.Services;
using System.Web.Services.Protocols;

namespace PelriVan.EstImageWebService
{
    /// <summary>
    /// Web-reference proxy of the EstImage web service. The default Url is the stub server on this
    /// machine; MainPage sets it from the WebServiceSetting row when there is one.
    /// </summary>
    [WebServiceBinding(Name = "EstImageServiceSoap", Namespace = "http://tempuri.org/")]
    public class EstImageService : SoapHttpClientProtocol
    {
        public EstImageService()
        {
            // This is set in the constructor, so any later assignment to Url replaces it.
            Url = "http://localhost:5085/EstImageService.asmx";
        }

        [SoapDocumentMethod("http://tempuri.org/TestConnection")]
        public string TestConnection(string companyLoginId, string username)
        {
            return (string)Invoke("TestConnection", new object[] { companyLoginId, username })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetSubQuoteNoList")]
        public string[] GetSubQuoteNoList(string companyLoginId, string username, string passwordHash, string quoteNo)
        {
            return (string[])Invoke("GetSubQuoteNoList", new object[] { companyLoginId, username, passwordHash, quoteNo })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetEstImageXml")]
        public EstImageXml GetEstImageXml(string companyLoginId, string username, string passwordHash, string quoteNo,
            string[] subQuoteNos, bool includeAdditionals, bool includeMain)
        {
            // Invoke matches the values to the method's parameters by position, so this array
            // order must follow the signature.
            return (EstImageXml)Invoke("GetEstImageXml", new object[] { companyLoginId, username, passwordHash, quoteNo, subQuoteNos, includeAdditionals, includeMain })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetEstImageImage")]
        public EstImageImage GetEstImageImage(string companyLoginId, string username, string passwordHash, int imageId)
        {
            // A null reply comes back as null; the stub server sends one for an id it does not
            // know.
            return (EstImageImage)Invoke("GetEstImageImage", new object[] { companyLoginId, username, passwordHash, imageId })[0];
        }
    }
}
