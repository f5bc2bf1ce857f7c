// Stand-in for the host application's analytical nodes and their connections (Autodesk.Revit.DB connectors,
// Autodesk.Revit.DB.Structure hubs, column analytical models and load combinations): a plain stand-in of a host
// program. A hub keeps one connector per analytical member it joins, each tied to a connector of that member's
// analytical model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A connection point of an element; it knows the connectors it is tied to.</summary>
    public class Connector
    {
        private readonly List<Connector> _refs = new List<Connector>();

        internal Connector(Element owner) { Owner = owner; }

        public Element Owner { get; }

        public ConnectorSet AllRefs => new ConnectorSet(_refs);

        internal void ConnectTo(Connector other)
        {
            _refs.Add(other);
            other._refs.Add(this);
        }
    }

    public class ConnectorSet : IEnumerable<Connector>
    {
        private readonly List<Connector> _connectors;

        internal ConnectorSet(IEnumerable<Connector> connectors) { _connectors = connectors.ToList(); }

        public IEnumerator<Connector> GetEnumerator() => _connectors.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ConnectorManager
    {
        private readonly List<Connector> _connectors = new List<Connector>();

        internal ConnectorManager(Element owner) { Owner = owner; }

        internal Element Owner { get; }

        public ConnectorSet Connectors => new ConnectorSet(_connectors);

        internal Connector Add()
        {
            var connector = new Connector(Owner);
            _connectors.Add(connector);
            return connector;
        }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>The analytical model of a column.</summary>
    public class AnalyticalModelColumn : AnalyticalModel
    {
        internal AnalyticalModelColumn(Element owner, IEnumerable<BuiltInParameter> settings)
            : base(owner, settings)
        {
        }
    }

    /// <summary>A node of the analytical model: where analytical members meet.</summary>
    public class Hub : Element
    {
        private XYZ _origin;
        private ConnectorManager _connectorManager;

        public XYZ GetOrigin() => _origin;

        public ConnectorManager GetHubConnectorManager() => _connectorManager;

        /// <summary>
        /// The host places a hub where analytical members meet; this does it for the members given: the hub at
        /// origin, with a connector tied to a connector of each member's analytical model (which becomes an element
        /// of the document then). Needs an open transaction.
        /// </summary>
        public static Hub Create(Document document, XYZ origin, IList<ElementId> memberIds)
        {
            document.CheckModifiable();
            if (origin == null)
                throw new Exceptions.ArgumentNullException("origin");
            var models = (memberIds ?? new List<ElementId>()).Select(id => document.GetElement(id)?.GetAnalyticalModel()).ToList();
            if (models.Count == 0 || models.Any(m => m == null))
                throw new Exceptions.ArgumentException("Each member must be an element of the document with an analytical model.");
            var hub = document.AddElement(new Hub { _origin = origin });
            hub._connectorManager = new ConnectorManager(hub);
            foreach (AnalyticalModel model in models)
            {
                if (document.GetElement(model.Id) != model)
                    document.AddElement(model);
                hub._connectorManager.Add().ConnectTo(new Connector(model));
            }
            return hub;
        }
    }

    /// <summary>A combination of load cases, by its name.</summary>
    public class LoadCombination : Element
    {
        public static LoadCombination Create(Document document, string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new Exceptions.ArgumentException("The load combination needs a name.");
            var combination = document.AddElement(new LoadCombination());
            combination.Name = name;
            return combination;
        }
    }
}
