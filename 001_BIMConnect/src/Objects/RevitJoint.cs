/*
 * Carries an Advance Steel rule joint between Revit and the exchange model. SetFromRevit reads it
 * from the construction object behind a structural connection, GetGTCObject writes it as an
 * exchange joint, SetFromGTC reads such a joint back, and CreateToRevit rebuilds the construction
 * object and its StructuralConnectionHandler in Revit. Linked and created objects travel as Revit
 * references resolved through StorageTableUtils, and as comma-separated exchange ids. Only
 * SetFromGTC fills the point on created objects, which CreateToRevit then gives to every driver;
 * without it a center point is computed from the drivers' geometry.
 */
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;
using RvtDwgAddon;
using System;
using System.Collections.Generic;
using System.Linq;
using Plane = Autodesk.AdvanceSteel.Geometry.Plane;

namespace BIMConnect.Objects
{
    public class RevitJoint:RevitObject
    {
        public string InternalName { get; set; }
        public int Version { get; set; }
        /// <summary>
        /// References to the elements the joint connects; CreateToRevit turns them into drivers and
        /// connection elements, and stops at once when the list is empty.
        /// </summary>
        public List<Reference> ConnectedElementIds { get; set; }
        /// <summary>
        /// Objects the joint created, each paired with its Revit reference; the reference also keys
        /// the stored exchange id that GetCreatedObjects looks up.
        /// </summary>
        public Dictionary<RevitObject, Reference> Components { get; set; }
        /// <summary>
        /// Rule parameters by name, taken from the Advance Steel filer or the exchange joint and
        /// written into a new filer by CreateToRevit.
        /// </summary>
        public Dictionary<string,object> Parameters { get; set; }
        public ADVANCEEXCHANGEMODELLib16.eApprovalStatus ApprovalStatus { get; set; }
        /// <summary>
        /// References of created objects read back by SetFromGTC; CreateToRevit hands those that
        /// still resolve to the new construction object.
        /// </summary>
        public List<Reference> CreatedObjectsRefs { get; set; }

        /// <summary>
        /// Set only by CheckPointFromCreatedObjects; while it is null,
        /// AddFabricationForInputDrivers computes a center point from the drivers instead.
        /// </summary>
        private Point3d _pointOnCreatedObjects;

        /// <summary>
        /// Starts with empty strings, empty collections and eNONE, so the methods below can add to
        /// them without null checks.
        /// </summary>
        public RevitJoint()
        {
            LevelId = string.Empty;
            MaterialId = string.Empty;
            Version = 0;
            InternalName = string.Empty;
            ConnectedElementIds = new List<Reference>();
            Components = new Dictionary<RevitObject, Reference>();
            CreatedObjectsRefs = new List<Reference>();
            Parameters = new Dictionary<string, object>();
            ApprovalStatus = ADVANCEEXCHANGEMODELLib16.eApprovalStatus.eNONE;
        }

        /// <summary>
        /// Turns a comma-separated list of exchange ids into Revit references through the storage
        /// table. Null or empty input gives an empty list. Items that are not integers, and ids
        /// with no stored reference, are skipped, and one id may yield several references. Example:
        /// "12,x,15" looks up 12 and 15 only.
        /// </summary>
        private List<Reference> GetReferences(string createObjects)
        {
            List<Reference> referencesOut = new List<Reference>();

            if (string.IsNullOrEmpty(createObjects))
            {
                return referencesOut;
            }

            foreach (var item in createObjects.Split(','))
            {
                int id = -1;
                if (int.TryParse(item, out id))
                {
                    List<Reference> res = StorageTableUtils.GetReferences(id);
                    if (res.Count > 0)
                    {
                        referencesOut.AddRange(res);
                    }
                }
            }
            return referencesOut;
        }

