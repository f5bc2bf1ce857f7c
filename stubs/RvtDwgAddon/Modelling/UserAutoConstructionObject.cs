// Stand-in for the steel modeler's joints (Autodesk.AdvanceSteel.Modelling): a joint made by a named rule from its
// driving objects and its saved parameters, and the objects it created. A plain stand-in: no rule library is run;
// the joint keeps its drivers, parameters and the created objects it is given, and ties them to itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.Modelling
{
    /// <summary>
    /// An object a joint created, with the transfer id and attributes it has in the joint.
    /// </summary>
    public class CreatedObjectInformation
    {
        public FilerObject CreatedObject { get; set; }

        public List<eObjectsAttribute> Attributes { get; set; } = new List<eObjectsAttribute>();

        public string JointTransferId { get; set; } = string.Empty;
    }

    public class UserAutoConstructionObject : PassiveConstructionObject
    {
        private readonly List<Tuple<FilerObject, Point3d>> drivers;
        private readonly List<CreatedObjectInformation> created = new List<CreatedObjectInformation>();
        private Filer parameters = new Filer();

        /// <summary>
        /// A joint of the rule with the drivers (each with the point it is picked at) and the
        /// parameters in the filer.
        /// </summary>
        public UserAutoConstructionObject(string ruleName, List<Tuple<FilerObject, Point3d>> drivers, IFiler filer)
        {
            NewRuleTypeRunName = ruleName ?? string.Empty;
            this.drivers = new List<Tuple<FilerObject, Point3d>>(drivers ?? new List<Tuple<FilerObject, Point3d>>());
            Load(filer);
        }

        public string NewRuleTypeRunName { get; }

        /// <summary>
        /// Ids of the drivers that are in the database.
        /// </summary>
        public IEnumerable<ObjectId> Drivers => drivers.Where(d => d.Item1 != null && d.Item1.IsInDatabase).Select(d => d.Item1.ObjectIdValue).ToList();

        /// <summary>
        /// The created objects that are in the database.
        /// </summary>
        public IEnumerable<FilerObject> CreatedObjects => created.Select(c => c.CreatedObject).Where(o => o != null && o.IsInDatabase).ToList();

        /// <summary>
        /// A filer with the joint's version and parameters.
        /// </summary>
        public IFiler Save()
        {
            var filer = new Filer();
            filer.WriteVersion(parameters.ReadVersion());
            foreach (KeyValuePair<string, object> item in parameters.GetItems())
            {
                filer.WriteItem(item.Value, item.Key);
            }
            return filer;
        }

        /// <summary>
        /// Takes the version and parameters of the filer.
        /// </summary>
        public void Load(IFiler filer)
        {
            parameters = new Filer();
            if (filer == null)
            {
                return;
            }
            parameters.WriteVersion(filer.ReadVersion());
            foreach (KeyValuePair<string, object> item in filer.GetItems())
            {
                parameters.WriteItem(item.Value, item.Key);
            }
        }

        /// <summary>
        /// Sets (or, with append, adds) the objects the joint created.
        /// </summary>
        public void SetCreatedObjects(List<CreatedObjectInformation> createdObjects, bool append)
        {
            if (!append)
            {
                created.Clear();
            }
            created.AddRange(createdObjects.Where(c => c != null && c.CreatedObject != null));
        }

        /// <summary>
        /// Ties the created objects to the joint: each becomes driven by it and takes the transfer
        /// id it has in the joint as its role.
        /// </summary>
        public override void Update()
        {
            foreach (CreatedObjectInformation information in created)
            {
                information.CreatedObject.Driver = this;
                if (information.CreatedObject is ConstructionElement element && !string.IsNullOrEmpty(information.JointTransferId))
                {
                    element.Role = information.JointTransferId;
                }
            }
        }
    }
}
