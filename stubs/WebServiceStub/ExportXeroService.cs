// Part of the stand-in web services server: the Xero export contract.
using System.ServiceModel;
using PelriVan.XeroWebService;

namespace WebServiceStub
{
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public class ExportXeroService
    {
        private readonly StubData _data;

        public ExportXeroService(StubData data)
        {
            _data = data;
        }

        [OperationContract]
        public string GetPasswordKey(string companyLoginId, string username)
        {
            return _data.Find(companyLoginId, username).User.PasswordKey;
        }

        [OperationContract]
        public string CheckLogin(string companyLoginId, string username, string passwordHash)
        {
            return _data.CheckLogin(companyLoginId, username, passwordHash) ? "true" : "false";
        }

        /// <summary>The company's Xero invoices not yet exported.</summary>
        [OperationContract]
        public InvoicesAndAssets GetInvoicesAndAssets(string companyLoginId, string username, string passwordHash)
        {
            var company = _data.LoggedIn(companyLoginId, username, passwordHash);
            return new InvoicesAndAssets { AllInvoices = _data.NotExported(company.XeroInvoices) };
        }

        [OperationContract]
        public void UpdateExportedAssets(string companyLoginId, string username)
        {
            _data.MarkExported(_data.Find(companyLoginId, username).Company.XeroInvoices);
        }
    }
}