        /// <summary>
        /// Builds the id list for the CreatedObjects parameter. The model object under each
        /// component's stored id is tried first; otherwise the component exports itself. The id is
        /// then stored against the reference so later lookups find it. Components yielding no
        /// object are left out: ids 12 and 15 give "12,15", and none gives an empty string.
        /// </summary>
        private string GetCreatedObjects(ADVANCEEXCHANGEMODELLib16.GREXModel model)
        {
            List<int> objectIds = new List<int>();
            foreach (KeyValuePair<RevitObject, Reference> keyVal in Components)
            {
                // A component the model already holds under its stored id (exported as an element of its own) is
                // listed, not exported twice.
                ADVANCEEXCHANGEMODELLib16.IGREXObject grexObject = model.GetObjectFromId(StorageTableUtils.GetValue(keyVal.Value)) as ADVANCEEXCHANGEMODELLib16.IGREXObject ?? keyVal.Key.GetGTCObject(model);
                if (grexObject != null)
                {
                    StorageTableUtils.SetGTCId(keyVal.Value, grexObject, model);
                    objectIds.Add(grexObject.ID);
                }
            }
            return string.Join(",", objectIds);
        }

        /// <summary>
        /// Reads the joint's rule name, parameters and approval status, the references of the objects it links and
        /// of the objects it created (those already imported), and the point taken on its created objects. The
        /// "CreatedObjects" parameter lists the created objects and is not one of the rule's parameters.
        /// </summary>
        public override bool SetFromGTC(ADVANCEEXCHANGEMODELLib16.IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);

            // base.SetFromGTC runs before this check, so inherited fields are filled even when the
            // object is not a joint and false is returned.
            var joint = grexObject as ADVANCEEXCHANGEMODELLib16.IGREXJoint2;
            if (joint == null)
            {
                return false;
            }
            InternalName = joint.InternalName ?? string.Empty;
            ApprovalStatus = joint.ApprovalStatus;
            for (int i = 0; i < joint.NbOfParameters; i++)
            {
                string name = joint.get_ParameterName(i);
                // Skipping it keeps the id list out of Parameters, so the next export does not
                // write it back as a rule parameter.
                if (name != CreatedObjectsParameter)
                {
                    Parameters[name] = joint.get_Parameter(name);
                }
            }

            // Links become an id string that GetReferences parses again, so linked and created
            // objects are resolved the same way; links that are not exchange objects are dropped.
            List<int> linkIds = new List<int>();
            for (int i = 0; i < joint.NbOfLinks; i++)
            {
                var link = joint.get_Link(i) as ADVANCEEXCHANGEMODELLib16.IGREXObject;
                if (link != null)
                {
                    linkIds.Add(link.ID);
                }
            }
            ConnectedElementIds = GetReferences(string.Join(",", linkIds));
            CreatedObjectsRefs = GetReferences(joint.get_StringParameter(CreatedObjectsParameter));
            // Picks up the point the importer recorded for this joint's id, which CreateToRevit
            // later uses as the driver point.
            CheckPointFromCreatedObjects(grexObject);
            return true;
        }

        private const string CreatedObjectsParameter = "CreatedObjects";

        /// <summary>
        /// The joint with its rule name, approval status and parameters (integers and doubles as such, anything else
        /// as text), linked to the exchange objects of the elements it joins, which the model must already hold. Its
        /// created objects are exported with it, in the order SetFromRevit ranked them, and their ids are listed in
        /// the "CreatedObjects" parameter, as SetFromGTC reads them back.
        /// </summary>
        public override ADVANCEEXCHANGEMODELLib16.IGREXObject GetGTCObject(ADVANCEEXCHANGEMODELLib16.GREXModel model)
        {
            var joint = new ADVANCEEXCHANGEMODELLib16.GREXJointClass();
            joint.InternalName = InternalName;
            joint.ApprovalStatus = ApprovalStatus;
            foreach (KeyValuePair<string, object> parameter in Parameters)
            {
                // The type tests run in order, so only exact int and double values keep their
                // type; a float such as 2.5f, or a long, is written as invariant text, e.g. "2.5",
                // never with a culture's decimal comma.
                if (parameter.Value is int)
                    joint.put_IntParameter(parameter.Key, (int)parameter.Value);
                else if (parameter.Value is double)
                    joint.put_DoubleParameter(parameter.Key, (double)parameter.Value);
                else
                    joint.put_StringParameter(parameter.Key, Convert.ToString(parameter.Value, System.Globalization.CultureInfo.InvariantCulture));
            }
            foreach (ADVANCEEXCHANGEMODELLib16.IGREXMember link in ConnectedElementIds.GetConnectedMembers(model))
            {
                joint.AddLink(link);
            }
            // The created objects are resolved or exported here, before the joint itself is added
            // to the model.
            joint.put_StringParameter(CreatedObjectsParameter, GetCreatedObjects(model));
            model.AddObject(joint);
            return joint;
        }

