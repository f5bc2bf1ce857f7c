/*
 * Static helpers that connect the active Revit session with the Advance Steel exchange model (the
 * GREX objects). The session is stored in App by InitApplication, and most document-reading
 * helpers read that property, so InitApplication must run before them. The geometry helpers turn
 * Revit curve arrays into deduplicated point lists with a plane normal and per-point bulge values,
 * and derive midpoints, rotations and extremity points. The exchange helpers build family
 * descriptors from sections, map joints to the objects they created, copy project information in
 * both directions and sort grid axes. A few members use reflection to reach settings and task
 * managers in other loaded assemblies, and these swallow any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

using ADVANCEEXCHANGEMODELLib16;
using BIMConnect.Objects;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.FamilyMapping.Mapping;

using BIMConnect.Addin.Utils;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;


namespace BIMConnect.Utils
{
    public static class RevitLinkUtils
    {
        #region Constants
        /// <summary>
        /// Name of the shared-parameter group that CreateSharedParameter looks up in the shared
        /// parameters file and creates there when it is absent.
        /// </summary>
        public const string GTC_GROUP = "IdGtcGroup";
        #endregion

        /// <summary>
        /// Gets the current Revit application.
        /// </summary>
        public static UIApplication App { get; private set; }

        /// <summary>
        /// Static cache for splash-screen bitmaps. GetNextImage fills it once, on the first call
        /// that finds it empty, and later calls reuse it because nothing shown here clears it.
        /// </summary>
        private static List<Bitmap> _bitmaps = new List<Bitmap>();

        #region Public properties
        /// <summary>
        /// Read by CanExportSolid, which can report an element as exportable only while this equals
        /// kSMLX.
        /// </summary>
        public static BIMConnect.Objects.ImportExportFormat FileFormat { get; set; }

        #endregion

        #region Conversion between AS and Revit types (unit type)
        public static Autodesk.Revit.ApplicationServices.LanguageType Language { get; set; }

        #endregion

        #region Revit specific methods

        /// <summary>
        /// Extension on UIApplication that returns null, rather than throwing, when no document is
        /// open in the UI, so every caller has to check the result.
        /// </summary>
        public static Document getActiveDocument(this Autodesk.Revit.UI.UIApplication app)
        {
            UIDocument ui_doc = app.ActiveUIDocument;
            if (ui_doc != null) return ui_doc.Document;
            return null;
        }
        #endregion

        /// <summary>
        /// Returns a length factor for the active document: 25.4 for any feet or inch display unit
        /// and 1 otherwise. For example, a project shown in feet and fractional inches yields 25.4.
        /// </summary>
        public static double GetScale()
        {
            // This value of 1 is also the result when the document has no units object.
            double dScale = 1;
            // Reads App directly, so InitApplication must already have run and a UI document must
            // be active, or this line throws.
            Document doc = App.ActiveUIDocument.Document;
            Units units = doc.GetUnits();
            if (units != null)
            {
                FormatOptions formOpt = units.GetFormatOptions(UnitType.UT_Length);
                DisplayUnitType unit = formOpt.DisplayUnits;
                // Only these four imperial display units switch the factor; metric and any other
                // unit leave it at 1.
                if (unit == DisplayUnitType.DUT_DECIMAL_FEET ||
                    unit == DisplayUnitType.DUT_DECIMAL_INCHES ||
                    unit == DisplayUnitType.DUT_FRACTIONAL_INCHES ||
                    unit == DisplayUnitType.DUT_FEET_FRACTIONAL_INCHES)
                {
                    dScale = 25.4;
                }
            }
            return dScale;
        }

        /// <summary>
        /// Points Revit at a shared parameters file, binds the definitions named in the local list
        /// to a set of structural categories, and then restores the user's own shared parameters
        /// file path.
        /// </summary>
        public static void CreateSharedParameter()
        {
            Autodesk.Revit.DB.Document doc = getActiveDocument(App);
            // Both variables capture the same path. tmpFilename is tested and may be replaced,
            // while oldSharedParameterFileName is kept so it can be restored on every exit path.
            string tmpFilename = App.Application.SharedParametersFilename;
            string sGroupName = GTC_GROUP;
            string oldSharedParameterFileName = App.Application.SharedParametersFilename;
            try
            {
                // The current file is kept only if it is set, its path contains the marker text
                // and it exists on disk. If any of these checks fails, the file beside the add-in
                // assembly is used instead.
                if (string.IsNullOrEmpty(tmpFilename) ||
                    !tmpFilename.Contains("bimconnect_params") ||
                    !File.Exists(tmpFilename))
                {
                    // The replacement file is placed in the folder that contains the executing
                    // add-in assembly, under the name given by the hardcoded constant.
                    var exPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    string path = exPath + @"\" + HardcodedValues.BIMCONNECT_PARAMS_FILE;
                    if (!File.Exists(path))
                    {
                        // An empty file is written only when none exists at that path, so an
                        // existing file and its definitions are never overwritten.
                        StreamWriter file = new StreamWriter(path);
                        file.Flush();
                        file.Close();
                    }
                    App.Application.SharedParametersFilename = path;
                }
            }
            catch (Exception ex) { }

            // If Revit cannot open the file, the previous path is put back and the method returns
            // without changing the document.
            DefinitionFile myDefFile = App.Application.OpenSharedParameterFile();
            if (myDefFile == null)
            {
                App.Application.SharedParametersFilename = oldSharedParameterFileName;
                return;
            }

            Transaction transaction = null;
            try
            {
                // A transaction is started only when the document is neither already modifiable
                // nor read-only. If the caller already holds an open transaction, that one is
                // reused, and the Commit or RollBack below applies only to a transaction started
                // here.
                if (!doc.IsModifiable && !doc.IsReadOnly)
                {
                    transaction = new Transaction(doc, "Create shared parameter");
                    transaction.Start();
                }

                // Gets the group, creating it when missing, so repeated calls reuse one group
                // instead of adding another.
                DefinitionGroup myDefGroup = myDefFile.Groups.get_Item(sGroupName);
                if (myDefGroup == null)
                    myDefGroup = myDefFile.Groups.Create(sGroupName);

                List<string> listSharedParamsString = new List<string>();
                List<Definition> listSharedParam = new List<Definition>();
                // Each name is looked up first and reused when present. A missing name becomes an
                // integer definition that is hidden and not user-modifiable, so repeated runs do
                // not create duplicates.
                foreach (string str in listSharedParamsString)
                {
                    Definition param = myDefGroup.Definitions.get_Item(str);
                    if (param == null)
                    {
                        ExternalDefinitionCreationOptions options = new ExternalDefinitionCreationOptions(str, ParameterType.Integer);
                        options.UserModifiable = false;
                        options.Visible = false;
                        param = myDefGroup.Definitions.Create(options);
                    }
                    listSharedParam.Add(param);

                }
                List<BuiltInCategory> builtInCategories = GetBuiltInCategories();

                List<CategorySet> sets = new List<CategorySet>();
                // One category set is built per definition, at the same index as listSharedParam,
                // so the binding loop below pairs definition i with set i.
                for (int index = 0; index < listSharedParamsString.Count; index++)
                {
                    var catSet = CreateNewCategory(App, builtInCategories);
                    sets.Add(catSet);
                }

                Autodesk.Revit.DB.BindingMap doctBindingMap = doc.ParameterBindings;
                for (int index = 0; index < sets.Count; index++)
                {
                    InstanceBinding instBinding = App.Application.Create.NewInstanceBinding(sets[index]);
                    // Each definition is bound per instance to its category set and shown under
                    // the Identity Data parameter group.
                    doctBindingMap.Insert(listSharedParam[index], instBinding, BuiltInParameterGroup.PG_IDENTITY_DATA);
                }
                // The user's original shared parameter file is restored here and on failure.
                App.Application.SharedParametersFilename = oldSharedParameterFileName;
                // Committed only when this method started the transaction, and only after the
                // original file path has been restored.
                if (transaction != null)
                    transaction.Commit();
            }
            catch (Exception ex)
            {
                // On any failure the user's path is restored first; the rollback happens only for
                // a transaction this method started.
                App.Application.SharedParametersFilename = oldSharedParameterFileName;
                if (transaction != null)
                    if (transaction.HasStarted())
                    {
                        transaction.RollBack();
                        transaction.Dispose();
                    }
            }
        }

        /// <summary>
        /// Categories that receive the shared parameters; CreateNewCategory turns this list into a
        /// CategorySet of the active document.
        /// </summary>
        public static List<BuiltInCategory> GetBuiltInCategories()
        {
            return new List<BuiltInCategory> {
                               BuiltInCategory.OST_StructuralFramingSystem,
                               BuiltInCategory.OST_Walls,
                               BuiltInCategory.OST_Columns,
                               BuiltInCategory.OST_StructuralFraming,
                               BuiltInCategory.OST_StructuralColumns,
                               BuiltInCategory.OST_StructuralFoundation,
                               BuiltInCategory.OST_Floors,
                               BuiltInCategory.OST_StructConnections,
                               BuiltInCategory.OST_StructConnectionPlates,
                               BuiltInCategory.OST_Grids,
                               BuiltInCategory.OST_GenericModel
                           };
        }
        /// <summary>
        /// Creates a new category.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="builtInCategories"></param>
        /// <returns></returns>
        public static CategorySet CreateNewCategory(UIApplication app, List<BuiltInCategory> builtInCategories)
        {
            // Builds a CategorySet from the listed built-in categories plus every subcategory of
            // the structural frame category, reading categories from app's active UI document.
            CategorySet catsSet = app.Application.Create.NewCategorySet();

            Category cat = null;
            foreach (BuiltInCategory builtInCategory in builtInCategories)
            {
                // Each lookup is guarded separately, so a category that is missing or throws is
                // skipped without stopping the rest.
                try
                {
                    cat = app.ActiveUIDocument.Document.Settings.Categories.get_Item(builtInCategory);
                    if (cat != null)
                    {
                        catsSet.Insert(cat);
                    }
                }
                catch (Exception ex)
                {
                }
            }

            try
            {
                // If the frame category is absent, its SubCategories access throws. The exception
                // is swallowed and the set is returned with only what was already inserted.
                cat = app.ActiveUIDocument.Document.Settings.Categories.get_Item(BuiltInCategory.OST_Frame);
                foreach (Category subcat in cat.SubCategories)
                {
                    catsSet.Insert(subcat);
                }
            }
            catch (Exception ex)
            {

            }
            return catsSet;
        }

        #region Curves
        /// <summary>
        /// Returns an arc through pointOnArc when that point is given, or a bound line between the
        /// two end points when it is null. A missing end point, or any exception from Revit's
        /// factory methods, gives null.
        /// </summary>
        public static Curve CreateCurve(XYZ endPoint1, XYZ endPoint2, XYZ pointOnArc)
        {
            try
            {
                if (endPoint1 != null && endPoint2 != null)
                {
                    if (pointOnArc != null)
                    {
                        // arc
                        return Arc.Create(endPoint1, endPoint2, pointOnArc);
                    }
                    return Line.CreateBound(endPoint1, endPoint2);
                }
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Tessellates a Curve or an Edge into points; any other geometry object gives an empty
        /// list.
        /// </summary>
        public static List<XYZ> GetIListXYZFromGeometryObject(GeometryObject geomObj)
        {
            List<XYZ> list = new List<XYZ>();
            if (geomObj is Curve)
            {
                Curve curve = (Curve)geomObj;
                list.AddRange(curve.Tessellate());
            }
            else if (geomObj is Edge)
            {
                Edge edge = (Edge)geomObj;
                list.AddRange(edge.Tessellate());
            }
            return list;
        }

        /// <summary>
        /// Returns the curves of a frame instance. With no analytical model the result is an empty
        /// CurveArray; otherwise it holds either the swept profile curves or the analytical active
        /// curves.
        /// </summary>
        public static CurveArray GetCurvesFromFrame(FamilyInstance famInstance)
        {
            CurveArray a = new CurveArray();
            Autodesk.Revit.DB.Structure.AnalyticalModel model = famInstance.GetAnalyticalModel();
            bool failSweept = true;
            if (model != null)
            {
                try
                {
                    // The swept profile's curves are returned when it can be read; without one, or
                    // when reading it throws, the analytical active curves are returned.
                    if (famInstance.HasSweptProfile())
                    {
                        SweptProfile rSweptProfile2 = famInstance.GetSweptProfile();
                        if (rSweptProfile2 != null)
                        {
                            Profile temp = rSweptProfile2.GetSweptProfile();
                            if (temp != null)
                            {
                                // The result is replaced by the profile's own curve array rather
                                // than having curves appended to it.
                                a = temp.Curves;
                                failSweept = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    failSweept = true;
                }
                if (failSweept)
                {
                    // Fallback path: the analytical model's active curves are appended one by one
                    // to the array.
                    IList<Curve> curves = model.GetCurves(AnalyticalCurveType.ActiveCurves);
                    for (int i = 0; i < curves.Count; i++)
                    {
                        a.Append(curves[i]);
                    }
                }
                return a;
            }
            return a;
        }
        #endregion

        #region Geometic Utils

        /// <summary>
        ///   Get the element from its id.
        /// </summary>
        public static Element GetElement(ElementId id, Document doc)
        {
            Element element = null;
            // Returns null without a lookup for a null document or id, or for non-positive ids
            // such as ElementId.InvalidElementId (-1).
            if (doc != null && id != null && id.IntegerValue > 0)
            {
                element = doc.GetElement(id);
            }
            return element;
        }

        /// <summary>
        ///   Same as the comparison operator == for doubles.
        /// </summary>
        public static bool ISEQUAL(double df1, double df2, double EPS = 1e-9)
        {
            // Squares the difference, so with the default EPS of 1e-9 the effective tolerance on
            // |df1 - df2| is about 3.16e-5. Example: 1.00001 against 1 gives 1e-10, which counts
            // as equal; 1.0001 against 1 gives 1e-8, which does not.
            return ((df1 - df2) * (df1 - df2) < EPS);
        }

        /// <summary>
        /// Same as the comparison operator < for doubles.
        /// </summary>
        public static bool ISSMALLER(double df1, double df2, double EPS = 1e-9)
        {
            // True only when df1 is below df2 by more than a margin of EPS * (1 + |df2|). Example:
            // with df2 = 1000 and EPS = 1e-9, df1 must be under 1000 - about 1.0e-6.
            return (df1 < df2 - (EPS + EPS * Math.Abs(df2)));
        }

        /// <summary>
        /// Return the parameter based on the name.
        /// </summary>
        public static Parameter ParameterByName(this Element element, string name)
        {
            // A null element or an empty name returns null without a lookup; otherwise
            // LookupParameter decides, and it may also give null.
            if (element == null || string.IsNullOrEmpty(name)) { return null; }
            return element.LookupParameter(name);
        }

        public static XYZ GetMidPoint(XYZ first, XYZ second)
        {
            // Component-wise average of the two points, with no null checks.
            return new XYZ((first.X + second.X) / 2, (first.Y + second.Y) / 2, (first.Z + second.Z) / 2);
        }
        #endregion

        #region Application Utils rollers
        /// <summary>
        /// Must be called at the start of a command, because App set here is read by the unit,
        /// parameter, project-info and category helpers. Returns Cancelled when background tasks
        /// are still running, unless the caller asks to ignore them.
        /// </summary>
        public static Result InitApplication(UIApplication app, bool ignoreTasksInProgress = false)
        {
            RevitLinkUtils.App = app;
            // Each initialisation starts from an empty family-mapping cache.
            FamilyMappingUtils.Instance.Clear();
            if (!ignoreTasksInProgress)
            {
                var doc = getActiveDocument(app);
                // When the check is not skipped and any task is in progress for the active
                // document, a warning is posted to that document and Cancelled is returned before
                // anything else runs.
                if (TransactionManager.IsAnyTaskInProgress(getActiveDocument(app)))
                {
                    RevitWarnings.PostWarning(RevitWarnings.BackgroundCalculationsInProgress, doc);
                    return Result.Cancelled;
                }
            }
            return Result.Succeeded;
        }
        /// <summary>
        ///   Get point s from curve array.
        /// </summary>
        public static void GetPointsFromCurveArray(CurveArray curveArray, ref System.Collections.ArrayList tabPoints)
        {
            // Collects the characteristic points of every curve through GetPointsFromCurve and
            // adds them through AddPointInTabNoDuplicates. Shared end points therefore appear
            // once: a closed rectangle of four lines gives four points, not eight.
            for (int i = 0; i < curveArray.Size; i++)
            {
                Curve curve = curveArray.get_Item(i);
                System.Collections.ArrayList currentTabPoints = new System.Collections.ArrayList();
                GetPointsFromCurve(curve, ref currentTabPoints);

                for (int j = 0; j < currentTabPoints.Count; j++)
                {
                    AddPointInTabNoDuplicates((XYZ)currentTabPoints[j], ref tabPoints);
                }
            }
        }
        /// <summary>
        ///   Get normal from a CurveArray.
        /// </summary>	
        public static void GetNormalFromCurvesArray(CurveArray curves, out XYZ vNormRevit)
        {
            // The normal starts as the zero vector. It is set from the first full circle found, or
            // else from a polyline built out of all the curves.
            vNormRevit = new XYZ();
            Polyline3d polyline = new Polyline3d();
            bool normalDefinedFromArc = false;
            for (int i = 0; i < curves.Size; i++)
            {
                Curve tempCurve = curves[i];

                if (tempCurve is Arc)
                {
                    // A full (unbound) circle supplies its own normal. Later curves are still
                    // walked, but the flag keeps the polyline normal from replacing this one.
                    if (!tempCurve.IsBound)
                    {
                        Arc arcRevit = (Arc)tempCurve;
                        vNormRevit = arcRevit.Normal;
                        normalDefinedFromArc = true;
                    }
                    else
                    {
                        Arc arcRevit = (Arc)tempCurve;
                        Autodesk.Revit.DB.XYZ rvtStartPoint = GetCurveEndPoint(arcRevit, 0);
                        Autodesk.Revit.DB.XYZ rvtEndPoint = GetCurveEndPoint(arcRevit, 1);
                        Autodesk.Revit.DB.XYZ rvtArcNormal = arcRevit.Normal;
                        Autodesk.Revit.DB.XYZ rvtArcCenter = arcRevit.Center;

                        Point3d ptStart = rvtStartPoint.ToPoint3d();
                        Point3d ptEnd = rvtEndPoint.ToPoint3d();
                        Vector3d vNorm = rvtArcNormal.ToVector3d();
                        Point3d ptCenter = rvtArcCenter.ToPoint3d();

                        Vector3d vCenterStart = ptStart.Subtract(ptCenter);
                        Vector3d vCenterEnd = ptEnd.Subtract(ptCenter);

                        // Signed sweep angle from the start radius to the end radius, measured
                        // about the arc normal.
                        double angle = vCenterStart.GetAngleTo(vCenterEnd, vNorm);

                        polyline.Append(ptStart);
                        // Adds three interior points at quarter steps of the sweep, giving five
                        // points per bound arc. Example: a semicircle with a sweep of pi adds
                        // points at 45, 90 and 135 degrees between its ends.
                        for (int j = 0; j < 4 - 1; j++)
                        {
                            vCenterStart = vCenterStart.RotateBy(angle / 4, vNorm);
                            Point3d ptTmp = new Point3d(ptCenter);
                            ptTmp.Add(vCenterStart);
                            polyline.Append(ptTmp);
                        }
                        polyline.Append(ptEnd);
                    }
                }
                else
                {
                    Autodesk.Revit.DB.XYZ rvtStartPoint = GetCurveEndPoint(tempCurve, 0);
                    Autodesk.Revit.DB.XYZ rvtEndPoint = GetCurveEndPoint(tempCurve, 1);
                    Point3d ptStart = rvtStartPoint.ToPoint3d();
                    Point3d ptEnd = rvtEndPoint.ToPoint3d();
                    // Non-arc curves append their end point before their start point; only the two
                    // end points are used, so a curved non-arc curve adds no interior samples.
                    polyline.Append(ptEnd);
                    polyline.Append(ptStart);
                }
            }

            if (!normalDefinedFromArc)
            {
                // The polyline normal is used only when no full circle set the normal above.
                vNormRevit = (polyline.Normal).ToXYZ();
            }
        }

        /// <summary>
        ///   Get normal from points.
        /// </summary>
        public static bool GetNormalFromPoints(System.Collections.ArrayList tabPoints,
                                               ref XYZ vNormal)        // [out]
        {
            // Needs at least three points. On failure vNormal keeps whatever value the caller
            // passed in.
            if (tabPoints.Count < 3)
                return false;

            Point3d ptFirst = ((XYZ)tabPoints[0]).ToPoint3d();
            // v1 stays fixed as the first segment. Each later segment, starting with points 1 to
            // 2, is tested against it, and the first non-parallel one defines the normal.
            Vector3d v1 = (((XYZ)tabPoints[1]).ToPoint3d()).Subtract(ptFirst);
            Vector3d vCross = null;
            for (int i = 1; i < tabPoints.Count - 1; i++)
            {
                Point3d pt1 = ((XYZ)tabPoints[i]).ToPoint3d();
                Vector3d v2 = (((XYZ)tabPoints[i + 1]).ToPoint3d()).Subtract(pt1);
                if (!v2.IsParallelTo(v1))
                {
                    // The unit cross product of the first segment and the first non-parallel
                    // segment; its sign follows the point order.
                    vCross = v1.CrossProduct(v2);
                    vCross.Normalize();
                    vNormal = new XYZ(vCross.x, vCross.y, vCross.z);
                    return true;
                }
            }
            // All points collinear: false is returned and vNormal is left unchanged.
            return false;
        }

        /// <summary>
        ///   Add a point if it is not equal to another one, comparison being based on a constant value.
        /// </summary>
        public static bool AddPointInTabNoDuplicates(XYZ point,               // in
                                                      ref System.Collections.ArrayList TabPoints) // in, out
        {
            for (int i = 0; i < TabPoints.Count; i++)
            {
                // Two points count as duplicates when their distance passes ISEQUAL against 0,
                // which means a distance below about 3.16e-5 in document units. The first match
                // stops the scan and the point is not added.
                if (ISEQUAL(((XYZ)TabPoints[i]).DistanceTo(point), 0.0))
                {
                    return false;
                }
            }
            TabPoints.Add(point);
            return true;
        }

        /// <summary>
        ///   Determines if length unit is metric.
        /// </summary>
        /// <returns>True if length units are in the metric</returns>
        public static bool IsLengthUnitMetric()
        {
            // Stays false when App, the active document or its units cannot be read, because the
            // exception is swallowed.
            bool IsMetric = false;

            try
            {
                FormatOptions formateOptions = getActiveDocument(App).GetUnits().GetFormatOptions(UnitType.UT_Length);
                // Only the listed display units count as metric, so every feet or inch unit, and
                // any unit not listed, gives false.
                IsMetric = (((formateOptions.DisplayUnits == DisplayUnitType.DUT_MILLIMETERS) || //MM
                             ((int)formateOptions.DisplayUnits == 236) ||
                             (formateOptions.DisplayUnits == DisplayUnitType.DUT_CENTIMETERS) || //CM
                             (formateOptions.DisplayUnits == DisplayUnitType.DUT_METERS_CENTIMETERS) ||
                             (formateOptions.DisplayUnits == DisplayUnitType.DUT_METERS)));       //METERS
            }
            catch (Exception)
            {
            }

            return IsMetric;
        }

        /// <summary>
        ///   Get points from curve.
        /// </summary>
        public static void GetPointsFromCurve(Curve curve, ref System.Collections.ArrayList tabPoints)
        {
            // Adds two points per curve. A full circle gives two points on opposite sides of the
            // centre; any other curve, including a bound arc, gives its start and end points.
            if (curve is Arc)
            {
                if (!curve.IsBound)
                {
                    Arc arcRevit = (Arc)curve;
                    Autodesk.Revit.DB.XYZ rvtCenter = arcRevit.Center;
                    Autodesk.Revit.DB.XYZ rvtVectorNormal = arcRevit.Normal;
                    double dfRadius = arcRevit.Radius;
                    // Takes a unit vector perpendicular to the circle normal and scales it to the
                    // radius. Example: centre at the origin, normal Z and radius 2 give two points
                    // 2 apart from the centre in opposite directions within the XY plane.
                    Vector3d v = new Vector3d(rvtVectorNormal.ToVector3d()).GetPerpVector().Normalize();
                    v *= dfRadius;
                    var ptCenter = rvtCenter.ToPoint3d();
                    Point3d ptOn = new Point3d(ptCenter);
                    ptOn.Add(v);
                    Point3d ptOn2 = new Point3d(ptCenter);
                    v.Negate();
                    ptOn2.Add(v);

                    tabPoints.Add(ptOn.ToXYZ());
                    tabPoints.Add(ptOn2.ToXYZ());
                    return;
                }
            }
            // Bound arcs also end up here, so no point from the arc's interior is recorded.
            Autodesk.Revit.DB.XYZ ptStart = GetCurveEndPoint(curve, 0);
            Autodesk.Revit.DB.XYZ ptEnd = GetCurveEndPoint(curve, 1);

            tabPoints.Add(ptStart);
            tabPoints.Add(ptEnd);
        }

        /// <summary>
        ///   Show help.
        /// </summary>
        public static void ShowHelp(Control control)
        {
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            if (myAssembly != null)
            {
                // The help file path is resolved relative to the folder of the executing assembly.
                String helpPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(myAssembly.Location), HardcodedValues.PathToHelpFile);
                Help.ShowHelp(control, helpPath);
            }
        }

        /// <summary>
        ///   Gets or Create the BimConnect user application path.
        /// </summary>
        /// <returns>The path of the application user path</returns>
        public static String GetOrCreateUserApplicationPath()
        {
            // Joined by plain string concatenation rather than Path.Combine, so any separator must
            // come from the ReportLog constant itself.
            String appPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + HardcodedValues.ReportLog;
            if (!Directory.Exists(appPath))
            {
                // Creates the folder on first use; later calls find it and return the same path.
                Directory.CreateDirectory(appPath);
            }

            return appPath;
        }


        /// <summary>
        /// Return Points And Bulges from CurveArray
        /// </summary>
        public static void GetPointsAndBulgesFromCurveArray(CurveArray tabCurves,
                                                            ref System.Collections.ArrayList tabPoints,
                                                            ref System.Collections.ArrayList tabBulges,
                                                            out XYZ vNormalRevit)
        {
            // Fills the parallel lists tabPoints and tabBulges, which the caller provides and
            // which may already hold entries, and computes the plane normal that is used to sign
            // the bulges.
            vNormalRevit = new XYZ();
            System.Collections.ArrayList pointsFromCurves = new System.Collections.ArrayList();
            // The normal is computed from a separate deduplicated point list, so the output lists
            // are not touched by this step.
            GetPointsFromCurveArray(tabCurves, ref pointsFromCurves);
            GetNormalFromPoints(pointsFromCurves, ref vNormalRevit);
            // A zero-length result means GetNormalFromPoints found no plane, for example with
            // fewer than three points or with all points collinear. The curve-based normal is used
            // instead.
            if (ISEQUAL(vNormalRevit.GetLength(), 0))
            {
                GetNormalFromCurvesArray(tabCurves, out vNormalRevit);
            }
            for (int i = 0; i < tabCurves.Size; i++)
            {
                Curve curve = tabCurves.get_Item(i);
                if (curve == null) continue;

                double bulge = 0;
                // A full circle adds its centre point and, in the bulge list, its radius converted
                // from feet to metres instead of a bulge.
                if (curve is Arc && !curve.IsBound)
                {
                    Arc arcRevit = (Arc)curve;
                    Autodesk.Revit.DB.XYZ rvtCenter = arcRevit.Center;
                    double dfRadius = arcRevit.Radius;
                    var ptOn = rvtCenter.ToPoint3d();
                    tabPoints.Add(ptOn.ToXYZ());
                    tabBulges.Add(dfRadius.FeetToMeter());
                }
                else
                {
                    if (curve is Arc)
                    {
                        // Bound arcs get a tan(sweep/4) bulge that is signed against the plane
                        // normal; lines keep a bulge of 0.
                        GetBulgeFromArc((Arc)curve, vNormalRevit, ref bulge);
                    }
                    Autodesk.Revit.DB.XYZ ptStart = GetCurveEndPoint(curve, 0);
                    Autodesk.Revit.DB.XYZ ptEnd = GetCurveEndPoint(curve, 1);
                    // Each curve adds at most one point: its start if that is new, otherwise its
                    // end if that is new, with the bulge at the same index. A curve whose two ends
                    // are both already present adds nothing.
                    if (!IsPointInTab(ptStart, tabPoints))
                    {
                        tabPoints.Add(ptStart);
                        tabBulges.Add(bulge);
                    }
                    else if (!IsPointInTab(ptEnd, tabPoints))
                    {
                        tabPoints.Add(ptEnd);
                        tabBulges.Add(bulge);
                    }
                }
            }
        }

        /// <summary>
        ///   Get bulge.
        /// </summary>
        public static bool GetBulgeFromArc(Arc arcA,										// in - Arc
                                           out XYZ vecBulge)     // out - WCS Bulge vector
        {
            // Returns false with a zero vector for full circles. For bound arcs the vector runs
            // from the chord midpoint to the arc midpoint.
            vecBulge = new XYZ();
            if (!arcA.IsBound) return false;


            // Evaluating with normalized parameter 0.5 gives the point halfway along the arc.
            XYZ ptMiddleArc = arcA.Evaluate(0.5, true);
            XYZ ptStart = GetCurveEndPoint(arcA, 0);
            XYZ ptEnd = GetCurveEndPoint(arcA, 1);
            Point3d ptStartOCS = ptStart.ToPoint3d();
            Point3d ptMiddleArcOCS = ptMiddleArc.ToPoint3d();
            Point3d ptEndOCS = ptEnd.ToPoint3d();

            // Half of the start-to-end chord is added to the start point, and ptEndOCS is reused
            // to hold the chord midpoint.
            Vector3d vBulge = new Vector3d(ptEndOCS.Subtract(ptStartOCS));
            vBulge *= 0.5;
            ptEndOCS = ptStart.ToPoint3d();
            ptEndOCS.Add(vBulge);

            // The vector from the chord midpoint to the arc midpoint, whose length is the sagitta.
            // Example: a semicircle of radius 1 has its chord midpoint at the centre, so the
            // vector has length 1.
            Vector3d vNormOCS = ptMiddleArcOCS.Subtract(ptEndOCS);
            vecBulge = vNormOCS.ToXYZ();
            return true;
        }

        /// <summary>
        ///   Gets the bulge from arc. To compute this, use the corresponding arc center computed by the functions above. 
        /// </summary>
        public static bool GetBulgeFromArc(Arc arcA,							// in - Arc
                                           XYZ baseNormal, // in - WCS Normal (Arc need not be parallel to this normal vector)
                                           ref double dfBulge)  // out - Arc bulge value
        {
            // Computes the polyline bulge tan(sweep/4) of a bound arc. It returns false for a full
            // circle, or when any step throws.
            try
            {
                dfBulge = 0;
                if (!arcA.IsBound) return false;

                Autodesk.Revit.DB.XYZ rvtStartPoint = GetCurveEndPoint(arcA, 0);
                Autodesk.Revit.DB.XYZ rvtEndPoint = GetCurveEndPoint(arcA, 1);
                Autodesk.Revit.DB.XYZ rvtArcNormal = arcA.Normal;
                Autodesk.Revit.DB.XYZ rvtArcCenter = arcA.Center;

                Point3d ptStart = rvtStartPoint.ToPoint3d();
                Point3d ptEnd = rvtEndPoint.ToPoint3d();
                Vector3d vNorm = rvtArcNormal.ToVector3d();
                Point3d ptCenter = rvtArcCenter.ToPoint3d();

                Vector3d vCenterStart = ptStart.Subtract(ptCenter);
                Vector3d vCenterEnd = ptEnd.Subtract(ptCenter);

                double dfAngle = vCenterStart.GetAngleTo(vCenterEnd, vNorm);

                // Examples: a quarter circle with a sweep of pi/2 gives tan(pi/8), about 0.414,
                // and a semicircle with a sweep of pi gives tan(pi/4), which is 1.
                dfBulge = (Math.Tan(dfAngle / 4.0));

                Vector3d vBaseNorm = baseNormal.ToVector3d();
                vBaseNorm.Normalize();
                vNorm.Normalize();
                // The sign is flipped when the arc normal points against the given base normal, so
                // that all bulges of one outline follow the same plane orientation.
                if (vNorm.DotProduct(vBaseNorm) < 0.0)
                {
                    dfBulge = -dfBulge;
                }
            }
            catch (Exception ex)
            {
                // On an exception after the reset above, dfBulge stays 0 and false is returned.
                return false;
            }
            return true;
        }

        /// <summary>
        ///   Check if a point is in a points array
        /// </summary>
        public static bool IsPointInTab(XYZ point, System.Collections.ArrayList TabPoints)
        {
            int nIndex = 0;
            // Convenience overload that discards the index of the match.
            return IsPointInTab(point, TabPoints, ref nIndex);
        }

        public static bool IsPointInTab(XYZ point, System.Collections.ArrayList TabPoints, ref int nIndex)
        {
            // nIndex is -1 unless a point within the ISEQUAL distance tolerance is found, in which
            // case it holds the index of the first such point.
            nIndex = -1;
            for (int i = 0; i < TabPoints.Count; i++)
            {
                if (ISEQUAL(((XYZ)TabPoints[i]).DistanceTo(point), 0.0))
                {
                    nIndex = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///   Get end point for a Revit curve.
        /// </summary>
        public static XYZ GetCurveEndPoint(this Curve curve, int index)
        {
            XYZ retXYZ = new XYZ();
            try
            {
                // If GetEndPoint throws, the origin (0,0,0) is returned instead, which callers
                // cannot tell apart from a real end point at the origin.
                retXYZ = curve.GetEndPoint(index);
            }
            catch (Exception ex)
            {

            }
            return retXYZ;
        }

        /// <summary>
        /// Finds the tessellated edge point of a face that lies furthest along the start-to-end
        /// axis, beyond the incoming dBestDist. It updates resultPt with that point and dBestDist
        /// with its distance beyond the end point.
        /// </summary>
        public static bool CalculateExtremityPoint(Face currentFace, Point3d start, Point3d end, ref double dBestDist, ref Point3d resultPt)
        {
            bool bresult = false;
            Matrix3d mxWcsAxis = new Matrix3d();
            Vector3d vLine = end.Subtract(start);
            double dHalfLengthOfBeam = vLine.GetLength();
            vLine.Normalize();
            Vector3d vLinePerp = vLine.GetPerpVector();
            Vector3d vLineNorm = vLine.CrossProduct(vLinePerp);
            // Local frame with its origin at start, its x axis along the line and two
            // perpendicular axes, so a local x value is the distance along the line.
            mxWcsAxis.SetCoordSystem(start, vLine, vLinePerp, vLineNorm);
            // The inverse matrix maps world points into the local frame.
            Matrix3d mxWcsAxisInv = mxWcsAxis.GetInverse();
            EdgeArrayArray edgesLoop = currentFace.EdgeLoops;
            for (int j = 0; j < edgesLoop.Size; ++j)
            {
                var edgeArray = edgesLoop.get_Item(j);
                for (int i = 0; i < edgeArray.Size; ++i)
                {
                    // Every edge of every loop of the face is tessellated, and each resulting
                    // point is tested.
                    var pts = GetIListXYZFromGeometryObject(edgeArray.get_Item(i));
                    for (int k = 0; k < pts.Count; k++)
                    {
                        Point3d localPoint = pts[k].ToPoint3d();
                        localPoint.TransformBy(mxWcsAxisInv);

                        //Compare only with x axis because the cylinder is 
                        //rotated for global world alignment
                        if (dBestDist < localPoint.x)
                        {
                            dBestDist = localPoint.x;
                            resultPt = pts[k].ToPoint3d();
                            bresult = true;
                        }
                    }
                }
            }
            if (bresult)
            {
                // Subtracts the full start-to-end length, so the stored value is the distance past
                // the end point. Example: start (0,0,0), end (10,0,0) and a best point at local x
                // = 12 give 12 - 10 = 2.
                dBestDist -= dHalfLengthOfBeam;
            }
            if (dBestDist < 0)
            {
                // The absolute value is taken even when no point was found, so a negative
                // dBestDist passed in comes back positive.
                dBestDist *= -1.0;
            }
            return bresult;
        }

        /// <summary>
        /// Get next image for splash screen
        /// </summary>
        /// <param name="nCounter">Id of image to retrieve</param>
        /// <returns>Bitmap from resource</returns>
        public static Bitmap GetNextImage(int nCounter)
        {
            // The image for resource key "1" is the fallback whenever the counter is out of range
            // or loading fails.
            Bitmap theImage = BIMConnectResManager.GetObject<Bitmap>("1");
            try
            {
                if (_bitmaps != null)
                {
                    // Loads up to 24 bitmaps for keys "1" to "24" once, skipping any that come
                    // back null, so the cache may hold fewer than 24.
                    if (_bitmaps.Count == 0)
                    {
                        for (int i = 0; i < 24; i++)
                        {
                            Bitmap tmpbmp = BIMConnectResManager.GetObject<Bitmap>((i + 1).ToString());
                            if (tmpbmp != null)
                            {
                                _bitmaps.Add(tmpbmp);
                            }
                        }
                    }
                    // The counter is 1-based: 1 maps to the first cached image, and 0, negative
                    // values or values above the cache size keep the fallback.
                    if (nCounter > 0 && nCounter <= _bitmaps.Count)
                    {
                        theImage = _bitmaps[nCounter - 1];
                    }
                }
            }
            catch (Exception ex) { }
            return theImage;
        }

        /// <summary>
        /// Maps an Advance Steel reference axis to Revit Y and Z justification. When isMirror is
        /// set, left and right are swapped on the Y side.
        /// </summary>
        public static void ConvertRefAxis2Justification(bool isMirror,
                                                        GeomRefAxis refAxis,
                                                        out YJustification yjust,
                                                        out ZJustification zjust)
        {
            // These defaults apply for kSysSys and for any axis without a case of its own.
            yjust = YJustification.Center;
            zjust = ZJustification.Origin;
            switch (refAxis)
            {
                case GeomRefAxis.kContourCenter:
                    {
                        yjust = YJustification.Origin;
                        zjust = ZJustification.Center;
                    }
                    break;
                case GeomRefAxis.kLowerLeft:
                    // Example: kLowerLeft gives Left and Bottom, or Right and Bottom when
                    // mirrored.
                    if (isMirror)
                        yjust = YJustification.Right;
                    else
                        yjust = YJustification.Left;
                    zjust = ZJustification.Bottom;
                    break;
                case GeomRefAxis.kLowerSys:
                    {
                        zjust = ZJustification.Bottom;
                    }
                    break;
                case GeomRefAxis.kLowerRight:
                    if (isMirror)
                        yjust = YJustification.Left;
                    else
                        yjust = YJustification.Right;
                    zjust = ZJustification.Bottom;
                    break;
                case GeomRefAxis.kMidLeft:
                    if (isMirror)
                    {
                        yjust = YJustification.Right;
                    }
                    else
                    {
                        yjust = YJustification.Left;
                    }
                    break;
                case GeomRefAxis.kMidRight:
                    if (isMirror)
                    {
                        yjust = YJustification.Left;
                    }
                    else
                    {
                        yjust = YJustification.Right;
                    }
                    break;
                case GeomRefAxis.kUpperLeft:
                    if (isMirror)
                        yjust = YJustification.Right;
                    else
                        yjust = YJustification.Left;
                    zjust = ZJustification.Top;
                    break;
                case GeomRefAxis.kUpperSys:
                    zjust = ZJustification.Top;
                    break;
                case GeomRefAxis.kUpperRight:
                    if (isMirror)
                        yjust = YJustification.Left;
                    else
                        yjust = YJustification.Right;
                    zjust = ZJustification.Top;
                    break;
                case GeomRefAxis.kSysSys:
                default:
                    break;
            }
        }

        /// <summary>
        ///   Converts value from ADVANCEEXCHANGEMODEL type eReferenceAxis to AS type eRefAxis
        /// </summary>
        public static eRefAxis ConvertRefAxis(eReferenceAxis from)
        {
            // Values without a case fall back to kContourCenter.
            eRefAxis to = eRefAxis.kContourCenter;
            switch (from)
            {
                case eReferenceAxis.eUpperLeft:
                    to = eRefAxis.kUpperLeft;
                    break;
                case eReferenceAxis.eUpperSys:
                    to = eRefAxis.kUpperSys;
                    break;
                case eReferenceAxis.eUpperRight:
                    to = eRefAxis.kUpperRight;
                    break;
                case eReferenceAxis.eMidLeft:
                    to = eRefAxis.kMidLeft;
                    break;
                // The exchange's middle-system axis has no same-named counterpart and maps to
                // kSysSys.
                case eReferenceAxis.eMidSys:
                    to = eRefAxis.kSysSys;
                    break;
                case eReferenceAxis.eMidRight:
                    to = eRefAxis.kMidRight;
                    break;
                case eReferenceAxis.eLowerLeft:
                    to = eRefAxis.kLowerLeft;
                    break;
                case eReferenceAxis.eLowerSys:
                    to = eRefAxis.kLowerSys;
                    break;
                case eReferenceAxis.eLowerRight:
                    to = eRefAxis.kLowerRight;
                    break;
                case eReferenceAxis.eContourCenter:
                    to = eRefAxis.kContourCenter;
                    break;
            }

            return to;
        }
        #endregion

        #region Global Graphic Exchange Engine Utils
        /// <summary>
        /// Link with external reference of type .sat
        /// </summary>
        /// <param name="pObject"></param>
        /// <param name="pModel"></param>
        /// <param name="externalRef"></param>
        public static void LinkWithExternalReference(IGREXObject pObject, GREXModel pModel, String externalRef)
        {
            // The object must implement the external-reference link interface. The file is linked
            // only when it exists on disk.
            IGREXExternalReferenceLink solid = (IGREXExternalReferenceLink)pObject;
            if ((solid != null) && File.Exists(externalRef))
            {
                String tokenKey = string.Empty;
                // The model registers the file and returns a token, and the object is then linked
                // through that token, so the two calls must happen in this order.
                pModel.AddExternalReference(externalRef, "SAT Files", out tokenKey);
                solid.LinkExternalReference(tokenKey);
            }
        }

        /// <summary>
        /// Returns the midpoint on a curved line as the chord midpoint plus the bulge vector. It
        /// returns null when no bulge can be read or the bulge has zero length, so null marks a
        /// straight line.
        /// </summary>
        public static XYZ GetMidPoint(IGREXLine grexLine)
        {
            var toReturn = (XYZ)null;
            var startPoint = grexLine.CADStart.ToXYZ();
            var endPoint = grexLine.CADEnd.ToXYZ();
            // The CAD bulge is tried first and the analytic bulge second; TryCatch turns an
            // exception from either property into null.
            var bulge = TryCatch(() => grexLine.CADBulge);
            if (bulge == null)
            {
                bulge = TryCatch(() => grexLine.AnalyticBulge);
            }
            if (bulge == null)
            {
                return toReturn;
            }
            var bulgeVector = bulge.ToXYZ();
            if (!bulgeVector.IsZeroLength())
            {
                var lineVector = endPoint.Subtract(startPoint);

                var halfLength = lineVector.GetLength() / 2.0;
                lineVector = lineVector.Normalize();
                lineVector = lineVector.Multiply(halfLength);

                // The half-length vector is added to the start point, giving the chord midpoint,
                // and the bulge vector moves it onto the arc.
                toReturn = startPoint.Add(lineVector);
                toReturn = toReturn.Add(bulgeVector);

            }
            return toReturn;
        }

        /// <summary>
        /// Swap values
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        public static void SwapValues<T>(ref T first, ref T second)
        {
            T temp = first;
            first = second;
            second = temp;
        }

        /// <summary>
        /// Returns a member rotation in radians, normalised so that values above pi become
        /// negative. A null beam gives 0.
        /// </summary>
        public static double GetRotation(IGREXLine beam)
        {
            double rotAngle = 0.0;

            if (beam == null)
                return rotAngle;

            XYZ startPoint = beam.CADStart.ToXYZ();
            XYZ endPoint = beam.CADEnd.ToXYZ();

            // The direction runs from end to start, because the end point is subtracted from the
            // start point, and it is the reference axis for the signed angles below.
            XYZ directionVector = startPoint.Subtract(endPoint).Normalize();
            XYZ midPoint = GetMidPoint(beam);
            XYZ normalVector = beam.Normal.ToXYZ();

            // Vertical members use a fixed world axis as the zero reference: Y for columns whose
            // start section is a section type, and X for the rest.
            if (directionVector.IsParallelTo(XYZ.BasisZ, 1e-08))//must be in Z direction (framing element)
            {
                if (beam is IGREXColumn && beam.SectionStart is IGREXSectionType) //must be type not section
                {
                    rotAngle = XYZ.BasisY.GetAngleWithReference(normalVector, directionVector);
                }
                else
                {
                    rotAngle = XYZ.BasisX.GetAngleWithReference(normalVector, directionVector);
                }
            }
            else if (midPoint != null)
            {
                // A non-null midpoint means a curved member, whose rotation is the unsigned angle
                // between its normal and world Z.
                rotAngle = normalVector.AngleTo(XYZ.BasisZ);
            }
            else
            {
                // For a straight, non-vertical member, (d x Z) x d is the component of world Z
                // that is perpendicular to the direction. The rotation is the signed angle from
                // that local up vector to the normal.
                rotAngle = directionVector.CrossProduct(XYZ.BasisZ).CrossProduct(directionVector).GetAngleWithReference(normalVector, directionVector);
            }

            // Angles above pi, except those equal to pi within ISEQUAL, are shifted down by 2*pi.
            // Example: 3*pi/2 becomes -pi/2.
            if (!ISEQUAL(rotAngle, Math.PI) && rotAngle > Math.PI)
            {
                rotAngle = rotAngle - Math.PI * 2;
            }

            return rotAngle;
        }

        public static SyncObjectType GetSyncObjectTypeFromFamily(Family fam)
        {
            // Uses the first valid symbol id. FirstOrDefault yields null when the family has none,
            // which gives Unknown.
            var famSymbolId = fam.GetFamilySymbolIds().Where(e => e != ElementId.InvalidElementId).FirstOrDefault();
            if (famSymbolId != null)
            {
                return GetSyncObjectTypeFromSymbol(GetElement(famSymbolId, fam.Document) as FamilySymbol);
            }
            return SyncObjectType.Unknown;
        }

        /// <summary>
        /// Classifies a type by comparing its category name with the names of the structural column
        /// and framing categories in the active document; it needs App to be set.
        /// </summary>
        public static SyncObjectType GetSyncObjectTypeFromSymbol(ElementType elementType)
        {
            if (elementType == null || elementType.Category == null)
            {
                return SyncObjectType.Unknown;
            }
            string customCategory = elementType.Category.Name;
            var doc = getActiveDocument(App);
            Category category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralColumns);
            if (category != null && customCategory.Equals(category.Name))
            {
                return SyncObjectType.Column;
            }
            category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralFraming);
            if (category != null && customCategory.Equals(category.Name))
            {
                return SyncObjectType.Beam;
            }
            return SyncObjectType.Unknown;
        }

        public static string SyncObjectType2String(SyncObjectType type)
        {
            string result = "Unknown";
            try
            {
                // The default text is kept only if GetName throws.
                result = Enum.GetName(typeof(Autodesk.FamilyMapping.SyncObjectType), type);
            }
            catch (Exception ex)
            { }
            return result;
        }

        /// <summary>
        /// Returns true when the standard that the GTC lookup resolves has no matching Revit family
        /// names. Empty input returns false.
        /// </summary>
        public static bool IsOldSectionMapping(string sectionStandard, string sectionName)
        {
            if (string.IsNullOrEmpty(sectionStandard) ||
                string.IsNullOrEmpty(sectionName))
            {
                return false;
            }
            string sectionStd = string.Empty;
            string sectionProfile = string.Empty;
            MappingUtils.GetASProfileForGTC(sectionStandard, sectionName,
                                            out sectionStd, out sectionProfile);
            var matchingFamilies = MappingUtils.GetRevitFamilyNamesForASProfile(sectionStd);
            if (matchingFamilies.Count == 0)
            {
                return true;
            }
            return false;
        }

        public static bool CanExportSolid(Element element)
        {
            if (element == null)
            {
                return false;
            }
            // Only the kSMLX format can export solids. Any other format returns false for every
            // element.
            if (FileFormat == ImportExportFormat.kSMLX)
            {
                Options opt = App.Application.Create.NewGeometryOptions();
                opt.DetailLevel = ViewDetailLevel.Fine;

                ElementFilter eFilter = new LogicalOrFilter(new List<ElementFilter>
                {
                    new ElementCategoryFilter(BuiltInCategory.OST_StructuralColumns),
                    new ElementCategoryFilter(BuiltInCategory.OST_StructuralFraming),
                    new ElementCategoryFilter(BuiltInCategory.OST_Joist),
                    new ElementCategoryFilter(BuiltInCategory.OST_Purlin),
                    new ElementCategoryFilter(BuiltInCategory.OST_VerticalBracing),
                    new ElementCategoryFilter(BuiltInCategory.OST_KickerBracing),
                    new ElementCategoryFilter(BuiltInCategory.OST_Columns),
                    new ElementCategoryFilter(BuiltInCategory.OST_Walls),
                    new ElementCategoryFilter(BuiltInCategory.OST_StructuralFoundation),
                    new ElementCategoryFilter(BuiltInCategory.OST_Floors),
                    new ElementCategoryFilter(BuiltInCategory.OST_Roofs),
                    new ElementCategoryFilter(BuiltInCategory.OST_Stairs),
                    new ElementCategoryFilter(BuiltInCategory.OST_StairsRailing),
                    new ElementCategoryFilter(BuiltInCategory.OST_Ramps),
                    new ElementCategoryFilter(BuiltInCategory.OST_EdgeSlab)
                });
                if (eFilter.PassesFilter(element))
                {
                    // An element passes when it is in one of the listed categories and has at
                    // least one solid at fine detail level.
                    return element.GetSolids(opt, false).Count > 0;
                }
            }
            return false;
        }

        public static List<string> GetCountries()
        {
            var result = new List<string>();
            try
            {
                // All country names except Unknown; an exception leaves the result empty or partly
                // filled as it stood.
                result = Enum.GetNames(typeof(Autodesk.FamilyMapping.Country)).ToList();
                if (result != null && result.Count > 0)
                {
                    result.Remove(Enum.GetName(
                        typeof(Autodesk.FamilyMapping.Country), Autodesk.FamilyMapping.Country.Unknown));
                }
            }
            catch (Exception ex)
            { }
            return result;
        }

        /// <summary>
        /// Builds one family descriptor for each distinct start section, for each role (beam or
        /// column) and for each material kind (concrete or other), so each section yields at most
        /// four descriptors.
        /// </summary>
        public static FamilyDescriptorArray GetDescriptors(IEnumerable<IGREXObject> objects)
        {
            Dictionary<int, IGREXSection> sectionDict = new Dictionary<int, IGREXSection>();

            // Poly beams are grouped with beams; only columns go into the column group.
            var beams = objects.Where(x => x is IGREXBeam || x is IGREXPolyBeam).Cast<IGREXLine>();
            var columns = objects.Where(x => x is IGREXColumn).Cast<IGREXLine>();

            foreach (var beam in beams)
            {
                // Sections that cannot be read come back null from TryCatch and are skipped, and
                // the dictionary keeps the first section seen for each ID.
                IGREXSection section = TryCatch(() => beam.SectionStart);
                if (section != null && !sectionDict.ContainsKey(section.ID))
                {
                    sectionDict.Add(section.ID, section);
                }
            }
            foreach (var column in columns)
            {
                IGREXSection section = TryCatch(() => column.SectionStart);
                if (section != null && !sectionDict.ContainsKey(section.ID))
                {
                    sectionDict.Add(section.ID, section);
                }
            }

            var descriptors = new FamilyDescriptorArray();

            foreach (var sectionPair in sectionDict)
            {
                IGREXSection sectionType = sectionPair.Value;
                int sectionId = sectionType.ID;
                // The section class is used when the standard is empty.
                string standard = string.IsNullOrEmpty(sectionType.Standard) ? sectionType.Class : sectionType.Standard;

                // Both member lists are scanned again for each section, to find which material
                // kinds actually use it.
                var firstBeam = GetFirstLineConcreteAndSteel(beams, sectionId);
                var firstColumn = GetFirstLineConcreteAndSteel(columns, sectionId);

                // Example: a section used by one concrete beam and by steel columns gives two
                // descriptors, Beam with true and Column with false. The last argument records
                // whether the section is a section type.
                if (firstBeam.Item1 != null)
                {
                    descriptors.Add(new FamilyDescriptor(sectionType.Name, sectionType.Class, standard,
                                                            SyncObjectType.Beam, true, sectionType is IGREXSectionType));
                }
                if (firstBeam.Item2 != null)
                {
                    descriptors.Add(new FamilyDescriptor(sectionType.Name, sectionType.Class, standard,
                                                            SyncObjectType.Beam, false, sectionType is IGREXSectionType));
                }

                if (firstColumn.Item1 != null)
                {
                    descriptors.Add(new FamilyDescriptor(sectionType.Name, sectionType.Class, standard,
                                                            SyncObjectType.Column, true, sectionType is IGREXSectionType));
                }
                if (firstColumn.Item2 != null)
                {
                    descriptors.Add(new FamilyDescriptor(sectionType.Name, sectionType.Class, standard,
                                                            SyncObjectType.Column, false, sectionType is IGREXSectionType));
                }
            }
            return descriptors;
        }

        /// <summary>
        /// Returns the first line with a concrete material and the first line with any other
        /// material that use this section ID; either may be null.
        /// </summary>
        public static Tuple<IGREXLine, IGREXLine> GetFirstLineConcreteAndSteel(IEnumerable<IGREXLine> lines, int sectionID)
        {
            IGREXLine concrete = null;
            IGREXLine steel = null;
            foreach (var line in lines)
            {
                IGREXSection section = TryCatch(() => line.SectionStart);
                // Lines whose section belongs to the Other family are ignored, as are lines whose
                // section or material cannot be read.
                if (section != null && section.Family != eSectionFamily.eSectionFamily_Other && section.ID == sectionID)
                {
                    GREXMaterial material = TryCatch(() => line.Material);
                    if (material != null)
                    {
                        // The first concrete line fills concrete and the first other line fills
                        // steel; the scan stops once both are set.
                        if (concrete == null && material.MaterialType == eMaterialType.kMaterialTypeConcrete)
                        {
                            concrete = line;
                        }
                        else if (steel == null && material.MaterialType != eMaterialType.kMaterialTypeConcrete)
                        {
                            steel = line;
                        }
                    }
                    if (concrete != null && steel != null)
                    {
                        break;
                    }
                }
            }
            return Tuple.Create(concrete, steel);
        }

        /// <summary>
        /// Maps each joint ID to the object IDs listed in its CreatedObjects parameter. For
        /// single-link joints it can also record a start point into pointsOnCreatedObjectsMap.
        /// </summary>
        public static Dictionary<int, IEnumerable<int>> GetJointsIdsMap(IEnumerable<IGREXJoint> joints,
                                                                        Dictionary<int, Point3d> pointsOnCreatedObjectsMap,
                                                                        GREXModel model)
        {
            Dictionary<int, IEnumerable<int>> dic = new Dictionary<int, IEnumerable<int>>();

            foreach (var joint in joints)
            {
                var createdObjects = new List<int>();
                var createdObjectsStr = joint.get_StringParameter("CreatedObjects");

                if (!string.IsNullOrEmpty(createdObjectsStr))
                {
                    // The comma-separated text is converted token by token. For example, "12,15"
                    // becomes [12, 15], and an empty value gives an empty list.
                    createdObjects = createdObjectsStr.Split(',').Select(x => Convert.ToInt32(x)).ToList();
                }
                // If a joint ID appears more than once, only the first occurrence is recorded.
                // This also keeps the point map from getting a duplicate key.
                if (!dic.ContainsKey(joint.ID))
                {
                    dic.Add(joint.ID, createdObjects);
                    // Point capture happens only for joints with exactly one link, and only when
                    // both the model and the map are supplied.
                    if (joint.NbOfLinks == 1 && model != null && pointsOnCreatedObjectsMap != null)
                    {
                        foreach (int createdObject in createdObjects)
                        {
                            var obj = model.GetObjectFromId(createdObject) as IGREXObject;
                            if (obj != null && obj is IGREXSurface)
                            {
                                // Uses the first vertex of the first created surface that has any,
                                // after the conversion from metres to millimetres, then stops
                                // looking for that joint.
                                var poly = (obj as IGREXSurface).ToPolyline().MeterToMM();
                                if (poly.VertexCount > 0)
                                {
                                    poly.GetVertexAt(0, out Point3d startPoint);
                                    pointsOnCreatedObjectsMap.Add(joint.ID, startPoint);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Returns IDs chosen per joint. A joint linked to any object that some joint created
        /// contributes its own ID. Otherwise a joint of a known connection type contributes its
        /// created-object IDs, and any other joint contributes its own ID.
        /// </summary>
        public static List<int> GetIgnoreIds(IEnumerable<IGREXObject> objects, out Dictionary<int, Point3d> pointsOnCreatedObjectsMap, GREXModel model = null)
        {
            var ids = new List<int>();
            var joints = objects.OfType<IGREXJoint>();
            pointsOnCreatedObjectsMap = null;
            if (model != null)
            {
                // The point map exists only when a model is passed; without one it stays null and
                // no points are collected.
                pointsOnCreatedObjectsMap = new Dictionary<int, Point3d>();
            }
            var dic = GetJointsIdsMap(joints, pointsOnCreatedObjectsMap, model);

            foreach (var joint in joints)
            {
                var doKeep = false;

                var nbOfLinks = joint.NbOfLinks;
                for (int i = 0; i < nbOfLinks; i++)
                {
                    var link = joint.get_Link(i) as IGREXObject;
                    // Example: if joint A created objects 5 and 6, any joint whose links include
                    // object 5 contributes its own ID.
                    if (link != null && dic.Values.Any(x => x.Contains(link.ID)))
                    {
                        doKeep = true;
                        break;
                    }
                }
                if (doKeep)
                {
                    ids.Add(joint.ID);
                }
                else
                {
                    // Known connection types come from StructuralConnectionTypesData and are
                    // matched by internal name, ignoring case.
                    if (StructuralConnectionTypesData.GetItems().Any(x => x.Key.Equals(joint.InternalName, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The joint is always present in dic, because dic was built from the same
                        // joint sequence.
                        ids.AddRange(dic[joint.ID]);
                    }
                    else
                    {
                        ids.Add(joint.ID);
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Copies the Revit project information and the storage seed into the exchange model, then
        /// marks the model with the GTC application prefix. Nothing happens without a model, a
        /// document or project information.
        /// </summary>
        public static void ExportProjectInfo(GREXModel model)
        {
            var doc = getActiveDocument(RevitLinkUtils.App);
            if (model == null || doc == null || doc.ProjectInformation == null)
            {
                return;
            }
            // The seed flows from the extensible storage to the model here, and back in
            // ImportProjectInfo.
            model.Seed = BIMConnect.ExtensibleStorage.StorageTableUtils.Seed;
            var doProjectInfo = doc.ProjectInformation as ProjectInfo;
            Parameter param = null;

            param = doProjectInfo.get_Parameter(BuiltInParameter.PROJECT_NAME);
            model.ProjectName = param.GetParameterValue<string>();

            param = doProjectInfo.get_Parameter(BuiltInParameter.PROJECT_NUMBER);
            model.Number = param.GetParameterValue<string>();

            param = doProjectInfo.get_Parameter(BuiltInParameter.PROJECT_ADDRESS);
            model.BuildingLocation = param.GetParameterValue<string>();

            param = doProjectInfo.get_Parameter(BuiltInParameter.PROJECT_ISSUE_DATE);
            model.ConstructionDate = param.GetParameterValue<string>();

            param = doProjectInfo.get_Parameter(BuiltInParameter.PROJECT_STATUS);
            model.ProjectStatus = param.GetParameterValue<string>();
            model.SetPrefix(eApplicationPrefix.eApplicationPrefix_GTC);

        }

        /// <summary>
        /// Writes the model's project fields into the active document's project information inside
        /// a single transaction. Nothing happens without a model, a document or project
        /// information.
        /// </summary>
        public static void ImportProjectInfo(GREXModel model)
        {
            var doc = getActiveDocument(RevitLinkUtils.App);
            if (model == null || doc == null || doc.ProjectInformation == null)
            {
                return;
            }
            // The seed is stored before the transaction and outside it, so it is updated even if
            // the transaction later fails.
            BIMConnect.ExtensibleStorage.StorageTableUtils.Seed = model.Seed;

            // All five parameters are set inside one transaction, whose name comes from a
            // localised resource string.
            TransactionManager.StartAndCommit<bool>(doc, BIMConnectResManager.GetString("R178"),
            () =>
            {
                var projInfo = doc.ProjectInformation;
                Parameter param = null;

                param = projInfo.get_Parameter(BuiltInParameter.PROJECT_NAME);
                ParameterUtils.SetParameterValue<string>(ref param, model.ProjectName);

                param = projInfo.get_Parameter(BuiltInParameter.PROJECT_NUMBER);
                ParameterUtils.SetParameterValue<string>(ref param, model.Number);

                param = projInfo.get_Parameter(BuiltInParameter.PROJECT_ADDRESS);
                ParameterUtils.SetParameterValue<string>(ref param, model.BuildingLocation);

                param = projInfo.get_Parameter(BuiltInParameter.PROJECT_ISSUE_DATE);
                ParameterUtils.SetParameterValue<string>(ref param, model.ConstructionDate);

                param = projInfo.get_Parameter(BuiltInParameter.PROJECT_STATUS);
                ParameterUtils.SetParameterValue<string>(ref param, model.ProjectStatus);

                return true;
            }
            );
        }

        /// <summary>
        /// Returns a horizontal direction perpendicular to the first grid in the list. It returns
        /// null for an empty direction, for an unsupported element type, or when the perpendicular
        /// is purely vertical.
        /// </summary>
        public static Vector3d GetGridSequenceSortingDirection<T>(IList<T> entireList)
        {
            Vector3d vSortingDirection = null;
            var secondPt = new Vector3d();

            if (typeof(T) == typeof(IGREXGridLine))
            {
                // Only the first element's direction is used, so the list is assumed to hold
                // parallel grids.
                secondPt = (((IGREXGridLine)(object)entireList[0]).End.ToPoint3d())
                                                .Subtract(((IGREXGridLine)(object)entireList[0]).Start.ToPoint3d());
            }
            else if (typeof(T) == typeof(Element) && entireList[0] is Grid)
            {
                var grid = entireList[0] as Grid;
                secondPt = grid.Curve.GetEndPoint(1).ToPoint3d().Subtract(grid.Curve.GetEndPoint(0).ToPoint3d());

            }

            if (secondPt.GetLength() > 0)
            {
                vSortingDirection = secondPt.GetPerpVector();
                // A perpendicular with a Z component is flattened onto the XY plane; a purely
                // vertical one returns null.
                if (vSortingDirection.z != 0)
                {
                    if (vSortingDirection.x == 0 && vSortingDirection.y == 0)
                    {
                        return null;
                    }
                    vSortingDirection.z = 0;
                }
            }

            return vSortingDirection;
        }

        /// <summary>
        /// Sorts grid lines by where each one crosses a line through the origin along the sorting
        /// direction.
        /// </summary>
        public static IList<T> OrderGridAxesList<T>(IList<T> inputList)
        {
            IList<T> outputResult = null;
            if (inputList != null && inputList.Count > 1)
            {
                Point3d origin = new Point3d() { x = 0, y = 0, z = 0 };
                var vSortingDirection = GetGridSequenceSortingDirection<T>(inputList);
                // The key is the crossing point's x, or its y when the sorting direction has no x
                // part. The key is a coordinate, so ascending order does not depend on the sign of
                // the direction.
                Func<Point3d, double> howToSort = (p) => { return p.x; };
                if (vSortingDirection.x == 0)
                {
                    howToSort = (p) => { return p.y; };
                }
                Line3d sortLine = new Line3d(origin, vSortingDirection);
                outputResult = inputList.OrderBy(gl =>
                {
                    Line3d gridLine = new Line3d();
                    if (gl is IGREXGridLine)
                    {
                        var grexGridLine = gl as IGREXGridLine;
                        gridLine.Set(grexGridLine.Start.ToPoint3d(), grexGridLine.End.ToPoint3d());
                    }
                    else if (gl is Grid)
                    {
                        var grid = gl as Grid;
                        gridLine.Set(grid.Curve.GetEndPoint(0).ToPoint3d(), grid.Curve.GetEndPoint(1).ToPoint3d());
                    }
                    Point3d[] points;
                    // A grid that does not cross the sort line within the 1e-5 tolerance gets the
                    // key 0.
                    if (!gridLine.IntersectWith(sortLine, out points, new Tol(1e-5, 1e-5)))
                    {
                        return 0;
                    }
                    return howToSort(points[0]);
                }).ToList();
            }
            else
            {
                // A null list, or one with fewer than two items, is returned as it is.
                outputResult = inputList;
            }
            return outputResult;
        }

        public static bool RevitGrid_ShouldIgnoreAxis(IGREXGridLine gridAxisFile)
        {
            // Delegates to RevitGrid.ShouldIgnore and passes null as its second argument.
            return RevitGrid.ShouldIgnore(gridAxisFile, null);
        }

        /// <summary>
        /// Reads a setting through reflection, from a settings-handler type in an already loaded
        /// assembly. The result is an empty string if the assembly, type, method or Instance
        /// property is missing, if the value is null, or if anything throws.
        /// </summary>
        public static string GetASSettingsValue(string name)
        {
            string result = string.Empty;
            try
            {
                Assembly settingsAssembly = AppDomain.CurrentDomain.GetAssemblies()
                                            .Where(x => x.GetName().Name.Equals(HardcodedValues.ASSettings)).FirstOrDefault();
                if (settingsAssembly != null)
                {
                    Type tSettingsHandler = settingsAssembly.GetTypes()
                                                .Where(x => x.Name.Equals(HardcodedValues.ASSettingsHandler)).FirstOrDefault();
                    if (tSettingsHandler != null)
                    {
                        // The method is matched by its exact signature (string, string, object)
                        // and is called on the public static Instance.
                        MethodInfo methodInfo = tSettingsHandler.GetMethod("GetValue", new[] { typeof(string), typeof(string), typeof(object) });
                        PropertyInfo propInfo = tSettingsHandler.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);

                        if (methodInfo != null && propInfo != null)
                        {
                            object manager = propInfo.GetValue(null);
                            // Arguments are the machine-environment registry path, the setting
                            // name and a null default value.
                            object objValue = methodInfo.Invoke(manager, new object[] { HardcodedValues.ASRegistryPath_MachineEnvironment, name, null });
                            if (objValue != null)
                            {
                                result = Convert.ToString(objValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
            return result;
        }

        /// <summary>
        /// OpenNurbs is not thread-safe. It is necessary to force execution of tasks
        /// from AS model manager.
        /// </summary>
        /// <param name="doc">The document</param>
        public static void ExecuteAllTasks(Document doc)
        {
            // Invokes a non-public ExecuteAllTasks method on the singleton of a steel model
            // manager type in another loaded add-in assembly. Every failure, including a missing
            // assembly or member, is swallowed.
            try
            {
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                            .Where(x => x.GetName().Name.Equals(HardcodedValues.RvtDwgAddon)).FirstOrDefault();
                if (assembly != null)
                {
                    Type type = assembly.GetTypes()
                                .Where(x => x.Name.Equals(HardcodedValues.SteelModelManager)).FirstOrDefault();
                    if (type != null)
                    {
                        // Both the method and the static Instance property are looked up as
                        // non-public members.
                        MethodInfo methodInfo = type.GetMethod("ExecuteAllTasks", BindingFlags.Instance | BindingFlags.NonPublic);
                        PropertyInfo propInfo = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic);

                        if (methodInfo != null && propInfo != null)
                        {
                            object manager = propInfo.GetValue(null);
                            // Passes the document and true as the method's two arguments.
                            methodInfo.Invoke(manager, new object[] { doc, true });
                        }
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Builds the family template folder. It takes the DataPath setting, adds a language
        /// folder, adds the templates subfolder, and for US English adds an imperial or metric
        /// subfolder.
        /// </summary>
        public static string GetLibraryPath(Document doc)
        {
            var currentLang = string.Empty;
            // An application language missing from the supported map falls back to the US English
            // folder name.
            if (ExtensionMethods.SupportedLanguages.ContainsKey(doc.Application.Language))
            {
                currentLang = ExtensionMethods.SupportedLanguages[doc.Application.Language];
            }
            else
            {
                currentLang = ExtensionMethods.SupportedLanguages[LanguageType.English_USA];
            }

            var libPath = GetASSettingsValue("DataPath");
            var newLibPath = libPath;
            // The language folder is appended only if DataPath does not already end with it.
            if (!libPath.EndsWith(currentLang))
            {
                newLibPath = Path.Combine(libPath, currentLang);
            }
            // If the language folder is missing on disk, the US English folder under DataPath is
            // used instead; it is not checked for existence.
            if (!Directory.Exists(newLibPath))
            {
                newLibPath = Path.Combine(libPath, ExtensionMethods.SupportedLanguages[LanguageType.English_USA]);
            }
            newLibPath = Path.Combine(newLibPath, HardcodedValues.FamilyTemplatesDir);
            // Example: US English with imperial display units ends in the templates folder, then
            // the imperial subfolder.
            if (doc.Application.Language == LanguageType.English_USA)
            {
                if (doc.DisplayUnitSystem == DisplayUnit.IMPERIAL)
                {
                    newLibPath = Path.Combine(newLibPath, HardcodedValues.EnglishImperialDir);
                }
                else
                {
                    newLibPath = Path.Combine(newLibPath, HardcodedValues.EnglishMetricDir);
                }
            }
            return newLibPath;
        }

        /// <summary>
        /// Runs f and returns null on any exception, so callers cannot tell a thrown error from a
        /// genuine null result.
        /// </summary>
        public static TResult TryCatch<TResult>(Func<TResult> f) where TResult : class
        {
            try
            {
                return f();
            }
            catch
            {
                return default(TResult);
            }
        }

        /// <summary>
        /// Finds the connection data entry whose Command matches internalName, ignoring case. It
        /// returns the document's existing handler type with that entry's GUID, or else creates
        /// one.
        /// </summary>
        public static StructuralConnectionHandlerType GetOrCreateDefaultType(UIApplication app, string internalName)
        {
            StructuralConnectionHandlerType scType = null;
            var doc = getActiveDocument(app);
            var allStructuralConnectionsData = StructuralConnectionTypesData.GetItems();
            var kvp = allStructuralConnectionsData.Where(x => x.Value.Command.Equals(internalName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            // With no matching entry, FirstOrDefault gives a default pair whose Value is null, and
            // null is returned.
            if (kvp.Value == null)
            {
                return null;
            }
            // Existing types are matched by connection GUID, so repeated calls reuse one type
            // instead of creating duplicates.
            scType = Autodesk.FamilyMapping.Utils.Utilities.GetElementsFromModel<StructuralConnectionHandlerType>(app)
                                            .Where(x => x.ConnectionGuid.Equals(kvp.Value.TypeId)).FirstOrDefault();
            if (scType == null)
            {
                // The category id is derived from the entry's object style through
                // StructuralConnectionTypesData.
                ElementId sc = new ElementId(StructuralConnectionTypesData.GetConnectionCategory(kvp.Value.RvtObjectStyle));
                // Creating the type changes the document, so it needs an open transaction in the
                // calling code.
                scType = StructuralConnectionHandlerType.Create(doc, kvp.Value.Description,
                                                                     kvp.Value.TypeId,
                                                                     kvp.Value.Description, sc);
            }
            return scType;
        }

        #endregion

    }
}
