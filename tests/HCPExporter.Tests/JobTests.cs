/*
 * Runs an HCPExporter against a TestNamespace fixture, with one test for each job the host asks of
 * it: connecting, browsing, listing versions with metadata, downloading, ACLs, filtering, size
 * analysis, the options screen, stored options, pausing and naming running apps. Most tests take
 * an exporter from ns.Connected, sometimes passing a CustomOptions object they keep. Changes made
 * to that object after connecting show up in later calls, so the exporter reads its options at
 * call time. The options-screen test changes process-wide environment variables and the static
 * Options class, and the running-app test starts a real process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Xunit;

namespace Talnelio.Common.EcmHCPExporter.Tests
{
    /// <summary>One test for each job the exporter does for its host.</summary>
    public class JobTests
    {
        /// <summary>
        /// Looks the property up by id in the item's own property set; an id missing there gives
        /// null, and the stub Item then throws NullReferenceException instead of returning null.
        /// </summary>
        internal static object Value(Item item, string propertyId)
        {
            return item.GetPropertyValue(item.PropertySet.GetPropertyById(propertyId));
        }

        /// <summary>
        /// Builds the filter from the static TestNamespace.FilterFields set, not from the exporter,
        /// and keeps the values in the order given.
        /// </summary>
        internal static PropertyValuePair Filter(string propertyId, ConditionOperator condition, params object[] values)
        {
            return new PropertyValuePair { Property = TestNamespace.FilterFields.GetPropertyById(propertyId), Value = new FilterValue { Condition = condition, ProcessesValues = values } };
        }

        [Fact]
        public void ConnectsWithTheCredentialsAndFailsWithAWrongPassword()
        {
            using (var ns = new TestNamespace())
            {
                string message;
                // The second exporter gets options built with "wrong" and null Connect arguments,
                // so both Connect and TestConnection fail, the latter with the fixed message.
                Assert.True(ns.Connected().TestConnection(out message));
                var exporter = new HCPExporter { CustomOptions = ns.Options("wrong") };
                Assert.False(exporter.Connect(null, null, null, false));
                Assert.False(exporter.TestConnection(out message));
                Assert.Equal("Fail to connect the Server", message);
            }
        }

        [Fact]
        public void BrowsesFromTheRootFolderDown()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                Folder root = exporter.GetRootFolders().Single();
                Assert.Equal("HCP Root", root.Name);
                Folder docs = exporter.GetSubFolders(root).Single(f => f.Name == "docs");
                Folder sub = exporter.GetSubFolders(docs).Single();
                // restURL carries the /rest prefix and folderPath does not; folderPath is what
                // GetMetaQuery puts into objectPath (see RuleTests).
                Assert.Equal(new object[] { "sub", "directory", "/rest/docs/sub", "/docs/sub" }, new[] { "title", "type", "restURL", "folderPath" }.Select(id => Value(sub, id)));
                // Path comes from the stub Folder, which joins names from the root down, so it
                // starts with the root's display name.
                Assert.Equal("HCP Root/docs/sub", sub.Path);
            }
        }

        [Fact]
        public void ListsEveryVersionOfEachDocumentWithItsMetadata()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                // Each version is its own Item with the document's name, so two documents with two
                // versions each give four items; with null filters and 0 as the count, all come
                // back.
                Item[] items = exporter.GetFolderItems(ns.Docs(exporter), null, false, 0);
                Assert.Equal(new[] { "a.txt 1", "a.txt 2", "b.txt 1", "b.txt 2" }, items.Select(i => i.Name + " " + Value(i, "version")).OrderBy(s => s));
                Item a = items.Single(i => i.Name == "a.txt" && (string)Value(i, "version") == "2");
                // fileSize and version are strings: the second version of a.txt holds "a-two!!", 7
                // UTF-8 bytes, hence "7", and hash is the upper-case hex SHA-256 of those bytes.
                Assert.Equal("7", Value(a, "fileSize"));
                Assert.Equal(string.Concat(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("a-two!!")).Select(b => b.ToString("X2"))), Value(a, "hash"));
                Assert.Equal("admin", Value(a, "owner"));
                Assert.IsType<DateTime>(Value(a, "Ingested"));
            }
        }

        [Fact]
        public void ReadsCustomMetadataIntoTheConfiguredPropertySet()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                PropertySet invoice = exporter.GetPropertiesSets().Single(s => s.Name == "Invoice");
                Item a = exporter.GetFolderItems(ns.Docs(exporter), null, false, 0).First(i => i.Name == "a.txt");
                // The item carries the very PropertySet instance that GetPropertiesSets returned,
                // not a copy.
                Assert.Same(invoice, a.PropertySet);
                Assert.Equal("Acme", Value(a, "customer"));
                // Values are typed by the set: customer stays text, issued becomes a DateTime, and
                // customMetadata keeps the raw XML.
                Assert.Equal(new DateTime(2026, 1, 15), Value(a, "issued"));
                Assert.Contains("<customer>Acme</customer>", (string)Value(a, "customMetadata"));
            }
        }

        [Fact]
        public void DownloadsTheCurrentContentOrAGivenVersion()
        {
            using (var ns = new TestNamespace())
            {
                CustomOptions options = ns.Options();
                HCPExporter exporter = ns.Connected(options);
                Folder docs = ns.Docs(exporter);
                Item first = exporter.GetFolderItems(docs, null, false, 0).Single(i => i.Name == "a.txt" && (string)Value(i, "version") == "1");
                // The download directory is made beside ns.Root, not inside it, and is removed at
                // the end.
                string error, target = Directory.CreateDirectory(Path.Combine(ns.Root, "..", Guid.NewGuid().ToString("N"))).FullName;
                // With ExportVersions on, the item's own version is fetched, so the first
                // version's "a-one" lands in a file named by the filename argument.
                Assert.True(exporter.DownloadItem(docs, first, target, "v1", out error));
                // With ExportVersions off on the same options object, the same first-version item
                // downloads the current content instead.
                options.ExportVersions = false;
                Assert.True(exporter.DownloadItem(docs, first, target, "current", out error));
                Assert.Equal("a-one", File.ReadAllText(Path.Combine(target, "v1")));
                Assert.Equal("a-two!!", File.ReadAllText(Path.Combine(target, "current")));
                Directory.Delete(target, true);
            }
        }

        [Fact]
        public void GivesADocumentsAclAsRolesAndUsers()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                Item b = exporter.GetFolderItems(ns.Docs(exporter), null, false, 0).First(i => i.Name == "b.txt");
                Role[] roles = exporter.GetRoles();
                // Entries are keyed by the user's FullName, and each mask equals the Mask of a
                // role from GetRoles, so rights are reported as whole roles.
                var entries = exporter.GetItemACL(b).Entries.ToDictionary(e => ((User)e.Entity).FullName, e => e.Mask);
                Assert.Equal(roles.Single(r => r.Id == "write").Mask, entries["alice"]);
                Assert.Equal(roles.Single(r => r.Id == "read").Mask, entries["bob"]);
                // A role can be offered even though no entry uses it, as readex is here.
                Assert.Contains(roles, r => r.Id == "readex");
                Assert.Equal("bob", ((User)exporter.GetEntityDetails("bob")).FullName);
                Assert.Contains(exporter.GetPermissions(), p => p.Id == "changeOwnership");
            }
        }

        [Fact]
        public void FiltersItemsOnTheFieldsIncludingCustomOnes()
        {
            using (var ns = new TestNamespace())
            {
                CustomOptions options = ns.Options();
                HCPExporter exporter = ns.Connected(options);
                PropertySet fields = TestNamespace.FilterFields;
                // Built-in fields come first and customer, taken from the custom metadata, comes
                // last; its Choices hold the two customer values.
                Assert.Equal(new[] { "Name", "Ingested", "owner", "hold", "State", "customer" }, fields.Properties.Select(p => p.Id));
                Assert.Equal(new object[] { "Acme", "Globex" }, fields.GetPropertyById("customer").Choices);
                var filters = new[] { Filter("customer", ConditionOperator.Equals, "Acme") };
                Folder docs = ns.Docs(exporter);
                // With FilterVersions off, the filter does not narrow the listing: all four
                // versions come back, though only a.txt matches.
                Assert.Equal(4, exporter.GetFolderItems(docs, filters, false, 0).Length);
                options.FilterVersions = true;
                // With FilterVersions on, only the two versions of a.txt remain.
                Assert.Equal(new[] { "a.txt", "a.txt" }, exporter.GetFolderItems(docs, filters, false, 0).Select(i => i.Name));
            }
        }

        [Fact]
        public void AnalysesAFolderTreeForItemsAndSizes()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                var report = new AnalysisReport();
                // On a root whose children are not yet fetched, GetFoldersize walks the whole
                // tree: 2 folders, 4 current objects of 15 bytes, 6 versions of 22 bytes. The 15
                // bytes include the root's own 3-byte item and the current 7 and 4 bytes of a.txt
                // and b.txt; the versions add two older ones, a.txt's 5-byte first version among
                // them.
                exporter.GetFoldersize(exporter.GetRootFolders()[0], report);
                Assert.Equal(new long[] { 2, 4, 15, 6, 22 }, new[] { report.FolderCount, report.ItemCountWithoutVersion, report.SizeWithOutVersion, report.ItemCountWithVersion, report.SizeWithVersion });
            }
        }

        [Fact]
        public void AnalysesWithFiltersThroughTheMetadataQuery()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                var report = new AnalysisReport { FolderCount = 5 };
                exporter.GetAnalysisReportWithFilter(exporter.GetRootFolders()[0], report, new[] { Filter("customer", ConditionOperator.Equals, "Acme") }, false);
                // The preset FolderCount of 5 comes back as 0. The one match counts once, with 7
                // bytes, the size of a.txt's current content.
                Assert.Equal(new long[] { 0, 1, 7 }, new[] { report.FolderCount, report.ItemCountWithVersion, report.SizeWithVersion });
                var ending = new AnalysisReport();
                // With no objectPath term for the root, EndsWith matches name tails across the
                // namespace; here that is one 3-byte object.
                exporter.GetAnalysisReportWithFilter(exporter.GetRootFolders()[0], ending, new[] { Filter("Name", ConditionOperator.EndsWith, "p.txt") }, false);
                Assert.Equal(new long[] { 1, 3 }, new[] { ending.ItemCountWithVersion, ending.SizeWithVersion });
            }
        }

        [Fact]
        public void OptionsScreenWarnsSavesWithAnEncryptedPasswordAndLoadsThemAgain()
        {
            string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Points XDG_DATA_HOME at a fresh directory so the saved options land there as
            // Talnelio/HCPOptions.xml; the variable is process-wide.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            var exporter = new HCPExporter();
            string zone = Environment.GetEnvironmentVariable("TZ");
            // TZ is set and the zone cache cleared so that TimeZoneInfo.Local follows it; the
            // panel must preselect this local zone.
            Environment.SetEnvironmentVariable("TZ", "Asia/Kolkata");
            TimeZoneInfo.ClearCachedData();
            using (var panel = exporter.GetCustomOptionsPanels(null)[0])
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
            string localZone = TimeZoneInfo.Local.DisplayName, shownZone = panel.Controls.Find("comboBoxTimeZones", true).Single().Text;
            // TZ is restored, and the cache cleared again, before the first assertion can fail.
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
            Assert.Equal(localZone, shownZone);
            string warning = null;
            // IsValid with empty fields shows a message window before returning; the timer's ticks
            // record each open form's title and close it, so the call can return false.
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    warning = form.Text;
                    form.Close();
                }
            };
            timer.Start();
            Assert.False(panel.IsValid());
            timer.Stop();
            Assert.Equal("HCP Exporter", warning);
            Func<string, Control> control = name => panel.Controls.Find(name, true).Single();
            control("textBoxUsername").Text = "admin";
            control("textBoxPassword").Text = "secret";
            ((CheckBox)control("checkBoxRememberPass")).Checked = true;
            ((CheckBox)control("chkUseAutoPause")).Checked = false;
            ((ComboBox)control("comboBoxTimeZones")).SelectedIndex = 0;
            // A valid IsValid also saves the options; with RememberPassword checked, the file
            // holds the password only in the encrypted form that Utils.DecryptString reverses.
            Assert.True(panel.IsValid());
            string saved = File.ReadAllText(Path.Combine(data, "Talnelio", "HCPOptions.xml"));
            Assert.DoesNotContain("secret", saved);
            Assert.Equal("secret", Utils.DecryptString(XDocumentValue(saved, "Password")));
            }
            using (var panel = exporter.GetCustomOptionsPanels(null)[0])
            {
                // A new panel loads the saved file and gives the password back decrypted; passing
                // those options to GetCustomOptionsPanels keeps the same password.
                var again = (CustomOptions)panel.GetExportParams();
                Assert.Equal(new object[] { "admin", "secret", true }, new object[] { again.Username, again.Password, again.RememberPassword });
                Assert.Equal("secret", ((CustomOptions)exporter.GetCustomOptionsPanels(again)[0].GetExportParams()).Password);
            }
            // The panel wrote the unchecked auto-pause box into the host's static Options, so the
            // value holds after the panels are gone.
            Assert.False(Options.OptionExportOptionUseAutoPauseAndResume);
            Directory.Delete(data, true);
        }

        /// <summary>
        /// Uses the XPath "//name", which finds the first element with that name at any depth; a
        /// missing element gives a null node and so a NullReferenceException.
        /// </summary>
        static string XDocumentValue(string xml, string element)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.SelectSingleNode("//" + element).InnerText;
        }

        [Fact]
        public void CarriesOptionsAsDataWithAndWithoutThePassword()
        {
            // Finds the one ICustomOptionsParser type in the exporter's assembly; Single throws if
            // there are none or several, and CreateInstance needs a parameterless constructor.
            var parser = (ICustomOptionsParser)Activator.CreateInstance(typeof(HCPExporter).Assembly.GetTypes().Single(t => typeof(ICustomOptionsParser).IsAssignableFrom(t)));
            var node = new XmlDocument();
            node.LoadXml("<CustomOptions NamespaceUrl='http://ns.t.example.com/' Username='admin' Password='secret' FilterVersions='true'/>");
            var options = (CustomOptions)parser.GetCustomOptions(node.DocumentElement);
            var exporter = new HCPExporter { CustomOptions = options };
            // CustomOptionsData round-trips: a new exporter given it yields equal data and the
            // same FilterVersions.
            var copy = new HCPExporter { CustomOptionsData = exporter.CustomOptionsData };
            Assert.Equal(exporter.CustomOptionsData, copy.CustomOptionsData);
            Assert.True(((CustomOptions)copy.CustomOptions).FilterVersions);
            // The password-free form leaves the password out but keeps other fields as XML
            // elements, such as Username.
            Assert.DoesNotContain("secret", options.GetPasswordFreeCustomOptions());
            Assert.Contains("<Username>admin</Username>", options.GetPasswordFreeCustomOptions());
            var encrypted = (CustomOptions)options.GetPasswordEncryptedCustomOptions();
            Assert.NotEqual("secret", encrypted.Password);
            Assert.Equal("secret", ((CustomOptions)encrypted.GetPasswordDecryptedCustomOptions()).Password);
        }

        [Fact]
        public void PausesAndResumesARunningExport()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                // The host's event starts set; once handed over, Pause resets that same event and
                // the listing thread blocks until Resume sets it.
                var hostEvent = new ManualResetEvent(true);
                ((IEcmXmlStoreExporter)exporter).SetMRE(hostEvent);
                Folder docs = ns.Docs(exporter);
                Item[] items = null;
                exporter.Pause();
                var export = new Thread(() => items = exporter.GetFolderItems(docs, null, false, 0));
                export.Start();
                // A 500 ms Join that fails shows the listing is held while paused; the 10-second
                // Join after Resume bounds the wait.
                Assert.False(export.Join(500));
                Assert.False(hostEvent.WaitOne(0));
                exporter.Resume();
                Assert.True(export.Join(10000));
                // Join makes the thread's write to items visible here.
                Assert.Equal(4, items.Length);
            }
        }

        [Fact]
        public void NamesTheHcpAppWhileItsProcessRuns()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // A copy of /bin/sleep named hcp.exe gives a running process by that name, so the test
            // needs a Unix system; the "30" argument keeps it alive for 30 seconds.
            string program = Path.Combine(folder, "hcp.exe");
            File.Copy("/bin/sleep", program);
            var exporter = new HCPExporter();
            Assert.Empty(exporter.RunningApps);
            using (Process process = Process.Start(program, "30"))
            {
                // The 200 ms wait gives the process time to start before RunningApps is read.
                Thread.Sleep(200);
                Assert.Equal(new[] { "HCP Exporter" }, exporter.RunningApps);
                process.Kill();
            }
            Directory.Delete(folder, true);
        }
    }
}

