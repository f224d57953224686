/*
 * Holds a company login, username and password, two skip flags and an export path as plain
 * properties.
 */
namespace PelriVan
{
    public class LocalCredential
    {
        public string CompanyLoginId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool SkipSupplementary { get; set; }
        public bool SkipImages { get; set; }
        public string ExportPath { get; set; }
    }
}
