// Part of the stand-in web services server: the MoneyWorks export contract.
using System.ServiceModel;
using PelriVan.MoneyWorksWebService;

namespace WebServiceStub
{
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public class ExportMoneyWorksService
    {
        private readonly StubData _data;

        public ExportMoneyWorksService(StubData data)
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

        /// <summary>The company's invoices and customers not yet exported.</summary>
        [OperationContract]
        public InvoicesAndAssets GetInvoicesAndAssets(string companyLoginId, string username, string passwordHash)
        {
            var company = _data.LoggedIn(companyLoginId, username, passwordHash);
            return new InvoicesAndAssets
            {
                AllInvoices = _data.NotExported(company.MoneyWorksInvoices),
                AllAssets = _data.NotExported(company.Customers)
            };
        }

        [OperationContract]
        public void UpdateExportedAssets(string companyLoginId, string username)
        {
            var company = _data.Find(companyLoginId, username).Company;
            _data.MarkExported(company.MoneyWorksInvoices.Concat<object>(company.Customers));
        }
    }
}
