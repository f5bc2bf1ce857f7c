/*
 * Records two kinds of export failures. Failed element ids are posted as a Revit warning. Error
 * entries with a category and a name are written, in the order they were added, to a report file
 * in the temp folder. The report also carries a header with the current date and time, the Revit
 * document and the GTC file name.
 */
namespace BIMConnect.Utils
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using Autodesk.Revit.DB;
  using BIMConnect.Addin.Utils;

  /// <summary>
  /// One report row. Entries are ordered by category name and then by element name, and the id
  /// plays no part in the ordering.
  /// </summary>
  public class LogElementEntry : IComparable
  {
    public string CategoryName  { get; private set; }
    public string Name { get;private set; }
    public ElementId Id { get; private set; }

    public LogElementEntry(string strCategory, string name, ElementId elemId)
    {
      CategoryName = strCategory;
      Name = name;
      Id = elemId;
    }

    public int CompareTo(object obj)
    {
      // An argument of any other type makes the cast throw.
      LogElementEntry refEntry = (LogElementEntry)obj;
      int compare = CategoryName.CompareTo(refEntry.CategoryName);
      if (compare == 0)
        return Name.CompareTo(refEntry.Name);
      else
        return compare;
    }
  }
  public class RevitExportLog
  {
    #region Constructor stuff

    /// <summary>
    /// Rows for the report, written in insertion order without sorting.
    /// </summary>
    readonly List<LogElementEntry> _logEntries;
    /// <summary>
    /// Ids that ShowFailingEntries passes to the warning.
    /// </summary>
    readonly List<ElementId> _failedElementIds;
    readonly Document _doc;

    public RevitExportLog(Document doc)
    {
      _doc = doc;
      _logEntries = new List<LogElementEntry>();
      _failedElementIds = new List<ElementId>();
    }

    #endregion

    #region public functions

    /// <summary>
    /// A null reference is ignored.
    /// </summary>
    public void AddFailingEntry(Reference reference)
    {
      if (reference == null)
        return;

      _failedElementIds.Add(reference.ElementId);
    }

    /// <summary>
    /// Posts one warning listing every id collected so far. The list is not cleared afterwards.
    /// </summary>
    public void ShowFailingEntries(Document doc)
    {
      RevitWarnings.PostWarnings(RevitWarnings.ElementCouldNotBeExportedWarning, doc, _failedElementIds);
    }

    /// <summary>
    /// Adds a report row. The category and name stay "NA" when they cannot be read.
    /// </summary>
    public void AddErrorEntry(Reference reference)
    {
      if (reference == null)
        return;

      string strCategory = "NA";
      string strName = "NA";
      Category cat = reference.GetCategory(_doc);

      if (cat != null)
      {
        if (cat.Name != null)
          strCategory = cat.Name;
      }

      // Sub-element references always keep the name "NA". The name is read only for whole elements
      // with a non-empty name.
      if (!reference.IsSubelement())
      {
        Element rvtElement = _doc.GetElement(reference);
        if (rvtElement != null && rvtElement.Name != null && rvtElement.Name.Length > 0)
          strName = rvtElement.Name;
      }
      _logEntries.Add(new LogElementEntry(strCategory, strName, reference.ElementId));
    }

    /// <summary>
    /// Builds the report line by line and writes it through ReportGenerator. The failure table
    /// appears only when at least one error entry exists.
    /// </summary>
    public void DoReport(Document doc, BIMConnectExporter exporter, string fileName)
    {
      ReportGenerator reportGenerator = new ReportGenerator();
      string header = "Revit export log";
      reportGenerator.AddReportLine(header);

      header = "Date : ";
      header += System.DateTime.Now.ToString("dd MMMM yyyy ");
      header += "Time : ";
      header += System.DateTime.Now.ToString("HH:mm");
      reportGenerator.AddReportLine(header);

      string strRevitDoc = "";
      strRevitDoc += "Revit document : ";
      // An unsaved document with no path is identified by its title.
      if (doc.PathName == null || doc.PathName.Length == 0)
        strRevitDoc += doc.Title;
      else
        strRevitDoc += doc.PathName;
      reportGenerator.AddReportLine(strRevitDoc);

      strRevitDoc = "GTC document: ";
      strRevitDoc += fileName;
      reportGenerator.AddReportLine(strRevitDoc);

      if (_logEntries.Count > 0)
      {
        reportGenerator.AddReportLine("\n\n\nFollowing Revit elements failed to be exported:");
        // Each column is left-aligned and padded to 30 characters, with four tabs between columns.
        string strFormat = "{0,-30}\t\t\t\t{1,-30}\t\t\t\t{2,-30}";
        string lineText = String.Format(strFormat, "Category", "Name", "Id");
        reportGenerator.AddReportLine(lineText);
        reportGenerator.AddReportLine("\n");
        foreach (LogElementEntry entry in _logEntries)
        {
          reportGenerator.AddReportLine(string.Format(strFormat, entry.CategoryName, entry.Name, entry.Id.ToString()));
        }
      }
      // The report file name is fixed and placed in the user's temp folder.
      string strFile = Path.Combine(Path.GetTempPath(), "ASAC_Export_log ");
      reportGenerator.SetFileName(strFile);
      reportGenerator.DoReport();
    }
    #endregion
  }
}
