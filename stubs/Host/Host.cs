// Stand-in for the host program's wizard panel base, execution report, branding, message boxes and process check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmExporterWizard
{
    public abstract class CustomOptionsWizardPanel : UserControl
    {
        public abstract void Start();
        public abstract bool IsValid();
        public abstract object GetExportParams();
        public abstract void SetExportParams(object options);
    }
}

namespace Talnelio.Common.ExecutionReport
{
    public enum ExecutionReportEntryType
    {
        Error
    }

    public class ExecutionReportEntry
    {
        public ExecutionReportEntryType Type { get; set; }
        public string Message { get; set; }
    }

    public interface IExecutionReport
    {
        List<ExecutionReportEntry> Entries { get; }
        void AddEntry(ExecutionReportEntryType type, string format, params object[] args);
    }

    public class EcmExecutionReport : IExecutionReport
    {
        public List<ExecutionReportEntry> Entries { get; } = new List<ExecutionReportEntry>();

        public void AddEntry(ExecutionReportEntryType type, string format, params object[] args)
        {
            lock (Entries)
                Entries.Add(new ExecutionReportEntry { Type = type, Message = Log.Format(format, args) });
        }
    }
}

namespace Talnelio.Common.Branding
{
    public static class Branding
    {
        public const string CompanyName = "Talnelio";
    }
}

namespace Talnelio.Common.MessageBoxes
{
    public class MessageBoxManager
    {
        public static MessageBoxManager Instance { get; } = new MessageBoxManager();

        public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}

namespace Talnelio.Common.Sys
{
    public static class Process
    {
        /// <summary>
        /// True while a process of that name runs, with or without its ".exe".
        /// </summary>
        public static bool CheckProcesses(string processName)
        {
            string bare = System.IO.Path.GetFileNameWithoutExtension(processName);
            return System.Diagnostics.Process.GetProcesses().Any(p => string.Equals(p.ProcessName, processName, StringComparison.OrdinalIgnoreCase)
                                                                    || string.Equals(p.ProcessName, bare, StringComparison.OrdinalIgnoreCase));
        }
    }
}
