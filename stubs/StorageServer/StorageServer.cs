// Storage stand-in server: replaces the cloud storage service (the diagnostics control container's blobs and
// the tables) and the world clock web page, which cannot be had here. Run as `mono StorageServer.exe <folder>
// <port>`: it listens on 127.0.0.1 as the HTTP proxy that the program's requests go through, and tells from
// each request's host what is asked. All data comes from the folder, one sub-folder per storage account:
//   <account>/key                           the account key, base64
//   <account>/blobs/<container>/<blob name> a blob ('/' in its name makes sub-folders)
//   <account>/tables/<Table>.txt            a table: a tab-separated header of property names (a typed one as
//                                           Name:Edm.Int64 or Name:Edm.Double), then one entity per line
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Microsoft.WindowsAzure;

namespace StorageStandIn
{
    /// <summary>
    /// Answers each accepted connection on a pool thread. Serve reads the request head and any
    /// Content-Length body, rebuilds an absolute URI from the Host header when the request line
    /// holds only a path, and calls Answer under one lock, so no two requests touch the data folder
    /// at once. Answer sends the clock-page host to a fixed page. For storage hosts, it first
    /// checks the signature against the account's key file and then hands the request to AnswerBlob
    /// or AnswerTable. Every reply asks to close the connection, and the client is disposed after
    /// it is written.
    /// </summary>
    public class StorageServer
    {
        private const int PageSize = 1000;
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace D = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private static readonly XNamespace M = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        private static readonly Regex Comparison = new Regex(@"^\s*\(?\s*(\w+)\s+(eq|ne|gt|ge|lt|le)\s+'((?:[^']|'')*)'\s*\)?\s*(and\s|$)");

