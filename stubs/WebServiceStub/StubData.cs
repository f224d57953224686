// Part of the stand-in web services server: the companies it serves, read from the JSON file, and
// the login rules all three services share.
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Text.Json;
using MoneyWorks = PelriVan.MoneyWorksWebService;
using Xero = PelriVan.XeroWebService;

namespace WebServiceStub
{
    public class StubData
    {
        public Company[] Companies { get; set; }

        /// <summary>Invoices and customers marked exported, for the life of the server.</summary>
        private readonly HashSet<object> _exported = new HashSet<object>();

        public static StubData Load(string path)
        {
            return JsonSerializer.Deserialize<StubData>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        /// <summary>The company and its user; an unknown one is a fault.</summary>
        public (Company Company, User User) Find(string companyLoginId, string username)
        {
            var company = Companies.FirstOrDefault(c => c.CompanyLoginId == companyLoginId);
            var user = company?.Users.FirstOrDefault(u => u.Username == username);
            if (user == null)
            {
                throw new FaultException("Unknown company or user.");
            }
            return (company, user);
        }

        /// <summary>True when the hash is SHA-1(password + password key) in lower-case hex.</summary>
        public bool CheckLogin(string companyLoginId, string username, string passwordHash)
        {
            var user = Find(companyLoginId, username).User;
            var hash = SHA1.HashData(Encoding.UTF8.GetBytes(user.Password + user.PasswordKey));
            return passwordHash == Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>The user's company; a wrong password hash is a fault.</summary>
        public Company LoggedIn(string companyLoginId, string username, string passwordHash)
        {
            if (!CheckLogin(companyLoginId, username, passwordHash))
            {
                throw new FaultException("Invalid password.");
            }
            return Find(companyLoginId, username).Company;
        }

        /// <summary>The items not yet exported.</summary>
        public T[] NotExported<T>(IEnumerable<T> items)
        {
            lock (_exported)
            {
                return items.Where(i => !_exported.Contains(i)).ToArray();
            }
        }

        public void MarkExported(IEnumerable<object> items)
        {
            lock (_exported)
            {
                _exported.UnionWith(items);
            }
        }
    }

    public class Company
    {
        public string CompanyLoginId { get; set; }
        /// <summary>The folder on the user's machine where quotes are downloaded.</summary>
        public string ExportPath { get; set; }
        public User[] Users { get; set; }
        public Quote[] Quotes { get; set; }
        public Image[] Images { get; set; }
        public MoneyWorks.Invoice[] MoneyWorksInvoices { get; set; }
        public MoneyWorks.Asset[] Customers { get; set; }
        public Xero.Invoice[] XeroInvoices { get; set; }
    }

    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string PasswordKey { get; set; }
    }

    /// <summary>A quote or one of its supplementaries: its XML and the ids of its images.</summary>
    public class QuotePart
    {
        public string SubQuoteNo { get; set; }
        public string Xml { get; set; }
        public int[] ImageIds { get; set; }
    }

    public class Quote : QuotePart
    {
        public string QuoteNo { get; set; }
        public string RegistrationNumber { get; set; }
        public QuotePart[] Supplementaries { get; set; }
    }

    public class Image
    {
        public int Id { get; set; }
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }
}
