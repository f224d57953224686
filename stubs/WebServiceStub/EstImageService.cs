// Part of the stand-in web services server: the EstImage contract.
using System.ServiceModel;
using System.Xml.Linq;
using PelriVan.EstImageWebService;

namespace WebServiceStub
{
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public class EstImageService
    {
        private readonly StubData _data;

        public EstImageService(StubData data)
        {
            _data = data;
        }

        [OperationContract]
        public string TestConnection(string companyLoginId, string username)
        {
            return _data.Find(companyLoginId, username).User.PasswordKey;
        }

        [OperationContract]
        public string[] GetSubQuoteNoList(string companyLoginId, string username, string passwordHash, string quoteNo)
        {
            var quote = FindQuote(_data.LoggedIn(companyLoginId, username, passwordHash), quoteNo);
            return quote.Supplementaries.Select(s => s.SubQuoteNo).ToArray();
        }

        /// <summary>
        /// Quote number N gives N, plus the listed supplementaries when includeAdditionals is true;
        /// "N/s" gives supplementary s, plus N when includeMain is true.
        /// </summary>
        [OperationContract]
        public EstImageXml GetEstImageXml(string companyLoginId, string username, string passwordHash, string quoteNo,
            string[] subQuoteNos, bool includeAdditionals, bool includeMain)
        {
            var company = _data.LoggedIn(companyLoginId, username, passwordHash);
            var numbers = quoteNo.Split('/');
            var quote = FindQuote(company, numbers[0]);
            var parts = new List<QuotePart>();
            if (numbers.Length == 1)
            {
                parts.Add(quote);
                if (includeAdditionals)
                {
                    parts.AddRange((subQuoteNos ?? new string[0]).Select(s => FindSupplementary(quote, s)));
                }
            }
            else
            {
                if (includeMain)
                {
                    parts.Add(quote);
                }
                parts.Add(FindSupplementary(quote, numbers[1]));
            }

            return new EstImageXml
            {
                ExportPath = company.ExportPath,
                RegistrationNumber = quote.RegistrationNumber,
                XmlData = new XElement("EstImage", parts.Select(p => XElement.Parse(p.Xml))).ToString(),
                ImageIds = parts.SelectMany(p => p.ImageIds).ToArray()
            };
        }

        [OperationContract]
        public EstImageImage GetEstImageImage(string companyLoginId, string username, string passwordHash, int imageId)
        {
            var company = _data.LoggedIn(companyLoginId, username, passwordHash);
            var image = company.Images.FirstOrDefault(i => i.Id == imageId);
            if (image == null)
            {
                return null;
            }
            return new EstImageImage { ExportPath = company.ExportPath, FileName = image.FileName, ImageData = image.Data };
        }

        private static Quote FindQuote(Company company, string quoteNo)
        {
            return company.Quotes.FirstOrDefault(q => q.QuoteNo == quoteNo)
                ?? throw new FaultException(string.Format("Quote {0} not found.", quoteNo));
        }

        private static QuotePart FindSupplementary(Quote quote, string subQuoteNo)
        {
            return quote.Supplementaries.FirstOrDefault(s => s.SubQuoteNo == subQuoteNo)
                ?? throw new FaultException(string.Format("Supplementary {0}/{1} not found.", quote.QuoteNo, subQuoteNo));
        }
    }
}