        /// <summary>
        /// Reads the rule name, version and parameters from the Advance Steel construction object
        /// behind the reference, and the approval status from the connection handler's approval
        /// type. Returns true even when the reference holds no rule joint, leaving the defaults in
        /// place.
        /// </summary>
        public override bool SetFromRevit(Document doc, Reference reference)
        {

            base.SetFromRevit(doc, reference);

            using (FabricationTransaction trans = new FabricationTransaction(doc, true, BIMConnectResManager.GetString("R191")))
            {
                // Only a UserAutoConstructionObject is read; any other steel object leaves
                // version, parameters, links and components untouched.
                FilerObject filerObject = SteelUtils.GetFilerObject(doc, reference);
                if (filerObject != null && filerObject is UserAutoConstructionObject)
                {
                    UserAutoConstructionObject userAutoConstructionObject = filerObject as UserAutoConstructionObject;
                    // Save writes the object's state to a filer, from which the version and named
                    // items are read; CreateToRevit rebuilds the same layout with WriteVersion and
                    // WriteItem.
                    IFiler filer = userAutoConstructionObject.Save();
                    Version = filer.ReadVersion();
                    Parameters = filer.GetItems();
                    InternalName = userAutoConstructionObject.NewRuleTypeRunName;
                    // Each driver that opens and has a Revit reference becomes a connected
                    // element; the others are dropped without error.
                    foreach (ObjectId objectId in userAutoConstructionObject.Drivers)
                    {
                        FilerObject driver = DatabaseManager.Open(objectId);
                        if (driver != null)
                        {
                            Reference r = SteelElementProperties.GetReference(doc, driver.GetUniqueId());
                            if (r != null)
                            {
                                ConnectedElementIds.Add(r);
                            }
                        }
                    }
                    // Created objects are ranked by the evaluator's priority before being wrapped,
                    // so Components is filled in dequeue order rather than in creation order.
                    PriorityQueue<double, Reference> queue = new PriorityQueue<double, Reference>();
                    ReferenceEvaluator evaluator = new ReferenceEvaluator(doc);
                    foreach (FilerObject createdObject in userAutoConstructionObject.CreatedObjects)
                    {
                        if (createdObject == null)
                            continue;
                        Reference reference1 = SteelElementProperties.GetReference(doc, createdObject.GetUniqueId());
                        if (reference1 != null)
                        {
                            queue.Enqueue(reference1, evaluator);
                        }
                    }
                    while (queue.HasItems)
                    {
                        Reference reference1 = queue.Dequeue();
                        // References the factory cannot wrap are not added to Components.
                        RevitObject component = RevitFactoryObject.GetObject(doc, reference1);
                        if (component != null)
                            Components.Add(component, reference1);
                    }
                }
            }

            var ele = doc.GetElement(reference);
            if (ele != null && ele is StructuralConnectionHandler)
            {
                StructuralConnectionHandler structuralConnection = ele as StructuralConnectionHandler;
                var typeId = structuralConnection.GetTypeId();
                var sType = doc.GetElement(typeId) as StructuralConnectionHandlerType;

                // The approval type's name becomes an enum member by prefixing "e", the reverse of
                // SetApprovalStatus: a type named ForIFCExport parses to eForIFCExport. A name
                // with no matching member throws inside the try and leaves ApprovalStatus
                // unchanged.
                var eleApproval = RevitLinkUtils.GetElement(structuralConnection.ApprovalTypeId, doc);
                if (eleApproval != null)
                {
                    try
                    {
                        ApprovalStatus = (ADVANCEEXCHANGEMODELLib16.eApprovalStatus)Enum.Parse(typeof(ADVANCEEXCHANGEMODELLib16.eApprovalStatus), "e" + eleApproval.Name);
                    }
                    catch (Exception)
                    {
                    }                    
                }
            }
            return true;

        }

        /// <summary>
        /// Writes version and parameters into a new filer, creates the construction object on the
        /// connected elements' drivers, attaches created objects, then creates the
        /// StructuralConnectionHandler for it. Returns null with nothing committed when no elements
        /// are connected, a driver repeats, or the handler cannot be created.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            if (ConnectedElementIds.Count < 1)
            {
                return null;
            }

