/*
 * Collects counts of imported Revit elements per sync type, along with one message per object that
 * failed to produce an element. It then writes these as a text report through ReportGenerator. The
 * constructor seeds the table with fixed types and their localized labels. LogImportedElement is
 * called once per imported object, and DoReport writes a header, the counts and the failures to a
 * file in the temp folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.FamilyMapping;
using ADVANCEEXCHANGEMODELLib16;

using Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    public class RevitImportLog
    {
        /// <summary>
        /// The dictionary is keyed by sync type and holds a localized label and a running count.
        /// Its keys are fixed by the constructor and never added to afterwards.
        /// </summary>
        private Dictionary<SyncObjectType, SyncInfo> _dict;
        public class SyncInfo
        {
            public SyncInfo(int count, string name)
            {
                Count = count;
                Name = name;
            }
            public int Count { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Holds the failure lines in the order they were logged.
        /// </summary>
        private List<string> _errorMessages;
        public RevitImportLog()
        {
            _dict = new Dictionary<SyncObjectType, SyncInfo>();
            // Only these types are counted. Other types still get failure messages, labelled as
            // not mapped.
            _dict.Add(SyncObjectType.Unknown, new SyncInfo(0, BIMConnectResManager.GetString("S101")));
            _dict.Add(SyncObjectType.Wall, new SyncInfo(0, BIMConnectResManager.GetString("S102")));
            _dict.Add(SyncObjectType.Plate, new SyncInfo(0, BIMConnectResManager.GetString("S103")));
            _dict.Add(SyncObjectType.Joint, new SyncInfo(0, BIMConnectResManager.GetString("S104")));
            _dict.Add(SyncObjectType.IsolatedFooting, new SyncInfo(0, BIMConnectResManager.GetString("S105")));
            _dict.Add(SyncObjectType.ContinuousFooting, new SyncInfo(0, BIMConnectResManager.GetString("S106")));
            _dict.Add(SyncObjectType.Column, new SyncInfo(0, BIMConnectResManager.GetString("S108")));
            _dict.Add(SyncObjectType.Beam, new SyncInfo(0, BIMConnectResManager.GetString("S109")));
            _dict.Add(SyncObjectType.Slab, new SyncInfo(0, BIMConnectResManager.GetString("S111")));
            _dict.Add(SyncObjectType.Grid, new SyncInfo(0, BIMConnectResManager.GetString("S119")));
            _dict.Add(SyncObjectType.SyncCADObjectType, new SyncInfo(0, BIMConnectResManager.GetString("R196")));
            _dict.Add(SyncObjectType.SyncBeamPartObjectType, new SyncInfo(0, BIMConnectResManager.GetString("R197")));
            _dict.Add(SyncObjectType.SyncPointVertebraeObjectType, new SyncInfo(0, BIMConnectResManager.GetString("R198")));
            _dict.Add(SyncObjectType.SyncRebarObjectType, new SyncInfo(0, BIMConnectResManager.GetString("R199")));
            _dict.Add(SyncObjectType.SyncRoofObjectType, new SyncInfo(0, BIMConnectResManager.GetString("R200")));
            _dict.Add(SyncObjectType.SyncWallObjectType, new SyncInfo(0, BIMConnectResManager.GetString("R201")));
            _errorMessages = new List<string>();
        }

        /// <summary>
        /// A null source object is ignored completely, so it is neither counted nor reported.
        /// </summary>
        public void LogImportedElement(IGREXObject grexObject, Element element, SyncObjectType syncType)
        {
            if (grexObject == null)
            {
                return;
            }
            // This is the fallback label for failures whose type is not seeded in the table.
            string typeName = _dict[SyncObjectType.Unknown].Name;
            if (_dict.ContainsKey(syncType))
            {
                // A created element only bumps the count of a seeded type. A created element of an
                // unseeded type leaves no trace in the log.
                if (element != null)
                {
                    SyncInfo info = _dict[syncType];
                    info.Count++;
                }
                else
                {
                    typeName = _dict[syncType].Name;
                }
            }

            if (element == null)
            {
                // For example, a failed Beam with ID 42 yields "Name : " followed by the Beam
                // label, then " GTC ID : 42 ", including the trailing space.
                string message = "Name : ";
                message += typeName;
                message += " ";
                message += "GTC ID : ";
                message += grexObject.ID;
                message += " ";
                _errorMessages.Add(message);
            }
        }

        /// <summary>
        /// The doc argument must not be null, because its path and title are read without a check.
        /// The report is rebuilt from the current counts on every call and does not reset them.
        /// </summary>
        public void DoReport(Document doc, string smlxFile)
        {
            ReportGenerator report = new ReportGenerator();

            string reportName = "Revit import log";

            report.AddReportLine(reportName);

            reportName = "Date : ";
            // The month name is formatted with the current culture, so its text depends on the
            // machine's settings.
            reportName += DateTime.Now.ToString("dd MMMM yyyy ");
            reportName += "Time : ";
            reportName += DateTime.Now.ToString("HH:mm");

            report.AddReportLine(reportName);

            string pathFile = "";

            pathFile += BIMConnectResManager.GetString("R203");

            // An unsaved document has an empty path, so its title is written instead.
            if (doc.PathName == null || doc.PathName.Length == 0)
            {
                pathFile += doc.Title;
            }
            else
            {
                pathFile += doc.PathName;
            }

            report.AddReportLine(pathFile);

            pathFile = BIMConnectResManager.GetString("R204");
            pathFile += smlxFile;
            report.AddReportLine(pathFile);

            // Every seeded type is listed, including those with a count of zero.
            foreach (var entry in _dict)
            {
                report.AddReportLine(entry.Value.Name + " : " + entry.Value.Count);
            }

            // The failure section, with its heading, is written only when at least one failure was
            // logged.
            if (_errorMessages.Count > 0)
            {
                report.AddReportLine(BIMConnectResManager.GetString("R202"));
                foreach (var entry in _errorMessages)
                {
                    report.AddReportLine(entry);
                }
            }

            // The report file name is fixed and sits in the user's temp folder, so each new report
            // goes to the same path.
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ASAC_Import_log ");
            report.SetFileName(file);
            report.DoReport();
        }
    }
}