        private readonly string folder;
        private readonly TcpListener listener;
        private readonly object gate = new object();

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: StorageServer <folder> <port>");
                Environment.Exit(2);
            }
            StorageServer server = new StorageServer(args[0], int.Parse(args[1]));
            Console.WriteLine("Storage stand-in on 127.0.0.1:" + server.Port + " serving " + Path.GetFullPath(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 (port 0 takes a free port).
        /// </summary>
        public StorageServer(string folder, int port)
        {
            this.folder = folder;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(state => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string[] head = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                string[] requestLine = head[0].Split(' ');
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string line in head.Skip(1).Where(l => l.Contains(':')))
                {
                    headers[line.Substring(0, line.IndexOf(':')).Trim()] = line.Substring(line.IndexOf(':') + 1).Trim();
                }
                string body = "";
                string length;
                if (headers.TryGetValue("Content-Length", out length) && int.Parse(length) > 0)
                {
                    if (headers.ContainsKey("Expect"))
                    {
                        Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                    }
                    byte[] bytes = new byte[int.Parse(length)];
                    for (int read = 0; read < bytes.Length; )
                    {
                        read += stream.Read(bytes, read, bytes.Length - read);
                    }
                    body = Encoding.UTF8.GetString(bytes);
                }
                Uri uri = requestLine[1].StartsWith("/") ? new Uri("http://" + headers["Host"] + requestLine[1]) : new Uri(requestLine[1]);
                Reply reply;
                lock (gate)
                {
                    reply = Answer(requestLine[0], uri, headers, body);
                }
                StringBuilder response = new StringBuilder("HTTP/1.1 " + reply.Status + "\r\n");
                byte[] content = Encoding.UTF8.GetBytes(reply.Body);
                reply.Headers["Content-Type"] = reply.ContentType;
                reply.Headers["Content-Length"] = content.Length.ToString();
                reply.Headers["Connection"] = "close";
                reply.Headers["Proxy-Connection"] = "close";
                foreach (KeyValuePair<string, string> header in reply.Headers)
                {
                    response.Append(header.Key + ": " + header.Value + "\r\n");
                }
                Write(stream, response.Append("\r\n").ToString());
                stream.Write(content, 0, content.Length);
            }
        }

        private static string ReadHead(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            while (bytes.Count < 4 || bytes[bytes.Count - 4] != '\r' || bytes[bytes.Count - 3] != '\n' || bytes[bytes.Count - 2] != '\r' || bytes[bytes.Count - 1] != '\n')
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    break;
                }
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private Reply Answer(string method, Uri uri, Dictionary<string, string> headers, string body)
        {
            string host = uri.Host.ToLowerInvariant();
            if (host == "www.timeanddate.com" && uri.AbsolutePath.StartsWith("/worldclock"))
            {
                return new Reply("200 OK", "text/html; charset=utf-8",
                    "<html><body><p>UTC time: <strong id=ctu>" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "</strong></p></body></html>");
            }
            bool blob = host.EndsWith(".blob.core.windows.net");
            if (!blob && !host.EndsWith(".table.core.windows.net"))
            {
                return new Reply("404 Not Found", "text/plain", "Not served by the storage stand-in: " + uri);
            }
            string account = host.Substring(0, host.IndexOf('.'));
            if (!Authorized(account, method, uri, headers))
            {
                return new Reply("403 Forbidden", "text/plain", "Server failed to authenticate the request.");
            }
            Dictionary<string, string> query = new Dictionary<string, string>();
            foreach (string pair in uri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            string path = Uri.UnescapeDataString(uri.AbsolutePath).Trim('/');
            return blob ? AnswerBlob(account, method, path, query, body) : AnswerTable(account, path, query);
        }

        private bool Authorized(string account, string method, Uri uri, Dictionary<string, string> headers)
        {
            string keyFile = Path.Combine(folder, account, "key");
            string authorization, date;
            if (!File.Exists(keyFile) || !headers.TryGetValue("Authorization", out authorization) || !headers.TryGetValue("x-ms-date", out date))
            {
                return false;
            }
            byte[] key = Convert.FromBase64String(File.ReadAllText(keyFile).Trim());
            // Only this simplified signature over method, date, account and path is checked. The
            // real service signs more of the request, such as its canonical headers and query
            // parameters.
            return authorization == SharedKey.Scheme + account + ":" + SharedKey.Signature(key, method, date, account, uri.AbsolutePath);
        }

        private Reply AnswerBlob(string account, string method, string path, Dictionary<string, string> query, string body)
        {
            string container = path.Split('/')[0];
            string containerFolder = Path.Combine(folder, account, "blobs", container);
            if (path == container)
            {
                string prefix;
                query.TryGetValue("prefix", out prefix);
                IEnumerable<string> names = Directory.Exists(containerFolder)
                    ? Directory.GetFiles(containerFolder, "*", SearchOption.AllDirectories).Select(f => f.Substring(containerFolder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))
                    : new string[0];
                XElement blobs = new XElement("Blobs", names.Where(n => n.StartsWith(prefix ?? "", StringComparison.Ordinal)).OrderBy(n => n, StringComparer.Ordinal)
                    .Select(n => new XElement("Blob", new XElement("Name", n))));
                // Every matching blob is listed in one reply with only its name. The real service
                // pages listings with a NextMarker and adds each blob's properties.
                return new Reply("200 OK", "application/xml", new XElement("EnumerationResults", new XAttribute("ContainerName", container), blobs).ToString());
            }
            string file = Path.Combine(containerFolder, path.Substring(container.Length + 1).Replace('/', Path.DirectorySeparatorChar));
            if (method == "PUT")
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, body);
                return new Reply("201 Created", "text/plain", "");
            }
            return File.Exists(file) ? new Reply("200 OK", "application/octet-stream", File.ReadAllText(file)) : new Reply("404 Not Found", "text/plain", "The specified blob does not exist.");
        }

        private Reply AnswerTable(string account, string path, Dictionary<string, string> query)
        {
            string table = path.EndsWith("()") ? path.Substring(0, path.Length - 2) : path;
            string file = Path.Combine(folder, account, "tables", table + ".txt");
            if (!File.Exists(file))
            {
                return new Reply("404 Not Found", "text/plain", "The table specified does not exist.");
            }
            List<Func<Dictionary<string, string>, bool>> conditions = new List<Func<Dictionary<string, string>, bool>>();
            string filter;
            if (query.TryGetValue("$filter", out filter))
            {
                while (filter.Trim().Length > 0)
                {
                    Match match = Comparison.Match(filter);
                    if (!match.Success)
                    {
                        // Only comparisons of a property with a quoted string literal, joined by
                        // "and", are accepted. The real service also takes "or", "not" and typed
                        // literals.
                        return new Reply("400 Bad Request", "text/plain", "Unsupported filter: " + filter);
                    }
                    // Every comparison here is ordinal on the stored text, even for columns typed
                    // Edm.Int64 or Edm.Double, which the real service compares as numbers. For
                    // example, '10' lt '9' is true here.
                    conditions.Add(Condition(match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value.Replace("''", "'")));
                    filter = filter.Substring(match.Length);
                }
            }
            string nextPartition, nextRow;
            query.TryGetValue("NextPartitionKey", out nextPartition);
            query.TryGetValue("NextRowKey", out nextRow);

            string[] lines = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).ToArray();
            string[][] columns = lines[0].Split('\t').Select(c => c.Split(':')).ToArray();
            IEnumerable<Dictionary<string, string>> matching = lines.Skip(1)
                .Select(line => line.Split('\t'))
                .Select(values => columns.Select((c, i) => new { Name = c[0], Value = i < values.Length ? values[i] : "" }).ToDictionary(p => p.Name, p => p.Value))
                .OrderBy(e => e["PartitionKey"], StringComparer.Ordinal).ThenBy(e => e["RowKey"], StringComparer.Ordinal)
                .Where(e => nextPartition == null || Compare(e, nextPartition, nextRow ?? "") >= 0)
                .Where(e => conditions.All(c => c(e)));
            List<Dictionary<string, string>> page = matching.Take(PageSize + 1).ToList();