            StructuralConnectionHandler conn = null;

            Document doc = RevitLinkUtils.getActiveDocument(app);

            // The filer mirrors what Save produced in SetFromRevit: the version first, then one
            // item per parameter.
            IFiler filer = new Filer();
            filer.WriteVersion(Version);
            foreach (var param in Parameters)
            {
                filer.WriteItem(param.Value, param.Key);
            }
            
            // Regenerate brings the document up to date before fabrication data is added for the
            // drivers.
            doc.Regenerate();
            using (var fabricationTrans = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("R192"), true))
            { 
                List<Tuple<FilerObject, Point3d>> driversForRuleJoint = null;
                // A repeated driver makes this fail; the transaction is cancelled and null
                // returned.
                if (!AddFabricationForInputDrivers(doc, out driversForRuleJoint))
                {
                    fabricationTrans.CancelTransaction();
                    return conn;
                }

                UserAutoConstructionObject userAutoConstructionObject = new UserAutoConstructionObject(InternalName, driversForRuleJoint, filer);
                userAutoConstructionObject.WriteToDb();
                List<CreatedObjectInformation> createdObjectInformation = GetCreatedObjectsInfo(doc); //Create must be before connection created
                if (createdObjectInformation.Count > 0)
                    userAutoConstructionObject.SetCreatedObjects(createdObjectInformation, false);
                userAutoConstructionObject.Role = JointTransferID;
                userAutoConstructionObject.Update();

                // The handler type is found or created by rule name, and the handler is tied to
                // the construction object through its unique id.
                var conType = RevitLinkUtils.GetOrCreateDefaultType(app, InternalName);
                conn = StructuralConnectionHandler.Create(doc, GetConnectedElementIds(doc), conType.Id, userAutoConstructionObject.GetUniqueId().ToString());
                if (conn == null)
                {
                    fabricationTrans.CancelTransaction();
                    return conn;
                }
                SteelElementProperties.AddToElement(conn, userAutoConstructionObject.GetUniqueId(), true);
                // A joint on a single element marks end index 0 of that element.
                if (ConnectedElementIds.Count == 1)
                {
                    conn.SingleElementEndIndex = 0;
                }
                SetApprovalStatus(doc, ref conn, ApprovalStatus);
                
                //OverrideTypeParams ensures that overriding the joint type will get it to use it's current type parameters.
                //Since this could have been changed since the it was created, this will always update the joint with
                //whatever the current parameter values are.
                conn.OverrideTypeParams = true;
                fabricationTrans.Commit();
            }
            return conn;
        }

        /// <summary>
        /// Pairs each driver's filer object with one shared point: the importer's point when
        /// present, else GetCenterPoint of the drivers. Returns false at the first driver that
        /// appears twice, leaving inputDrivers partly filled; the caller then cancels its
        /// transaction.
        /// </summary>
        private bool AddFabricationForInputDrivers(Document doc, out List<Tuple<FilerObject, Point3d>> inputDrivers)
        {
            inputDrivers = new List<Tuple<FilerObject, Point3d>>();
            var driversToCreate = SteelUtils.AddFabricationInformationForRevitElements(doc, ConnectedElementIds);
            Point3d centerPoint = null;
            if (_pointOnCreatedObjects != null)
            {
                centerPoint = _pointOnCreatedObjects;
            }
            else
            {
                centerPoint = GetCenterPoint(driversToCreate);
            }
            
            foreach (var item in driversToCreate)
            {
                if (!inputDrivers.Select(x => x.Item1).Contains(item))
                {
                    inputDrivers.Add(new Tuple<FilerObject, Point3d>(item, centerPoint));
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// References no longer in the document are skipped, so the list may be shorter than
        /// ConnectedElementIds.
        /// </summary>
        private IList<ElementId> GetConnectedElementIds(Document doc)
        {
            IList<ElementId> listOut = new List<ElementId>();
            foreach (var item in ConnectedElementIds)
            {
                var ele = doc.GetElement(item);
                if (ele != null)
                {
                    listOut.Add(ele.Id);
                }
            }
            return listOut;
        }

        /// <summary>
        /// Each created reference that still resolves to a steel filer object is described with an
        /// empty attribute list; only construction elements carry their Role as transfer id, while
        /// other objects keep the default.
        /// </summary>
        private List<CreatedObjectInformation> GetCreatedObjectsInfo(Document doc)
        {
            List<CreatedObjectInformation> coiList = new List<CreatedObjectInformation>();
            foreach (Reference item in CreatedObjectsRefs)
            {
                var fo = SteelUtils.GetFilerObject(doc, item);
                if (fo != null)
                {
                    CreatedObjectInformation coi = new CreatedObjectInformation();
                    coi.CreatedObject = fo;
                    coi.Attributes = new List<eObjectsAttribute>();
                    // The transfer ID of the child
                    if (fo is ConstructionElement)
                    {
                        coi.JointTransferId = (fo as ConstructionElement).Role;
                    }
                    coiList.Add(coi);
                }
            }
            return coiList;
        }

        #region Synch                               
        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Joint; }
        }

        /// <summary>
        /// eNONE, or a value past eForIFCExport in enum order, clears the approval type. Otherwise
        /// the enum name with its leading 'e' characters trimmed names the type. When
        /// IsValidApprovalTypeName accepts that name a new type is created; else an existing type
        /// with that name, ignoring case, is used. With no match the connection keeps its type.
        /// </summary>
        public static void SetApprovalStatus(Document doc, ref StructuralConnectionHandler connection ,ADVANCEEXCHANGEMODELLib16.eApprovalStatus approvalStatus)
        {
            if (doc == null || connection == null)
            {
                return;
            }
            if (approvalStatus == ADVANCEEXCHANGEMODELLib16.eApprovalStatus.eNONE || approvalStatus > ADVANCEEXCHANGEMODELLib16.eApprovalStatus.eForIFCExport)
            {
                connection.ApprovalTypeId = ElementId.InvalidElementId; // Set to NONE
                return;
            }
            var changeTo = Enum.GetName(typeof(ADVANCEEXCHANGEMODELLib16.eApprovalStatus), approvalStatus).TrimStart(new char[]{ 'e' });
            if (StructuralConnectionApprovalType.IsValidApprovalTypeName(doc,changeTo))
            {
                //Create new
                var newApproval = StructuralConnectionApprovalType.Create(doc, changeTo);
                if (newApproval != null && newApproval is StructuralConnectionApprovalType)
                {
                    connection.ApprovalTypeId = newApproval.Id;
                }
            }
            else
            {
                //Use existing
                ICollection<ElementId> approvalTypes;
                StructuralConnectionApprovalType.GetAllStructuralConnectionApprovalTypes(doc, out approvalTypes);
                foreach (var typeId in approvalTypes)
                {
                    var approvalType = doc.GetElement(typeId) as StructuralConnectionApprovalType;
                    if (approvalType != null && String.Compare(approvalType.Name, changeTo, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        connection.ApprovalTypeId = approvalType.Id;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the point the importer mapped to this joint's exchange id; with no map or no
        /// entry, the field keeps its value.
        /// </summary>
        private void CheckPointFromCreatedObjects(ADVANCEEXCHANGEMODELLib16.IGREXObject grexObject)
        {
            if (BIMConnectImporter.PointsOnCreatedObjectsMap != null &&
               BIMConnectImporter.PointsOnCreatedObjectsMap.ContainsKey(grexObject.ID))
            {
                _pointOnCreatedObjects = BIMConnectImporter.PointsOnCreatedObjectsMap[grexObject.ID];
            }
        }

        /// <summary>
        /// Finds the point given to every driver. Two or more drivers that are all beams use the
        /// first two beams; a single beam, or any driver that is not a beam, falls through to the
        /// mean of the drivers' geometry points.
        /// </summary>
        private static Point3d GetCenterPoint(List<FilerObject> drivers)
        {
            Point3d centerPoint = new Point3d();
            if (drivers.All(x=>x is Beam) && drivers.Count>1)
            {
                Beam element1 = drivers[0] as Beam;
                Beam element2 = drivers[1] as Beam;
                Matrix3d cs;
                Beam.eEnd refEnd;
                // The cut coordinate system of the second beam against the first gives the origin
                // and the normal used to build the projection plane.
                SteelUtils.GetCutOuterCS(element2, element1, -1, out cs, out refEnd, true, true);
                Vector3d plainNormal = cs.GetZ();
                Point3d origin = cs.GetOrigin();
                //Find the centerline of brace
                Point3d beamStart = element1.PhysCSStart.GetOrigin();
                Point3d beamEnd = element1.PhysCSEnd.GetOrigin();
                Vector3d direction = beamStart.Subtract(beamEnd);
                // Both beam axes are projected along secondDirection onto the plane through the
                // cut origin normal to it, so a meeting point can be found even when the axes are
                // skew in 3D.
                Vector3d secondDirection = plainNormal.CrossProduct(direction);
                Plane plane = new Plane(origin, secondDirection);
                Curve3d firstCurve = new Line3d(element1.PhysCSStart.GetOrigin(), element1.PhysCSEnd.GetOrigin());
                Curve3d secondCurve = new Line3d(element2.PhysCSStart.GetOrigin(), element2.PhysCSEnd.GetOrigin());
                Curve3d firstRes = firstCurve.Project(plane, secondDirection);
                secondCurve = secondCurve.Project(plane, secondDirection);


                Point3d[] points;

                // Check if curves intersect
                if (firstRes.IntersectWith(secondCurve, out points, new Tol(1e-06, 1e-06)))
                {
                    if (points.Length > 0)
                    {
                        centerPoint = points.FirstOrDefault();
                    }
                }
                else
                {
                    // Take the distance between second points and assume that intersection is the midle of this line
                    var points1 = new List<Point3d>();
                    points1.Add(element1.PhysCSStart.GetOrigin());
                    points1.Add(element1.PhysCSEnd.GetOrigin());
                    points1.Add(element2.PhysCSStart.GetOrigin());
                    points1.Add(element2.PhysCSEnd.GetOrigin());
                    // After sorting with an IPoint3dComparer built from the first beam's start
                    // system, the inner points at indices 1 and 2 bound the gap and their midpoint
                    // is used. Example: (2,0,0) and (5,0,0) give (2,0,0) + 0.5·(3,0,0) =
                    // (3.5,0,0).
                    points1.Sort(new IPoint3dComparer(element1.PhysCSStart.GetX()));
                    var steperV = points1[2].Subtract(points1[1]);
                    centerPoint = points1[1].Add(steperV * 0.5);
                }
            }
            else
            {
                var allPoints = new List<Point3d>();
                // finding the center of given points of all drivers
                foreach (var driver in drivers)
                {
                    if (driver is Plate)
                    {
                        // A plate contributes its outer contour vertices, or only its balance
                        // point when the contour is not valid.
                        var platePoly = (driver as Plate).GetOuterContour(new Matrix3d());
                        if (platePoly.IsValid)
                        {
                            allPoints.AddRange(platePoly.Vertices);
                        }
                        else
                        {
                            Point3d center = new Point3d();
                            double area = 0;
                            (driver as Plate).GetBalancepoint(ref center, ref area);
                            allPoints.Add(center);
                        }
                    }
                    else if(driver is Beam)
                    {
                        // A beam contributes the polyline vertices of its system line; drivers of
                        // other kinds add nothing.
                        Curve3d systemline = null;
                        (driver as Beam).GetSystemlineCurve(ref systemline,true,true);
                        if (systemline != null)
                        {
                            Polyline3d polyline = systemline.GetPolyline3d();
                            if (polyline != null)
                            {
                                allPoints.AddRange(polyline.Vertices);
                            }
                        }
                    }
                }
                centerPoint = GetCenter(allPoints);
            }
            return centerPoint;
        }

        /// <summary>
        /// Averages the points coordinate by coordinate: (0,0,0), (4,0,0) and (2,6,0) give (2,2,0).
        /// An empty list divides 0 by 0, so every coordinate is NaN.
        /// </summary>
        static Point3d GetCenter(List<Point3d> points)
        {
            double x = 0;
            double y = 0;
            double z = 0;
            foreach (var p in points)
            {
                x += p.x;
                y += p.y;
                z += p.z;
            }
            return new Point3d(x / points.Count, y / points.Count, z / points.Count);
        } 
        #endregion Synch
    }
}
