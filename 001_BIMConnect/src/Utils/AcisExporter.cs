using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Writes the solid geometry of one element into an ACIS (.sat) file through the host's SAT
    /// export. The host exports views, so the element is shown alone in a temporary 3D view and
    /// that view is exported; the view is removed again, so the document keeps no trace of it.
    /// </summary>
    public class AcisExporter
    {
        private static AcisExporter _instance;

        public static AcisExporter Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AcisExporter();
                return _instance;
            }
        }

        private AcisExporter()
        {
            SavePath = Path.Combine(Path.GetTempPath(), "BIMConnect", "SAT");
        }

        /// <summary>
        /// The folder the solid files are written to.
        /// </summary>
        public string SavePath { get; set; }

        /// <summary>
        /// Exports the element into folder/fileName. Returns false for a missing element, folder or
        /// name, an element without solids, a document without a 3D view type, and when the host
        /// export fails or leaves no file; exceptions count as failure.
        /// </summary>
        public bool Export(Element element, string folder, string fileName)
        {
            if (element == null || element.Document == null || string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(fileName))
                return false;

            Document doc = element.Document;

            Options options = new Options();
            options.DetailLevel = ViewDetailLevel.Fine;
            if (element.GetSolids(options, false).Count == 0)
                return false;

            ViewFamilyType viewType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType))
                .OfType<ViewFamilyType>()
                .FirstOrDefault(type => type.ViewFamily == ViewFamily.ThreeDimensional);
            if (viewType == null)
                return false;

            // The host names the file after the given name and adds the extension itself.
            string name = Path.GetFileNameWithoutExtension(fileName);
            string filePath = Path.Combine(folder, name + ".sat");

            bool exported = false;
            try
            {
                Directory.CreateDirectory(folder);
                if (File.Exists(filePath))
                    File.Delete(filePath);

                if (doc.IsModifiable)
                {
                    // Inside an open transaction the view is made and deleted in it.
                    View3D view = CreateIsolatedView(doc, viewType, element);
                    exported = doc.Export(folder, name, new List<ElementId> { view.Id }, new SATExportOptions());
                    doc.Delete(view.Id);
                }
                else
                {
                    // Otherwise the view lives in a transaction of its own that is rolled back.
                    using (Transaction transaction = new Transaction(doc, "Export SAT"))
                    {
                        transaction.Start();
                        View3D view = CreateIsolatedView(doc, viewType, element);
                        exported = doc.Export(folder, name, new List<ElementId> { view.Id }, new SATExportOptions());
                        transaction.RollBack();
                    }
                }
            }
            catch (Exception)
            {
                exported = false;
            }

            return exported && File.Exists(filePath);
        }

        /// <summary>
        /// A 3D view in which only the element is visible.
        /// </summary>
        private static View3D CreateIsolatedView(Document doc, ViewFamilyType viewType, Element element)
        {
            View3D view = View3D.CreateIsometric(doc, viewType.Id);
            view.IsolateElementTemporary(element.Id);
            // The isolation is made permanent so the export sees it.
            view.ConvertTemporaryHideIsolateToPermanent();
            doc.Regenerate();
            return view;
        }
    }
}
