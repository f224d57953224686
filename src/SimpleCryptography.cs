using System.Security.Cryptography;
using System.Text;

namespace PelriVan
{
    public class SimpleCryptography
    {
        /// <summary>
        /// The SHA-1 digest of the text's UTF-8 bytes, as lower-case hex.
        /// </summary>
        public string GetSwcSha1(string text)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
                var builder = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