            string baseUri = "http://" + account + ".table.core.windows.net/";
            XElement feed = new XElement(Atom + "feed",
                new XAttribute(XNamespace.Xml + "base", baseUri),
                new XAttribute(XNamespace.Xmlns + "d", D), new XAttribute(XNamespace.Xmlns + "m", M),
                new XElement(Atom + "title", new XAttribute("type", "text"), table),
                new XElement(Atom + "id", baseUri + table),
                new XElement(Atom + "updated", DateTime.UtcNow.ToString("o")),
                new XElement(Atom + "link", new XAttribute("rel", "self"), new XAttribute("title", table), new XAttribute("href", table)),
                page.Take(PageSize).Select(e => Entry(baseUri, table, columns, e)));
            Reply reply = new Reply("200 OK", "application/atom+xml;charset=utf-8", new XDeclaration("1.0", "utf-8", "yes") + feed.ToString());
            reply.Headers["DataServiceVersion"] = "1.0;";
            if (page.Count > PageSize)
            {
                reply.Headers["x-ms-continuation-NextPartitionKey"] = page[PageSize]["PartitionKey"];
                reply.Headers["x-ms-continuation-NextRowKey"] = page[PageSize]["RowKey"];
            }
            return reply;
        }

        private static int Compare(Dictionary<string, string> entity, string partitionKey, string rowKey)
        {
            int partition = string.CompareOrdinal(entity["PartitionKey"], partitionKey);
            return partition != 0 ? partition : string.CompareOrdinal(entity["RowKey"], rowKey);
        }

        private static Func<Dictionary<string, string>, bool> Condition(string property, string op, string literal)
        {
            return entity =>
            {
                string value;
                if (!entity.TryGetValue(property, out value))
                {
                    return false;
                }
                int order = string.CompareOrdinal(value, literal);
                switch (op)
                {
                    case "eq": return order == 0;
                    case "ne": return order != 0;
                    case "gt": return order > 0;
                    case "ge": return order >= 0;
                    case "lt": return order < 0;
                    default: return order <= 0;
                }
            };
        }

        private static XElement Entry(string baseUri, string table, string[][] columns, Dictionary<string, string> entity)
        {
            string key = table + "(PartitionKey='" + entity["PartitionKey"] + "',RowKey='" + entity["RowKey"] + "')";
            return new XElement(Atom + "entry",
                new XElement(Atom + "id", baseUri + key),
                new XElement(Atom + "title", new XAttribute("type", "text")),
                new XElement(Atom + "updated", DateTime.UtcNow.ToString("o")),
                new XElement(Atom + "author", new XElement(Atom + "name")),
                new XElement(Atom + "link", new XAttribute("rel", "edit"), new XAttribute("title", table), new XAttribute("href", key)),
                new XElement(Atom + "content", new XAttribute("type", "application/xml"),
                    new XElement(M + "properties", columns.Select(c => c.Length > 1
                        ? new XElement(D + c[0], new XAttribute(M + "type", c[1]), entity[c[0]])
                        : new XElement(D + c[0], entity[c[0]])))));
        }

        private class Reply
        {
            public readonly string Status;
            public readonly string ContentType;
            public readonly string Body;
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();

            public Reply(string status, string contentType, string body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }
        }
    }
}
