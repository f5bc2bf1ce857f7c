// Stand-in for the host application's structural API (Autodesk.Revit.DB.Structure): plain data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.Structure
{
    public enum AnalyticalCurveType
    {
        ActiveCurves = 0,
        RigidLinkHead = 1,
        RigidLinkTail = 2
    }

    public enum YJustification
    {
        Left = 0,
        Center = 1,
        Origin = 2,
        Right = 3
    }

    public enum ZJustification
    {
        Top = 0,
        Center = 1,
        Origin = 2,
        Bottom = 3
    }

    public class AnalyticalModel
    {
        private readonly List<Curve> _curves;

        public AnalyticalModel(IEnumerable<Curve> curves) { _curves = curves.ToList(); }

        public IList<Curve> GetCurves(AnalyticalCurveType curveType) =>
            curveType == AnalyticalCurveType.ActiveCurves ? _curves : new List<Curve>();
    }

    public class StructuralConnectionHandlerType : ElementType
    {
        public Guid ConnectionGuid { get; private set; }

        public static StructuralConnectionHandlerType Create(Document doc, string name, Guid guid, string familyName, ElementId categoryId)
        {
            var category = doc.Settings.Categories.FirstOrDefault(c => c.Id == categoryId);
            var type = new StructuralConnectionHandlerType { ConnectionGuid = guid, Category = category };
            type.Name = name;
            return doc.AddElement(type);
        }
    }

    public class StructuralConnectionHandler : Element
    {
    }
}
