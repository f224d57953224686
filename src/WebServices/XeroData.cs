using System;
using System.Xml.Serialization;

// The data the Xero export web service returns; the stub server in stubs/ serves the same classes.
namespace PelriVan.XeroWebService
{
    [XmlType(Namespace = "http://tempuri.org/")]
    public class InvoicesAndAssets
    {
        public Invoice[] AllInvoices { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class Invoice
    {
        public string ContactName { get; set; }
        public string EmailAddress { get; set; }
        public string POAddressLine1 { get; set; }
        public string POCity { get; set; }
        public string PORegion { get; set; }
        public int InvoiceNo { get; set; }
        public DateTime? InvoiceDate { get; set; }
        public decimal Amount { get; set; }
        public string ExternalAccount { get; set; }
        public string TaxType { get; set; }
    }
}
