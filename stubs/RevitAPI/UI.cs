// Stand-in for the host application's UI and add-in interfaces (Autodesk.Revit.UI, Autodesk.Revit.Attributes):
// a plain stand-in of a host program.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection(); }

        public Document Document { get; }

        /// <summary>The elements the user has selected in the document.</summary>
        public Selection Selection { get; }

        /// <summary>Brings the elements into view; the stand-in draws nothing, it only checks they are the document's.</summary>
        public void ShowElements(ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0 || elementIds.Any(id => Document.GetElement(id) == null))
                throw new Exceptions.ArgumentException("The elements to show must be elements of the document.");
        }
    }

    public class Selection
    {
        private readonly List<ElementId> _elementIds = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => _elementIds.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            _elementIds.Clear();
            _elementIds.AddRange(elementIds ?? throw new Exceptions.ArgumentNullException("elementIds"));
        }
    }

    /// <summary>The host's session as the add-in sees it; every UIApplication of the same Application shares the active
    /// document and the Idling event, as in the host.</summary>
    public class UIApplication
    {
        public UIApplication(Application application) { Application = application; }

        public Application Application { get; }

        public UIDocument ActiveUIDocument
        {
            get { return Application.ActiveUIDocument as UIDocument; }
            set { Application.ActiveUIDocument = value; }
        }

        public event EventHandler<Events.IdlingEventArgs> Idling
        {
            add { Application.Idling.Add(value); }
            remove { Application.Idling.Remove(value); }
        }

        /// <summary>Called by the host when it has nothing else to do.</summary>
        public void RaiseIdling()
        {
            foreach (var handler in Application.Idling.OfType<EventHandler<Events.IdlingEventArgs>>().ToList())
                handler(this, new Events.IdlingEventArgs());
        }
    }

    public class UIControlledApplication
    {
        public UIControlledApplication(ControlledApplication controlledApplication)
        {
            ControlledApplication = controlledApplication;
        }

        public ControlledApplication ControlledApplication { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    /// <summary>
    /// In the host ElementSet is a set class of its own, not a List&lt;Element&gt;, so this stub
    /// keeps duplicates and order as a list does.
    /// </summary>
    public class ElementSet : List<Element>
    {
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual = 1,
        ReadOnly = 2
    }

    public enum JournalingMode
    {
        UsingCommandData = 0,
        NoCommandData = 1
    }

    public enum RegenerationOption
    {
        Manual = 1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { Mode = mode; }

        public JournalingMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }

        public RegenerationOption Option { get; }
    }
}
