// Stand-in for the host program's contract: what the host calls an exporter plug-in through.
using System.Threading;
using Talnelio.Common.EcmExporterWizard;
using Talnelio.Common.ExecutionReport;

namespace Talnelio.Common.EcmExporter.Interfaces
{
    public interface IEcmXmlStoreExporter
    {
        string[] RunningApps { get; }
        object CustomOptions { get; set; }
        IExecutionReport ExecutionReport { get; }

        CustomOptionsWizardPanel[] GetCustomOptionsPanels(object options);
        PropertySet GetFilterFields();
        bool Connect(string connection, string username, string password, bool runAsCommandLine);
        bool TestConnection(out string errorMessage);
        Folder[] GetRootFolders();
        Folder[] GetSubFolders(Folder parent);
        Item[] GetFolderItems(Folder parent, PropertyValuePair[] filters, bool useORcondtion, int numberOfItems);
        bool DownloadItem(Folder parent, Item item, string destinationPath, string filename, out string errorMessage);
        AccessControlList GetItemACL(Item item);
        SecurityEntity GetEntityDetails(string id);
        void Pause();
        void Resume();
        void SetMRE(ManualResetEvent mre);
    }

    public interface IFilterAnalyze
    {
        void GetFoldersize(Folder folder, AnalysisReport analysisReport);
        void GetAnalysisReportWithFilter(Folder folder, AnalysisReport analysisReport, PropertyValuePair[] filters, bool userOrCondition);
    }
}
