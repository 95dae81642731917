// Part of the storage stand-ins (the SDK client stand-in and the storage stand-in server both compile it):
// the signature that each storage request carries, made with the account key.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.WindowsAzure
{
    internal static class SharedKey
    {
        internal const string Scheme = "SharedKey ";

        internal static string Signature(byte[] key, string method, string date, string account, string path)
        {
            using (HMACSHA256 hmac = new HMACSHA256(key))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(method + "\n" + date + "\n/" + account + path)));
            }
        }

        internal static void Sign(HttpWebRequest request, string account, byte[] key)
        {
            string date = DateTime.UtcNow.ToString("R");
            request.Headers["x-ms-date"] = date;
            request.Headers["Authorization"] = Scheme + account + ":" + Signature(key, request.Method, date, account, request.RequestUri.AbsolutePath);
        }
    }
}
