/*
 * Splits an exchange poly beam into one straight or curved exchange beam for each pair of
 * consecutive points, creates each piece as its own Revit element, and later extends the touching
 * ends of neighbouring pieces. SetFromGTC fills the segment list. CreateToRevit turns that list
 * into Revit elements kept in a static list. The static AdjustCutBack must run after that to
 * extend the ends and empty the list. Reading a poly beam from Revit adds nothing beyond the base
 * class, and no exchange object is produced from it.
 */
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using BIMConnect.ExtensibleStorage;
using System;
using System.Collections.Generic;
using BIMConnect.Utils;
using ADVANCEEXCHANGEMODELLib16;


namespace BIMConnect.Objects
{
    public class RevitPolyBeam : RevitObject
    {
        #region PRIVATE MEMBERS
        List<GREXBeam> _GTCSegments;
        /// <summary>
        /// Static, so AdjustCutBack can reach the elements without an instance. Each new
        /// RevitPolyBeam replaces the list, so only elements created since the latest construction
        /// are seen there.
        /// </summary>
        static List<Element> _RVTSegments;
        #endregion
        #region CONSTRUCTORS
        public RevitPolyBeam()
        {
            _GTCSegments = new List<GREXBeam>();
            _RVTSegments = new List<Element>();
        }
        #endregion

        public override IGREXObject GetGTCObject(GREXModel model)
        {
            return null;
        }

        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            var beam = (GREXPolyBeam)grexObject;
            int nbvertice = beam.NbOfPoints;
            List<Point3d> lsPts = new List<Point3d>();
            List<VertexInfo> lsVerticesInfo = new List<VertexInfo>();
            List<Vector3d> segNrml = new List<Vector3d>();
            for (int i = 0; i < nbvertice; i++)
            {
                Point3d p1 = beam.get_Point(i).ToPoint3d();
                // The index wraps so the last vertex pairs with the first. That closing pair feeds
                // only the last VertexInfo, and no segment is built from it below.
                var p2 = beam.get_Point((i+1)%nbvertice).ToPoint3d();
                lsPts.Add(p1);
                var segN = beam.get_SegmentNormal(i).ToVector3d();
                segNrml.Add(segN);
                double bulge = beam.get_Bulge(i);
                VertexInfo info = new VertexInfo(p1, p2, segN, bulge, 1e-05);
                lsVerticesInfo.Add(info);
            }
            double angle = 0;
            Vector3d normal = beam.Normal.ToVector3d();
            // With fewer than two points there is no first direction, so angle stays 0 and the
            // segment loop below runs no times.
            if (nbvertice>1)
            {
                var dir = lsPts[1].Subtract(lsPts[0]);
                dir.Normalize();
                var worldZ = new Vector3d(0, 0, 1);
                // angle is the roll of the beam normal away from world Z about the first segment's
                // direction. It is reused below to orient the normal of every arc segment.
                angle = normal.GetAngleTo(worldZ, dir);
            }

