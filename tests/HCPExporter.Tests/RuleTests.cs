/*
 * Pins down the rules the exporter's jobs rest on: how HCPAnalyzer turns a type, operator and
 * values into query terms and wraps them in a metadata query, and how filtered and per-folder
 * analysis count. It also covers how ACL grants become roles, how options are parsed, and how
 * HCPUtils names the root folder and reads listing and ACL XML. The last tests cover how
 * versioning and the server's time zone shape listed items. Tests that need a server use
 * TestNamespace, and Value and Filter come from JobTests through the static import.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Xunit;
using static Talnelio.Common.EcmHCPExporter.Tests.JobTests;

namespace Talnelio.Common.EcmHCPExporter.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void QueryTermsFollowThePropertyTypeAndOperator()
        {
            object[] dates = { new DateTime(2011, 3, 5, 14, 7, 0), new DateTime(2012, 1, 2, 3, 4, 5) };
            // The lambda takes the condition before the values; CreateBasicPropertiesQuery takes
            // the values first.
            Func<PropertyType, ConditionOperator, object[], string> query = (type, condition, values) => HCPAnalyzer.CreateBasicPropertiesQuery(type, values, condition);
            // Dates are written to the second with a 'T'. InRange uses both values as bounds,
            // while GreaterEquals and LessEquals use only the first value, with '*' as the open
            // end and spaces inside the brackets as shown. Equals quotes the first value.
            Assert.Equal(":[2011-03-05T14:07:00 TO 2012-01-02T03:04:05]", query(PropertyType.DateTime, ConditionOperator.InRange, dates));
            Assert.Equal(":[2011-03-05T14:07:00 TO * ]", query(PropertyType.DateTime, ConditionOperator.GreaterEquals, dates));
            Assert.Equal(":[ * TO 2011-03-05T14:07:00 ]", query(PropertyType.DateTime, ConditionOperator.LessEquals, dates));
            Assert.Equal(":\"2011-03-05T14:07:00\"", query(PropertyType.DateTime, ConditionOperator.Equals, dates));
            // Numbers go unquoted into a range; a Boolean value is quoted as given.
            Assert.Equal(":[42 TO 50]", query(PropertyType.Integer, ConditionOperator.InRange, new object[] { 42, 50 }));
            Assert.Equal(":\"on\"", query(PropertyType.Boolean, ConditionOperator.Equals, new object[] { "on" }));
            // EndsWith puts an unquoted '*' wildcard before the value.
            Assert.Equal(":*rep", query(PropertyType.Text, ConditionOperator.EndsWith, new object[] { "rep" }));
            // NotIn and In give the same list of "+value" terms, and NotEqual gives the plain
            // quoted value, so none of these terms holds the negation itself.
            Assert.Equal(":( +a +b)", query(PropertyType.String, ConditionOperator.NotIn, new object[] { "a", "b" }));
            Assert.Equal(":\"admin\"", query(PropertyType.User, ConditionOperator.NotEqual, new object[] { "admin" }));
            Assert.Equal(":( +x)", query(PropertyType.OMTEXT, ConditionOperator.In, new object[] { "x" }));
            // For OMTEXT, StartsWith adds no wildcard and is quoted like Equals.
            Assert.Equal(":\"x\"", query(PropertyType.OMTEXT, ConditionOperator.StartsWith, new object[] { "x" }));
            // Each value is wrapped between the fourth argument and dots, as p.x.p, with the given
            // sign before each term. In gives one term per value; NotEqual keeps only the first
            // value.
            Assert.Equal("+customMetadataContent:\"p.x.p\"+customMetadataContent:\"p.y.p\"", HCPAnalyzer.CreateCustomMetaDataQuery(new object[] { "x", "y" }, ConditionOperator.In, "+", "p"));
            Assert.Equal(" -customMetadataContent:\"p.x.p\"", HCPAnalyzer.CreateCustomMetaDataQuery(new object[] { "x", "y" }, ConditionOperator.NotEqual, " -", "p"));
        }

        [Fact]
        public void MetaQueryLimitsASubfolderToItsObjectPathAndTheRootToNone()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                Folder root = exporter.GetRootFolders()[0];
                Folder sub = exporter.GetSubFolders(exporter.GetSubFolders(root).Single(f => f.Name == "docs")).Single();
                // The terms go in as given, followed by a changeTimeMilliseconds range open upward
                // from the given value and an objectPath term with the folder's folderPath;
                // results are sorted by change time.
                Assert.Equal("<queryRequest><object><query> +owner:x +changeTimeMilliseconds:[7 TO *] +objectPath:\"/docs/sub\"</query><sort>changeTimeMilliseconds</sort><verbose>true</verbose></object></queryRequest>",
                    HCPAnalyzer.GetMetaQuery(sub, " +owner:x", "7"));
                // For the root no objectPath term is added, so the query is not limited to a
                // folder.
                Assert.DoesNotContain("objectPath", HCPAnalyzer.GetMetaQuery(root, "", "0"));
            }
        }

        [Fact]
        public void FilteredAnalysisExcludesNegatedTermsStaysInTheFolderAndSkipsStatesOtherThanCreated()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                var report = new AnalysisReport();
                // The negated Name term drops b.txt, and objectPath keeps the count inside docs,
                // leaving out the root's own 3-byte item: 2 objects, 8 bytes.
                exporter.GetAnalysisReportWithFilter(ns.Docs(exporter), report, new[] { Filter("Name", ConditionOperator.NotEqual, "b.txt") }, false);
                Assert.Equal(new long[] { 2, 8 }, new[] { report.ItemCountWithVersion, report.SizeWithVersion });
                var untouched = new AnalysisReport { FolderCount = 5 };
                // A State filter for anything but created leaves the report as passed in, with
                // FolderCount 5 and no items, whereas a run that goes ahead sets FolderCount to 0.
                exporter.GetAnalysisReportWithFilter(exporter.GetRootFolders()[0], untouched, new[] { Filter("State", ConditionOperator.Equals, "deleted") }, false);
                Assert.Equal(new long[] { 5, 0 }, new[] { untouched.FolderCount, untouched.ItemCountWithVersion });
            }
        }

        [Fact]
        public void FolderAnalysisCountsOnlyTheFoldersOwnItemsOnceItsChildrenAreFetched()
        {
            using (var ns = new TestNamespace())
            {
                HCPExporter exporter = ns.Connected();
                Folder root = exporter.GetRootFolders()[0];
                exporter.GetSubFolders(root);
                var report = new AnalysisReport();
                // After GetSubFolders has filled the root's children, only the root's own item is
                // counted: no folders and one 3-byte item, the same with and without versions.
                // Unexpanded, the root gave 2 folders and 22 bytes.
                exporter.GetFoldersize(root, report);
                Assert.Equal(new long[] { 0, 1, 3, 1, 3 }, new[] { report.FolderCount, report.ItemCountWithoutVersion, report.SizeWithOutVersion, report.ItemCountWithVersion, report.SizeWithVersion });
            }
        }

        [Fact]
        public void AclEntriesTakeTheStrongestGrantedRole()
        {
            using (var ns = new TestNamespace())
            {
                // Each grantee's permission words, in any letter case, map to the strongest role
                // they reach, with delete above write above read; browse alone gives the none
                // role.
                ns.Write("docs/.a.txt/acl.xml", TestNamespace.Acl(("d", "read WRITE Delete"), ("w", "write"), ("r", "READ browse"), ("n", "browse")));
                CustomOptions options = ns.Options();
                HCPExporter exporter = ns.Connected(options);
                Item[] items = exporter.GetFolderItems(ns.Docs(exporter), null, false, 0);
                Item a = items.First(i => i.Name == "a.txt");
                var masks = exporter.GetItemACL(a).Entries.ToDictionary(e => e.Entity.Id, e => e.Mask);
                Assert.Equal(new[] { "delete", "write", "read", "none" }.Select(id => exporter.GetRoles().Single(r => r.Id == id).Mask), new[] { "d", "w", "r", "n" }.Select(id => masks[id]));
                File.Delete(Path.Combine(ns.Root, "docs/.b.txt/acl.xml"));
                // Without its acl.xml, b.txt gets an empty ACL rather than an error.
                Assert.Empty(exporter.GetItemACL(exporter.GetFolderItems(ns.Docs(exporter), null, false, 0).First(i => i.Name == "b.txt")).Entries);
                // Turning ExportACL off empties the ACL of an item listed earlier, so the option
                // is read when GetItemACL runs.
                options.ExportACL = false;
                Assert.Empty(exporter.GetItemACL(a).Entries);
            }
        }

        [Fact]
        public void OptionsParserPrefersAttributesFallsBackOnEmptyBooleansAndKeepsDefaults()
        {
            var parser = (ICustomOptionsParser)Activator.CreateInstance(typeof(HCPExporter).Assembly.GetTypes().Single(t => typeof(ICustomOptionsParser).IsAssignableFrom(t)));
            var document = new XmlDocument();
            document.LoadXml("<o ExportACL='False' ExportVersions='' FilterVersions='yes' Username='' NamespaceUrl='http://a'><ExportVersions>false</ExportVersions>"
                + "<FilterVersions>true</FilterVersions><Username>u</Username><Password>p</Password><NamespaceUrl>http://b</NamespaceUrl></o>");
            // Attributes beat elements. An empty Boolean attribute falls back to its element, so
            // ExportVersions reads false, while the non-Boolean "yes" gives false with no
            // fallback. An empty Username attribute stays "", Password comes from its element, and
            // ExportCustomMetadata, given nowhere, keeps its default of true.
            var options = (CustomOptions)parser.GetCustomOptions(document.DocumentElement);
            Assert.Equal(new object[] { false, false, false, true, "", "p", "http://a" },
                new object[] { options.ExportACL, options.ExportVersions, options.FilterVersions, options.ExportCustomMetadata, options.Username, options.Password, options.NamespaceUrl });
        }

        [Fact]
        public void RootFolderIsNamedFromTheFirstHostLabelOfTheUrl()
        {
            // The name is the first host label, lower-cased and then capitalised, so FINANCE
            // becomes Finance. Without a scheme, with localhost and a port, or with the scheme
            // v1.2, the name is empty.
            Assert.Equal("Finance", HCPUtils.GetRootFolderName("HTTPS://FINANCE.tenant.hcp.example.com/"));
            Assert.Equal("", HCPUtils.GetRootFolderName("finance.tenant.example.com"));
            Assert.Equal("", HCPUtils.GetRootFolderName("http://localhost:9090/"));
            Assert.Equal("", HCPUtils.GetRootFolderName("v1.2://ns.example.com"));
            // The name comes from CustomOptions.NamespaceUrl alone, so GetRootFolders works
            // without Connect.
            var exporter = new HCPExporter { CustomOptions = new CustomOptions { NamespaceUrl = "https://ns1.t.example.com" } };
            Assert.Equal("Ns1", exporter.GetRootFolders().Single().Name);
        }

        [Fact]
        public void ListingAndAclParsingKeepEveryAttributeAndRejectIncompleteEntries()
        {
            // Null gives an empty result, not an exception.
            Assert.Empty(HCPUtils.GetEntryDetails(null));
            // A type the enum lacks maps to unknown; urlName and utf8Name fill EntryUrl and
            // EntryName, and every attribute stays in Attributes as a string.
            APIResponseEntryDetail entry = HCPUtils.GetEntryDetails("<d><entry urlName='a%20b' utf8Name='a b' type='symlink' size='3'/></d>").Single();
            Assert.Equal(APIResponseEntryType.unknown, entry.EntryType);
            Assert.Equal(new[] { "a%20b", "a b", "3" }, new[] { entry.EntryUrl, entry.EntryName, entry.Attributes["size"] });
            // An entry without urlName throws instead of being skipped.
            Assert.Throws<NullReferenceException>(() => HCPUtils.GetEntryDetails("<d><entry utf8Name='a' type='object'/></d>"));
            // A grant with no permissions still keeps its name and type, with an empty permission
            // list.
            APIResponseDocGrantDetail grant = HCPUtils.GetDocAclDetails("<acl><grant><grantee><name>g</name><type>group</type></grantee></grant></acl>").Single();
            Assert.Equal(new object[] { "g", "group", 0 }, new object[] { grant.Name, grant.Type, grant.Permissions.Count });
            // An empty string is not XML, so parsing throws XmlException.
            Assert.Throws<XmlException>(() => HCPUtils.GetDocAclDetails(""));
        }

        [Fact]
        public void ANamespaceWithoutVersioningGivesEachDocumentOnceWithItsCurrentContent()
        {
            using (var ns = new TestNamespace(versioning: false))
            {
                CustomOptions options = ns.Options();
                HCPExporter exporter = ns.Connected(options);
                Folder docs = ns.Docs(exporter);
                Item[] items = exporter.GetFolderItems(docs, null, false, 0);
                // Without versioning, each document is listed once, as version "2", and
                // ExportVersions is false on the options object after connecting.
                Assert.Equal(new[] { "a.txt 2", "b.txt 2" }, items.Select(i => i.Name + " " + Value(i, "version")).OrderBy(s => s));
                Assert.False(options.ExportVersions);
                string error;
                Assert.True(exporter.DownloadItem(docs, items.First(), ns.Root, "copy", out error));
                // The first item may be either document, so either current content is accepted.
                Assert.Contains(File.ReadAllText(Path.Combine(ns.Root, "copy")), new[] { "a-two!!", "b-22" });
            }
        }

        [Fact]
        public void DatesAreReadInTheServersTimeZone()
        {
            using (var ns = new TestNamespace())
            {
                CustomOptions options = ns.Options();
                options.TimeZoneInfoId = "Tokyo Standard Time";
                HCPExporter exporter = ns.Connected(options);
                Item a = exporter.GetFolderItems(ns.Docs(exporter), null, false, 0).Last(i => i.Name == "a.txt");
                DateTime written = File.GetLastWriteTime(Path.Combine(ns.Root, "docs/a.txt"));
                // Tokyo Standard Time is UTC+9 with no daylight saving. The expected value is the
                // file's local write time cut to whole seconds and moved 9 hours earlier, so a
                // write at 12:00:00.7 gives 03:00:00.
                Assert.Equal(written.AddTicks(-(written.Ticks % TimeSpan.TicksPerSecond)).AddHours(-9), Value(a, "Ingested"));
            }
        }
    }
}
