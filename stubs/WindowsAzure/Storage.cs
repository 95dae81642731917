// Stand-in for the storage client SDK (Microsoft.WindowsAzure, Microsoft.WindowsAzure.StorageClient), which
// no package registry serves: only the members the program calls. It does the real work over HTTP, signing
// each request with the account key. It always speaks plain HTTP to <account>.blob/.table.core.windows.net,
// whatever DefaultEndpointsProtocol says, so that the requests reach the storage stand-in server in stubs/
// through the HTTP proxy setting.
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Data.Services.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.WindowsAzure
{
    public class CloudStorageAccount
    {
        internal readonly StorageCredentialsAccountAndKey Credentials;

        private CloudStorageAccount(StorageCredentialsAccountAndKey credentials)
        {
            Credentials = credentials;
        }

        /// <summary>
        /// Reads "name=value;" settings; AccountName and AccountKey are required and the key must be base64.
        /// </summary>
        public static CloudStorageAccount Parse(string connectionString)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (string setting in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = setting.IndexOf('=');
                if (equals <= 0)
                {
                    throw new FormatException("Malformed setting '" + setting + "' in the connection string.");
                }
                settings[setting.Substring(0, equals)] = setting.Substring(equals + 1);
            }
            string name, key;
            if (!settings.TryGetValue("AccountName", out name) || name.Length == 0 || !settings.TryGetValue("AccountKey", out key) || key.Length == 0)
            {
                throw new FormatException("The connection string needs AccountName and AccountKey.");
            }
            return new CloudStorageAccount(new StorageCredentialsAccountAndKey(name, key));
        }

        /// <summary>
        /// Sends one signed request to the account's blob service and returns the response body.
        /// </summary>
        internal string SendBlobRequest(string method, string pathAndQuery, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + Credentials.AccountName + ".blob.core.windows.net/" + pathAndQuery);
            request.Method = method;
            Credentials.SignRequest(request);
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Names of the blobs in a container that start with the prefix.
        /// </summary>
        internal IList<string> ListBlobs(string container, string prefix)
        {
            string listing = SendBlobRequest("GET", container + "?restype=container&comp=list&prefix=" + Uri.EscapeDataString(prefix), null);
            return XDocument.Parse(listing).Descendants("Name").Select(name => name.Value).ToList();
        }
    }

    public abstract class StorageCredentials
    {
        internal abstract void SignRequest(HttpWebRequest request);
    }

    public class StorageCredentialsAccountAndKey : StorageCredentials
    {
        internal readonly string AccountName;
        private readonly byte[] key;

        public StorageCredentialsAccountAndKey(string accountName, string key)
        {
            AccountName = accountName;
            this.key = Convert.FromBase64String(key);
        }

        internal override void SignRequest(HttpWebRequest request)
        {
            SharedKey.Sign(request, AccountName, key);
        }
    }
}

namespace Microsoft.WindowsAzure.StorageClient
{
    /// <summary>
    /// The framework's data-services context at the table endpoint, signing every request.
    /// </summary>
    public class TableServiceContext : DataServiceContext
    {
        public TableServiceContext(string baseAddress, StorageCredentials credentials)
            : base(new Uri(baseAddress))
        {
            IgnoreMissingProperties = true;
            SendingRequest += (sender, e) => credentials.SignRequest((HttpWebRequest)e.Request);
        }
    }

    [DataServiceKey("PartitionKey", "RowKey")]
    public abstract class TableServiceEntity
    {
        protected TableServiceEntity()
        {
        }

        protected TableServiceEntity(string partitionKey, string rowKey)
        {
            PartitionKey = partitionKey;
            RowKey = rowKey;
        }

        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
    }
}
