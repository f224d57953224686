/*
 * These are the types XmlSerializer fills from the MoneyWorks export service's replies: one
 * InvoicesAndAssets wraps an array of invoices and an array of customers. Each type carries the
 * service's XML namespace so that its elements match the SOAP body.
 */
using System;
using System.Xml.Serialization;

// The data the MoneyWorks export web service returns; the stub server in stubs/ serves the same
// classes.
namespace PelriVan.MoneyWorksWebService
{
    [XmlType(Namespace = "http://tempuri.org/")]
    public class InvoicesAndAssets
    {
        /// <summary>
        /// Either array is left null when the reply leaves it out.
        /// </summary>
        public Invoice[] AllInvoices { get; set; }
        public Asset[] AllAssets { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class Invoice
    {
        public int InvoiceNo { get; set; }
        public string NameCode { get; set; }
        /// <summary>
        /// Nullable, so an invoice whose reply carries no date is left null rather than set to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime? InvoiceDate { get; set; }
        public string ExternalAccount { get; set; }
        /// <summary>
        /// Decimal keeps amounts such as 0.10 exact, which double would not.
        /// </summary>
        public decimal Detail_Gross { get; set; }
        public decimal Detail_Net { get; set; }
        public decimal Detail_Tax { get; set; }
    }

    /// <summary>
    /// A customer, written to the MoneyWorks customers file.
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public class Asset
    {
        public string AssetCode { get; set; }
        public string Name { get; set; }
        public string First { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Address4 { get; set; }
        public string State { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Phone3 { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string SupplierType { get; set; }
        public string ABN { get; set; }
    }
}
