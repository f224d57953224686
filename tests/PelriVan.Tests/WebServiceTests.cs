/*
 * Tests three SOAP proxies against a stub server loaded with sample data. Each login uses the same
 * handshake: the service returns a per-user key, the test hashes the password "demo" with that key
 * appended, and the hash then goes with the company and user on each call. The tests cover
 * EstImage quote and image downloads, refusal of bad credentials, the MoneyWorks export and its
 * exported flag, and Xero invoice fields. The MoneyWorks test marks the sample data exported, and
 * after that the same call returns nothing.
 */
using System.Linq;
using System.Web.Services.Protocols;
using PelriVan.EstImageWebService;
using PelriVan.MoneyWorksWebService;
using PelriVan.XeroWebService;
using Xunit;

namespace PelriVan.Tests
{
    /// <summary>
    /// Through the proxies' default Url, against the stub server started with its sample data.
    /// </summary>
    public class WebServiceTests
    {
        private const string Company = "DEMO";
        private const string User = "admin";

        /// <summary>
        /// The key is appended after the password before hashing, so a wrong key or password gives
        /// a different hash.
        /// </summary>
        private static string Hash(string passwordKey)
        {
            return new SimpleCryptography().GetSwcSha1("demo" + passwordKey);
        }

        [Fact]
        public void EstImageQuoteDownload()
        {
            var service = new EstImageService();
            // TestConnection's return value is the key for the hash.
            var hash = Hash(service.TestConnection(Company, User));

            Assert.Equal(new[] { "1", "2" }, service.GetSubQuoteNoList(Company, User, hash, "1001"));
            // A quote with no sub quotes gives an empty list, not an error.
            Assert.Empty(service.GetSubQuoteNoList(Company, User, hash, "1002"));

            // "1001/1" names main quote 1001 and sub quote 1. The returned XML holds elements for
            // both.
            var xml = service.GetEstImageXml(Company, User, hash, "1001/1", new string[] { }, false, true);
            Assert.Equal("ABC123", xml.RegistrationNumber);
            Assert.Equal("C:\\EstImage", xml.ExportPath);
            Assert.Contains("No=\"1001\"", xml.XmlData);
            Assert.Contains("No=\"1001/1\"", xml.XmlData);
            Assert.Equal(new[] { 1, 2 }, xml.ImageIds);

            var image = service.GetEstImageImage(Company, User, hash, 2);
            Assert.Equal("1001_headlamp.png", image.FileName);
            Assert.Equal(18, image.ImageData.Length);
            // An unknown image id returns null rather than a fault.
            Assert.Null(service.GetEstImageImage(Company, User, hash, 99));
        }

        [Fact]
        public void EstImageRefusesWrongPasswordAndUnknownUser()
        {
            var service = new EstImageService();
            var key = service.TestConnection(Company, User);

            // A bad hash or an unknown user surfaces as a SoapException. ThrowsAny also accepts
            // types derived from it.
            Assert.ThrowsAny<SoapException>(() => service.GetSubQuoteNoList(Company, User, new SimpleCryptography().GetSwcSha1("wrong" + key), "1001"));
            Assert.ThrowsAny<SoapException>(() => service.TestConnection(Company, "nobody"));
        }

        [Fact]
        public void MoneyWorksExportMarksInvoicesAndCustomersExported()
        {
            var service = new ExportMoneyWorksService();
            var key = service.GetPasswordKey(Company, User);
            // CheckLogin answers with the strings "true" or "false" instead of throwing on a bad
            // hash.
            Assert.Equal("false", service.CheckLogin(Company, User, Hash(key + "x")));
            Assert.Equal("true", service.CheckLogin(Company, User, Hash(key)));

            var exported = service.GetInvoicesAndAssets(Company, User, Hash(key));
            Assert.Equal(new[] { 501, 502 }, exported.AllInvoices.Select(i => i.InvoiceNo).OrderBy(n => n));
            Assert.Equal(935.00m, exported.AllInvoices.Single(i => i.InvoiceNo == 502).Detail_Gross);
            // The asset order is checked as returned. Invoices, in contrast, are sorted first.
            Assert.Equal(new[] { "SMITHJ", "JONESA" }, exported.AllAssets.Select(a => a.AssetCode));

            // Called with only company and user, and no hash. Afterwards both lists come back
            // empty.
            service.UpdateExportedAssets(Company, User);
            var after = service.GetInvoicesAndAssets(Company, User, Hash(key));
            Assert.Empty(after.AllInvoices);
            Assert.Empty(after.AllAssets);
        }

        [Fact]
        public void XeroExportGetsInvoices()
        {
            var service = new ExportXeroService();
            var hash = Hash(service.GetPasswordKey(Company, User));

            var invoice = service.GetInvoicesAndAssets(Company, User, hash).AllInvoices.Single();
            Assert.Equal("Smith, John", invoice.ContactName);
            Assert.Equal(935.00m, invoice.Amount);
            // InvoiceDate is nullable, so .Value throws if the stub sends no date.
            Assert.Equal(11, invoice.InvoiceDate.Value.Month);
        }
    }
}
