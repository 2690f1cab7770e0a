// Replacement for a Hitachi Content Platform namespace: answers the REST calls the exporter makes,
// each answer computed from a folder on disk. An object "a.txt" may have a sidecar folder ".a.txt"
// (listings skip names starting with '.') that holds versions/<id> (older versions, oldest id first),
// acl.xml (its ACL as served), annotations/<name>.xml (its custom metadata) and a "hold" marker file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace HcpServer
{
    /// <summary>
    /// Every request other than a POST to /query is answered as a read. A PUT or DELETE of an
    /// object therefore returns its listing or content instead of storing or deleting it, as HCP
    /// does. Objects, versions, ACLs, custom metadata and hold flags come only from files under the
    /// namespace folder and cannot be changed through requests.
    /// </summary>
    public class HcpNamespaceServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly string _root, _user, _authorization;
        readonly bool _versioning;

        /// <summary>Without versioning, every request with a version parameter is refused as such a namespace does.</summary>
        public HcpNamespaceServer(string root, int port, string user, string password, bool versioning)
        {
            _root = Path.GetFullPath(root);
            _user = user;
            _versioning = versioning;
            _authorization = "HCP " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user)) + ":" + Hex(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(password)));
            _listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Answer(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                // The user part must match exactly, the MD5 hex in either case.
                string header = context.Request.Headers["Authorization"] ?? "";
                int colon = _authorization.LastIndexOf(':') + 1;
                if (header.Length != _authorization.Length || !header.StartsWith(_authorization.Substring(0, colon), StringComparison.Ordinal)
                    || !string.Equals(header.Substring(colon), _authorization.Substring(colon), StringComparison.OrdinalIgnoreCase))
                    Send(response, 403, "text/plain", Encoding.UTF8.GetBytes("Forbidden"));
                else if (context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/query")
                    Send(response, 200, "application/json", Encoding.UTF8.GetBytes(Query(new StreamReader(context.Request.InputStream).ReadToEnd())));
                else
                    Get(context.Request, response);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("HCP replacement: " + context.Request.Url + ": " + ex);
                response.Abort();
            }
        }

        void Get(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string relative = path == "/rest" ? "" : path.StartsWith("/rest/") ? Uri.UnescapeDataString(path.Substring(6)).Trim('/') : null;
            string full = relative == null ? null : Path.Combine(_root, relative);
            string version = request.QueryString["version"], type = request.QueryString["type"];
            if (full == null || relative.Split('/').Any(part => part.StartsWith(".")) || !(Directory.Exists(full) || File.Exists(full)))
            {
                NotFound(response);
            }
            else if (version != null && !_versioning)
            {
                response.Headers["X-HCP-ErrorMessage"] = "Unacceptable parameter: version";
                Send(response, 400, "text/plain", new byte[0]);
            }
            else if (Directory.Exists(full))
            {
                var listing = new XElement("directory", new XAttribute("path", path),
                    new DirectoryInfo(full).GetDirectories().Where(d => !d.Name.StartsWith(".")).Select(d => new XElement("entry",
                        new XAttribute("urlName", Uri.EscapeDataString(d.Name)), new XAttribute("utf8Name", d.Name), new XAttribute("type", "directory"),
                        new XAttribute("changeTimeString", TimeString(d.LastWriteTime)), new XAttribute("state", "created"))),
                    new DirectoryInfo(full).GetFiles().Where(f => !f.Name.StartsWith(".")).Select(f => Entry(Versions(f).Last())));
                SendXml(response, listing);
            }
            else if (type == "acl" || type == "custom-metadata")
            {
                string sidecar = Sidecar(new FileInfo(full));
                string file = type == "acl" ? Path.Combine(sidecar, "acl.xml") : Path.Combine(sidecar, "annotations", request.QueryString["annotation"] + ".xml");
                if (File.Exists(file))
                    Send(response, 200, "application/xml", File.ReadAllBytes(file));
                else
                    NotFound(response);
            }
            else if (version == "list")
            {
                SendXml(response, new XElement("versions", new XAttribute("path", path), Versions(new FileInfo(full)).Select(Entry)));
            }
            else
            {
                ObjectVersion found = Versions(new FileInfo(full)).LastOrDefault(v => version == null || v.Id == version);
                if (found == null)
                    NotFound(response);
                else
                    Send(response, 200, "application/octet-stream", File.ReadAllBytes(found.Content.FullName));
            }
        }

        class ObjectVersion
        {
            public FileInfo Object, Content;
            public string Id, ObjectPath;
        }

        string Sidecar(FileInfo file)
        {
            return Path.Combine(file.DirectoryName, "." + file.Name);
        }

        /// <summary>
        /// The older versions from the sidecar, oldest first, then the current one, whose id follows the last older id.
        /// </summary>
        List<ObjectVersion> Versions(FileInfo file)
        {
            string objectPath = file.FullName.Substring(_root.Length).Replace('\\', '/');
            var folder = new DirectoryInfo(Path.Combine(Sidecar(file), "versions"));
            var versions = (folder.Exists ? folder.GetFiles() : new FileInfo[0]).OrderBy(f => long.Parse(f.Name))
                .Select(f => new ObjectVersion { Object = file, Content = f, Id = f.Name, ObjectPath = objectPath }).ToList();
            long current = versions.Count == 0 ? 1 : long.Parse(versions.Last().Id) + 1;
            versions.Add(new ObjectVersion { Object = file, Content = file, Id = current.ToString(), ObjectPath = objectPath });
            return versions;
        }

        string[] Annotations(FileInfo file)
        {
            var folder = new DirectoryInfo(Path.Combine(Sidecar(file), "annotations"));
            return folder.Exists ? folder.GetFiles("*.xml").Select(f => Path.GetFileNameWithoutExtension(f.Name)).OrderBy(n => n).ToArray() : new string[0];
        }

        XElement Entry(ObjectVersion version)
        {
            FileInfo content = version.Content;
            string sidecar = Sidecar(version.Object);
            string[] annotations = Annotations(version.Object);
            // Apart from hold, ACL and custom metadata, the system metadata is fixed. Every object
            // reports Deletion Allowed with no retention class, DPL 1, not replicated, no shred,
            // indexed, state created and the namespace user as owner. Its ingest time equals its
            // change time, which is the content file's write time, whereas HCP reports these from
            // each object's own settings and history.
            var attributes = new Dictionary<string, string>
            {
                ["urlName"] = Uri.EscapeDataString(version.Object.Name),
                ["utf8Name"] = version.Object.Name,
                ["type"] = "object",
                ["size"] = content.Length.ToString(),
                ["hashScheme"] = "SHA-256",
                ["hash"] = Hex(SHA256.Create().ComputeHash(File.ReadAllBytes(content.FullName))),
                ["retentionString"] = "Deletion Allowed",
                ["retentionClass"] = "",
                ["ingestTimeString"] = TimeString(content.LastWriteTime),
                ["changeTimeString"] = TimeString(content.LastWriteTime),
                ["changeTimeMilliseconds"] = Milliseconds(content.LastWriteTimeUtc).ToString(),
                ["owner"] = _user,
                ["domain"] = "",
                ["dpl"] = "1",
                ["version"] = version.Id,
                ["replicated"] = "false",
                ["hold"] = File.Exists(Path.Combine(sidecar, "hold")) ? "true" : "false",
                ["shred"] = "false",
                ["index"] = "true",
                ["state"] = "created",
                ["customMetadata"] = annotations.Length > 0 ? "true" : "false",
                ["customMetadataAnnotations"] = string.Join(";", annotations),
                ["hasAcl"] = File.Exists(Path.Combine(sidecar, "acl.xml")) ? "true" : "false",
            };
            return new XElement("entry", attributes.Select(a => new XAttribute(a.Key, a.Value)));
        }

        /// <summary>
        /// Runs a metadata query on the current versions of every object: the body's query text is a list of
        /// +/- clauses of field:"value", field:value*, field:*value, field:[a TO b] (* for an open end) and field:( ... ).
        /// </summary>
        string Query(string body)
        {
            // Only the query text of the request is read. Other fields of the object query, such
            // as count, offset, sort and objectProperties, are ignored, whereas HCP applies them.
            string query = XElement.Parse(body).Element("object").Element("query").Value;
            var results = Directory.GetFiles(_root, "*", SearchOption.AllDirectories).Select(f => new FileInfo(f))
                .Where(f => !f.FullName.Substring(_root.Length).Split('/', '\\').Any(part => part.StartsWith(".")))
                .Select(f => Versions(f).Last())
                .Where(v =>
                {
                    XElement entry = Entry(v);
                    int position = 0;
                    return Clauses(query, ref position, null, (field, term) => Matches(v, entry, field, term));
                })
                .OrderBy(v => Milliseconds(v.Content.LastWriteTimeUtc)).ToList();
            string records = string.Join(",", results.Select(v => string.Format("{{\"operation\":\"CREATED\",\"size\":{0},\"updateTime\":{1},\"utf8Name\":{2},\"objectPath\":{3}}}",
                v.Content.Length, Milliseconds(v.Content.LastWriteTimeUtc), HttpUtility.JavaScriptStringEncode(v.Object.Name, true), HttpUtility.JavaScriptStringEncode(v.ObjectPath, true))));
            return "{\"queryResult\":{\"resultSet\":[" + records + "],\"status\":{\"results\":" + results.Count + ",\"code\":\"COMPLETE\"}}}";
        }

        /// <summary>
        /// Every '+' clause must match and no '-' clause may; where there are only plain clauses, one must.
        /// A group ends at ')' or at the end of the text; inside "field:( ... )" the field is given.
        /// </summary>
        static bool Clauses(string query, ref int position, string field, Func<string, string, bool> matches)
        {
            bool required = true, plain = false, anyPlain = false;
            while (true)
            {
                while (position < query.Length && query[position] == ' ')
                    position++;
                if (position >= query.Length || query[position] == ')')
                {
                    position++;
                    return required && (anyPlain || !plain);
                }
                char op = query[position] == '+' || query[position] == '-' ? query[position++] : ' ';
                string name = field;
                if (name == null)
                {
                    int colon = query.IndexOf(':', position);
                    name = query.Substring(position, colon - position);
                    position = colon + 1;
                }
                bool hit;
                if (position < query.Length && query[position] == '(')
                {
                    position++;
                    hit = Clauses(query, ref position, name, matches);
                }
                else
                {
                    char end = position < query.Length && query[position] == '"' ? '"' : position < query.Length && query[position] == '[' ? ']' : ' ';
                    int stop = end == ' ' ? query.IndexOfAny(new[] { ' ', ')' }, position) : query.IndexOf(end, position + 1) + 1;
                    if (stop <= 0)
                        stop = query.Length;
                    hit = matches(name, query.Substring(position, stop - position));
                    position = stop;
                }
                if (op == '+')
                    required &= hit;
                else if (op == '-')
                    required &= !hit;
                else
                {
                    plain = true;
                    anyPlain |= hit;
                }
            }
        }

        bool Matches(ObjectVersion version, XElement entry, string field, string term)
        {
            string text = term.Trim('"');
            if (field == "objectPath")
                return version.ObjectPath.StartsWith(text.TrimEnd('/') + "/");
            if (field == "customMetadataContent")
            {
                int first = text.IndexOf('.'), last = text.LastIndexOf('.');
                string element = text.Substring(0, first), value = last > first ? text.Substring(first + 1, last - first - 1) : "";
                return Annotations(version.Object).Any(name => XDocument.Load(Path.Combine(Sidecar(version.Object), "annotations", name + ".xml"))
                    .Descendants(element).Any(e => e.Value == value));
            }
            string actual = (string)entry.Attribute(field);
            if (actual == null || text.Length == 0)
                return false;
            if (term.StartsWith("["))
            {
                string[] bounds = term.Trim('[', ']').Split(new[] { " TO " }, StringSplitOptions.None).Select(b => b.Trim()).ToArray();
                return (bounds[0] == "*" || Compare(actual, bounds[0]) >= 0) && (bounds[1] == "*" || Compare(actual, bounds[1]) <= 0);
            }
            if (term.StartsWith("*"))
                return actual.EndsWith(term.TrimStart('*'), StringComparison.OrdinalIgnoreCase);
            if (!term.StartsWith("\"") && term.EndsWith("*"))
                return actual.StartsWith(term.TrimEnd('*'), StringComparison.OrdinalIgnoreCase);
            return Compare(actual, text) == 0;
        }

        static int Compare(string actual, string value)
        {
            long a, b;
            DateTime x, y;
            if (long.TryParse(actual, out a) && long.TryParse(value, out b))
                return a.CompareTo(b);
            if (DateTime.TryParse(actual, out x) && DateTime.TryParse(value, out y))
                return x.CompareTo(y);
            return string.Compare(actual, value, StringComparison.OrdinalIgnoreCase);
        }

        static string TimeString(DateTime time)
        {
            return time.ToString("yyyy-MM-ddTHH:mm:sszzz");
        }

        static long Milliseconds(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        static void NotFound(HttpListenerResponse response)
        {
            Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not Found"));
        }

        static void SendXml(HttpListenerResponse response, XElement xml)
        {
            Send(response, 200, "application/xml", Encoding.UTF8.GetBytes(xml.ToString()));
        }

        static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
