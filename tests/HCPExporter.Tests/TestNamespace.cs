/*
 * Builds a throwaway HCP namespace for each test: a fresh temp folder served by HcpNamespaceServer
 * on a free loopback port, seeded with the standard layout, including version sidecars, an
 * annotation and an ACL. Tests call Connected, optionally with edited Options, to get a connected
 * HCPExporter, then Docs to reach the docs folder. Dispose releases the server, restores the
 * static HCPRestAPI.CheckServerVersion and selected time zone, and deletes the folder; because
 * those settings are process-wide, the assembly attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using HcpServer;
using Talnelio.Common.EcmExporter;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talnelio.Common.EcmHCPExporter.Tests
{
    /// <summary>
    /// A namespace folder in the temp folder, served by the HCP replacement on a free loopback port.
    /// The standard layout: top.txt; docs/a.txt (2 versions, custom metadata); docs/b.txt (2 versions, ACL); docs/sub/c.txt.
    /// </summary>
    sealed class TestNamespace : IDisposable
    {
        /// <summary>
        /// Read before any folder is browsed: under Mono, System.Web's HttpUtility swaps in the web configuration
        /// system on first use, and the app config's sections are not found after that.
        /// </summary>
        internal static readonly PropertySet FilterFields;

        static TestNamespace()
        {
            // A static constructor runs before the first instance is built, so this read comes
            // before any test browses through this class.
            FilterFields = new HCPExporter().GetFilterFields();
        }

        public readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly string Url;
        readonly HcpNamespaceServer _server;

        public TestNamespace(bool versioning = true)
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped at once so the
            // server can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://localhost:" + port + "/";
            Directory.CreateDirectory(Root);
            _server = new HcpNamespaceServer(Root, port, "admin", "secret", versioning);
            _server.Start();
            Write("top.txt", "top");
            Write("docs/a.txt", "a-one", "a-two!!");
            Write("docs/.a.txt/annotations/invoice.xml", "<invoice><number>7</number><customer>Acme</customer><issued>2026-01-15</issued></invoice>");
            Write("docs/b.txt", "b1", "b-22");
            Write("docs/.b.txt/acl.xml", Acl(("alice", "READ WRITE"), ("bob", "read")));
            Write("docs/sub/c.txt", "c");
        }

        /// <summary>Writes an object's versions, oldest first: the last is its current content.</summary>
        public void Write(string path, params string[] versions)
        {
            string full = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            // For "docs/a.txt" the sidecar is docs/.a.txt/versions; with versions "a-one" and
            // "a-two!!", "a-one" goes to file "1" and "a-two!!" becomes the live file.
            string sidecar = Path.Combine(Path.GetDirectoryName(full), "." + Path.GetFileName(full), "versions");
            // A single version creates no sidecar folder, and an empty versions array makes Last
            // throw.
            for (int i = 0; i < versions.Length - 1; i++)
            {
                Directory.CreateDirectory(sidecar);
                File.WriteAllText(Path.Combine(sidecar, (i + 1).ToString()), versions[i]);
            }
            File.WriteAllText(full, versions.Last());
        }

        public static string Acl(params (string Name, string Permissions)[] grants)
        {
            // Permissions are split on single spaces, so "READ WRITE" yields two permission
            // elements.
            return "<accessControlList>" + string.Concat(grants.Select(g => "<grant><grantee><name>" + g.Name + "</name><type>user</type></grantee><permissions>"
                + string.Concat(g.Permissions.Split(' ').Select(p => "<permission>" + p + "</permission>")) + "</permissions></grant>")) + "</accessControlList>";
        }

        public CustomOptions Options(string password = "secret")
        {
            return new CustomOptions { NamespaceUrl = Url, Username = "admin", Password = password, ExportACL = true, ExportVersions = true, ExportCustomMetadata = true };
        }

        public HCPExporter Connected(CustomOptions options = null)
        {
            // Without options, ACL, versions and custom metadata are all exported, and the
            // credentials match those the server was started with.
            var exporter = new HCPExporter { CustomOptions = options ?? Options() };
            Assert.True(exporter.Connect(null, null, null, false));
            return exporter;
        }

        public Folder Docs(HCPExporter exporter)
        {
            // Single throws unless exactly one subfolder of the first root folder is named docs.
            return exporter.GetSubFolders(exporter.GetRootFolders()[0]).Single(f => f.Name == "docs");
        }

        public void Dispose()
        {
            _server.Dispose();
            HCPRestAPI.CheckServerVersion = true;
            TimeZoneConverter.SelectedStandardTimeZone = "UTC";
            Directory.Delete(Root, true);
        }
    }
}