            // n points give n-1 segments. Each copies the poly beam's material, level, sections,
            // mirroring, releases, reference axis and offsets.
            for (int i = 0; i < nbvertice-1; i++)
            {
                var p1 = lsPts[i];
                var p2 = lsPts[i + 1];
                GREXBeam plinkPart = new GREXBeamClass();
                plinkPart.CADStart = p1.ToGeometryPoint();
                plinkPart.CADEnd = p2.ToGeometryPoint();

                // Material, level and releases are read through TryCatch, and a null result leaves
                // the segment's own value untouched.
                GREXMaterial material = RevitLinkUtils.TryCatch(()=>beam.Material);
                if( material != null ) plinkPart.Material = material;

                GREXLevel level = RevitLinkUtils.TryCatch(()=>beam.Level);
                if (level != null) plinkPart.Level = level;

                plinkPart.SectionStart = beam.SectionStart;
                plinkPart.SectionEnd = beam.SectionEnd;
                plinkPart.IsMirrored = beam.IsMirrored;
                var nrml = segNrml[i];
                if ( lsVerticesInfo[i].Type == VertexInfo.VertexInfoType.Arc)
                {
                    CircArc3d arc = new CircArc3d(lsVerticesInfo[i].Center, lsVerticesInfo[i].Normal, lsVerticesInfo[i].Radius);
                    Vector3d leg1 = p1.Subtract(lsVerticesInfo[i].Center);
                    Vector3d leg2 = p2.Subtract(lsVerticesInfo[i].Center);
                    // Rotating leg1 by half the swept angle and scaling it to the radius gives the
                    // vector from the circle center to the arc's midpoint, so center ends up on
                    // the arc.
                    double angleBulge = leg1.GetAngleTo(leg2, lsVerticesInfo[i].Normal);
                    leg1 = leg1.RotateBy(angleBulge / 2, lsVerticesInfo[i].Normal);
                    leg1.Normalize();
                    Point3d center = new Point3d(lsVerticesInfo[i].Center);
                    leg1 *= lsVerticesInfo[i].Radius;
                    center.Add(leg1);

                    Point3d bulgeOrigin = new Point3d(p1);
                    Vector3d v3Half = p2.Subtract(p1);
                    double mag = v3Half.GetLength();
                    v3Half.Normalize();
                    v3Half *= (mag / 2);
                    bulgeOrigin.Add(v3Half);
                    // The bulge is the vector from the chord midpoint to the arc midpoint.
                    // Example: center at the origin, radius 1, p1 (1,0,0), p2 (0,1,0) and a 90°
                    // sweep about Z give arc midpoint (0.707,0.707,0), chord midpoint (0.5,0.5,0)
                    // and bulge (0.207,0.207,0).
                    Vector3d fromOriginToCenter = center.Subtract(bulgeOrigin);

                    plinkPart.CADBulge = fromOriginToCenter.ToGeometryVector();

                    // An arc segment does not keep its stored segment normal. Instead, world Z is
                    // rolled by the first segment's angle about the arc tangent at p1.
                    nrml = new Vector3d(0, 0, 1);
                    var tangent = arc.GetTangentVector(p1);
                    nrml = nrml.RotateBy(angle,tangent);
                }
                else
                {
                    // A straight segment gets a newly constructed vector as its bulge.
                    plinkPart.CADBulge = new GREXGeometryVectorClass();
                }
                plinkPart.Normal = nrml.ToGeometryVector();

                var releaseStart = RevitLinkUtils.TryCatch(()=>beam.ReleaseStart);
                if (releaseStart != null) plinkPart.ReleaseStart = releaseStart;
                var releaseEnd = RevitLinkUtils.TryCatch(() => beam.ReleaseEnd);
                if (releaseEnd != null) plinkPart.ReleaseEnd = releaseEnd;

                plinkPart.ReferenceAxis = beam.ReferenceAxis;
                var plink = (IGREXObject4)plinkPart;
                plink.OffsetOnX = ((IGREXObject4)beam).OffsetOnX;
                plink.OffsetOnY = ((IGREXObject4)beam).OffsetOnY;

                _GTCSegments.Add(plinkPart);
            }

            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            return base.SetFromRevit(doc, reference);
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            bool disableJoin =BIMConnectSettings.DisableJoin;
            // Joining is off while the segments are created, and the caller's setting is put back
            // afterwards. The ends are extended later by AdjustCutBack.
            BIMConnectSettings.DisableJoin = true;
            foreach (GREXBeam beam in _GTCSegments)
            {
                RevitObject obj = RevitFactoryObject.GetObject(beam, false);
                // A segment with no factory object or no created element is skipped. It is then
                // missing from _RVTSegments, and its neighbours become adjacent in the list.
                if (obj == null) continue;
                Element e = obj.CreateToRevit(app,null);
                if (e == null) continue;
                RevitPhases.ImportParameters(e, beam,app);
                e.Insert(beam);
                _RVTSegments.Add(e);
            }

            BIMConnectSettings.DisableJoin = disableJoin;
            // The created elements are reached only through _RVTSegments, and no single element
            // stands for the poly beam.
            return null;
        }

        public override SyncObjectType SyncType => SyncObjectType.POLYBEAM;

        #region STATIC METHODS
        public static void AdjustCutBack(Document doc)
        {
            if (_RVTSegments != null)
            {
                TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("R120"), () =>
                {
                    // For each pair of list neighbours, end 1 of the first element and end 0 of
                    // the second are marked as extended. Pairs that are not family instances, or
                    // that have no extension utility, are passed over.
                    for (int i = 0; i < _RVTSegments.Count - 1; i++)
                    {
                        var fi1 = _RVTSegments[i] as FamilyInstance;
                        var fi2 = _RVTSegments[i + 1] as FamilyInstance;
                        if (fi1 == null || fi2 == null)
                            continue;
                        var ext1 = fi1.ExtensionUtility;
                        var ext2 = fi2.ExtensionUtility;
                        if( ext1 == null || ext2 == null )
                            continue;
                        ext1.set_Extended(1, true);
                        ext2.set_Extended(0, true);
                    }
                    // Regenerates inside the transaction so the extended ends take effect before
                    // it commits.
                    doc.Regenerate();
                    return true;
                });

                // Emptying the list keeps a later call from extending the same elements again. It
                // is cleared even when it held fewer than two elements.
                _RVTSegments.Clear();
            }
        }

        #endregion

    }
}
