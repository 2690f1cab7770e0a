// The start: a short program that does the host's part with the HCP exporter plug-in.
//   Example <spec.xml> <output folder>   exports the namespace that the spec's CustomOptions name;
//                                        type p or r on standard input to pause or resume it
//   Example --options                    shows the exporter's options screen
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Talnelio.Common.EcmExporter;
using Talnelio.Common.EcmExporter.Interfaces;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.EcmHCPExporter;

namespace Example
{
    /// <summary>
    /// Runs the exporter plug-in end to end from the console. The spec's CustomOptions element goes
    /// through the plug-in's own options parser into exporter.CustomOptions. Each Filter element
    /// becomes a PropertyValuePair built against the exporter's filter fields, and both are ready
    /// before Connect. After connecting, the first root folder is sized once without filters and,
    /// when there are filters, once with them. A worker thread then walks that folder's tree and
    /// downloads items, while a background thread turns p and r lines into Pause and Resume. The
    /// main thread waits for the walk and then prints the execution report.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // RunningApps is printed before the arguments are checked, so it appears even on a
            // usage error.
            IEcmXmlStoreExporter exporter = new HCPExporter();
            Console.WriteLine("Running apps: " + string.Join(", ", exporter.RunningApps));
            // --options is checked before anything else, and the exit code in that case comes from
            // ShowOptions.
            if (args.Length > 0 && args[0] == "--options")
                return ShowOptions(exporter);
            // Exit codes are 2 for too few arguments, 1 when Connect fails and 0 once the export
            // thread has finished.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example <spec.xml> <output folder> | Example --options");
                return 2;
            }

            var spec = new XmlDocument();
            spec.Load(args[0]);
            // The parser type is the first type in the plug-in's assembly that is assignable to
            // ICustomOptionsParser. First throws when there is none, and Activator.CreateInstance
            // needs a public parameterless constructor.
            Type parserType = typeof(HCPExporter).Assembly.GetTypes().First(t => typeof(ICustomOptionsParser).IsAssignableFrom(t));
            var parser = (ICustomOptionsParser)Activator.CreateInstance(parserType);
            // The first CustomOptions element at any depth is used. When the spec has none,
            // SelectSingleNode gives null and that null is passed to the parser.
            exporter.CustomOptions = parser.GetCustomOptions(spec.SelectSingleNode("//CustomOptions"));
            Console.WriteLine("Options: " + ((ICustomOptions)exporter.CustomOptions).GetPasswordFreeCustomOptions());
            PropertySet fields = exporter.GetFilterFields();
            // Every Filter element at any depth becomes one filter. Its property attribute is
            // looked up by id among the exporter's filter fields, and ToFilter builds the
            // condition and values.
            PropertyValuePair[] filters = spec.SelectNodes("//Filter").Cast<XmlElement>()
                .Select(f => ToFilter(fields.GetPropertyById(f.GetAttribute("property")), f)).ToArray();

            exporter.SetMRE(new ManualResetEvent(true));
            // When Connect fails, TestConnection is asked for a message to print before exiting
            // with 1.
            if (!exporter.Connect(null, null, null, true))
            {
                string message;
                exporter.TestConnection(out message);
                Console.WriteLine(message);
                return 1;
            }
            // Only the first root folder is analysed and exported, and an empty result makes the
            // index throw.
            Folder root = exporter.GetRootFolders()[0];
            var analyzer = (IFilterAnalyze)exporter;
            var report = new AnalysisReport();
            analyzer.GetFoldersize(root, report);
            Print("Analysis", report);
            if (filters.Length > 0)
            {
                // A new report is used so the filtered figures start from a fresh object, not from
                // the one just printed.
                report = new AnalysisReport();
                analyzer.GetAnalysisReportWithFilter(root, report, filters, false);
                Print("Filtered analysis", report);
            }

            // The export runs on its own thread so that the console reader below can call Pause
            // and Resume while items download.
            var export = new Thread(() => Export(exporter, root, filters, args[1]));
            export.Start();
            // The reader is a background thread, so it does not keep the process alive once Main
            // returns, even while it blocks in ReadLine. Lines are trimmed, so spaces around p or
            // r still count, and any other text is ignored.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "p")
                        exporter.Pause();
                    else if (line.Trim() == "r")
                        exporter.Resume();
                }
            }) { IsBackground = true }.Start();
            // Join makes the report below wait until the whole tree has been walked.
            export.Join();
            foreach (var entry in exporter.ExecutionReport.Entries)
                Console.WriteLine("Report: {0}: {1}", entry.Type, entry.Message);
            return 0;
        }

        /// <summary>
        /// Builds one filter from a Filter element. A value attribute gives a single value; without
        /// it, the text of each child value element is used. For example, condition InRange with
        /// two child values holding 1 and 9 gives the strings 1 and 9 under
        /// ConditionOperator.InRange.
        /// </summary>
        static PropertyValuePair ToFilter(Property property, XmlElement filter)
        {
            string[] texts = filter.HasAttribute("value") ? new[] { filter.GetAttribute("value") }
                : filter.SelectNodes("value").Cast<XmlNode>().Select(v => v.InnerText).ToArray();
            // For DateTime properties the texts are parsed with the invariant culture into a
            // DateTime array, and a text that does not parse throws. Every other property type
            // keeps the string array.
            Array values = property.PropertyType == PropertyType.DateTime ? texts.Select(t => DateTime.Parse(t, CultureInfo.InvariantCulture)).ToArray() : (Array)texts;
            // Enum.Parse is case-sensitive here, so the condition attribute must spell a
            // ConditionOperator member exactly. Anything else throws, including a missing
            // attribute.
            var condition = (ConditionOperator)Enum.Parse(typeof(ConditionOperator), filter.GetAttribute("condition"));
            return new PropertyValuePair { Property = property, Value = new FilterValue { Condition = condition, ProcessesValues = values } };
        }

        /// <summary>
        /// Walks one folder depth-first. It mirrors the folder's path under the output folder, then
        /// downloads and reports each item that GetFolderItems returns for the filters. Only then
        /// does it recurse into each subfolder, so a folder's items come before its subfolders.
        /// </summary>
        static void Export(IEcmXmlStoreExporter exporter, Folder folder, PropertyValuePair[] filters, string output)
        {
            Console.WriteLine("Folder {0}", folder.Path);
            Print(folder);
            string destination = Path.Combine(output, folder.Path);
            Directory.CreateDirectory(destination);
            foreach (Item item in exporter.GetFolderItems(folder, filters, false, 0))
            {
                // The version comes from the item's property with id version, and Convert.ToString
                // turns a null value into an empty string. For example, item a.txt at version 3 is
                // saved as a.txt.v3.
                string version = Convert.ToString(item.GetPropertyValue(item.PropertySet.GetPropertyById("version")));
                string error;
                // A failed download is only printed, and the walk goes on with the next item.
                bool saved = exporter.DownloadItem(folder, item, destination, item.Name + ".v" + version, out error);
                Console.WriteLine("  Document {0}, version {1}: {2}", item.Name, version, saved ? "downloaded" : "failed " + error);
                Print(item);
                // Each ACL entry's entity is looked up by id and printed by its full name,
                // together with the entry's mask.
                foreach (AccessControlEntry entry in exporter.GetItemACL(item).Entries)
                    Console.WriteLine("    ACL: {0}, mask {1}", ((User)exporter.GetEntityDetails(entry.Entity.Id)).FullName, entry.Mask);
            }
            foreach (Folder child in exporter.GetSubFolders(folder))
                Export(exporter, child, filters, output);
        }

        static void Print(Item item)
        {
            // Only properties whose value is not null are printed. The value is fetched once for
            // the test and again for the output.
            foreach (Property property in item.PropertySet.Properties.Where(p => item.GetPropertyValue(p) != null))
                Console.WriteLine("    {0}: {1}", property.Title, item.GetPropertyValue(property));
        }

        static void Print(string title, AnalysisReport report)
        {
            Console.WriteLine("{0}: {1} folders; current versions: {2} items, {3} bytes; all versions: {4} items, {5} bytes", title,
                report.FolderCount, report.ItemCountWithoutVersion, report.SizeWithOutVersion, report.ItemCountWithVersion, report.SizeWithVersion);
        }

        /// <summary>
        /// Shows the plug-in's first options panel in a modal dialog and prints the chosen options.
        /// It returns 1 when the dialog is closed any way other than OK.
        /// </summary>
        static int ShowOptions(IEcmXmlStoreExporter exporter)
        {
            CustomOptionsWizardPanel panel = exporter.GetCustomOptionsPanels(null)[0];
            var form = new Form { Text = "HCP Exporter options", ClientSize = new Size(490, 270) };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK" };
            // OK has no DialogResult of its own, so the dialog closes only when the panel reports
            // valid input; otherwise it stays open.
            ok.Click += (sender, e) =>
            {
                if (panel.IsValid())
                    form.DialogResult = DialogResult.OK;
            };
            // With right-to-left flow, Cancel, which is added first, sits at the right edge, and
            // OK sits to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            panel.Dock = DockStyle.Fill;
            // Docking follows reverse z-order, so the Bottom strip added last is laid out first,
            // and the Fill panel takes only the space above it.
            form.Controls.Add(panel);
            form.Controls.Add(buttons);
            form.CancelButton = cancel;
            if (form.ShowDialog() != DialogResult.OK)
                return 1;
            Console.WriteLine("Options: " + ((ICustomOptions)panel.GetExportParams()).GetPasswordFreeCustomOptions());
            return 0;
        }
    }
}
