using System.Xml.Serialization;

// The data the EstImage web service returns; the stub server in stubs/ serves the same classes.
namespace PelriVan.EstImageWebService
{
    [XmlType(Namespace = "http://tempuri.org/")]
    public class EstImageXml
    {
        public string ExportPath { get; set; }
        public string RegistrationNumber { get; set; }
        public string XmlData { get; set; }
        public int[] ImageIds { get; set; }
    }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class EstImageImage
    {
        public string ExportPath { get; set; }
        public string FileName { get; set; }
        public byte[] ImageData { get; set; }
    }
}
