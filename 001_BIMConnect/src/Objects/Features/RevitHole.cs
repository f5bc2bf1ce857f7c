/*
 * Abstract base for hole features passed between three forms: this object, an exchange-model
 * GREXHole, and Advance Steel connection hole features. It holds a coordinate system, hole
 * locations relative to that system, diameter, depth and hole type, with lengths kept in feet.
 * Values are converted to meters for the exchange model and to millimeters for Advance Steel.
 * GetGTCObject and SetFromGTC write and read the exchange object, SetFromAS reads an Advance Steel
 * feature, and CreateToAS makes one Advance Steel feature per location. Subclasses supply the
 * family name and the hole shape through CreateHole, and CreateEmpty picks the subclass from an
 * Advance Steel hole type.
 */
using System;
using System.Collections.Generic;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DotNetRole;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.FamilyMapping;
using Autodesk.Revit.DB;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Connection;
using Autodesk.AdvanceSteel.Contours;
using Autodesk.AdvanceSteel.Arrangement;
using BIMConnect.Utils;

namespace BIMConnect.Objects.Features
{
    public abstract class RevitHole : RevitFeatureBase
    {
        /// <summary>
        /// Family name
        /// </summary>
        public abstract string FamilyName { get; }

        /// <summary>
        /// Create corresponding hole in Advance Steel
        /// </summary>
        /// <returns></returns>
        protected abstract Hole CreateHole();

        /// <summary>
        /// Constructor
        /// </summary>
        protected RevitHole()
        {
            // Defaults are an identity system, no locations and one foot for diameter and depth.
            // HoleType is then overwritten by subclass constructors or by CreateEmpty.
            CS = Matrix3d.kIdentity;
            Locations = new List<Point3d>();
            Diameter = 1.0;
            Depth = 1.0;
            HoleType = eHoleType.BOLT_CLEARANCE; // default value
        }

        /// <summary>
        /// Feature type
        /// </summary>
        public override FeatureType FeatType
        {
            get { return FeatureType.Hole; }
        }

        /// <summary>
        /// Synchronization type
        /// </summary>
        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Hole; }
        }

        /// <summary>
        /// Coordinate system
        /// </summary>
        public Matrix3d CS { get; set; }

        /// <summary>
        /// List of element locations
        /// </summary>
        public List<Point3d> Locations { get; set; }

        /// <summary>
        /// Diameter
        /// </summary>
        public double Diameter { get; set; }

        /// <summary>
        /// Depth
        /// </summary>
        public double Depth { get; set; }

        /// <summary>
        /// Hole type
        /// </summary>
        public eHoleType HoleType { get; protected set; }

        /// <summary>
        /// Get IGRExObject from BIMConnect object
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public override IGREXObject GetGTCObject(GREXModel model)
        {
            GREXHole hole = new GREXHoleClass();
            // SetInfo fills the data shared by all features before the hole-specific fields are
            // added.
            SetInfo(hole);

            // Coordinate system
            hole.CoordinateSystem = CS.FeetToMeter().ToCoordinateSystem();

            // Locations
            foreach (Point3d relativePoint in Locations)
            {
                // Locations stay relative to CS; each one is only converted from feet to meters.
                hole.AddLocation(relativePoint.FeetToMeter().ToGeometryPoint());
            }

            // Diameter
            hole.Diameter = Diameter.FeetToMeter();

            // Depth
            hole.Depth = Depth.FeetToMeter();

            // Hole type
            hole.Type = HoleType;

            return hole;
        }

        /// <summary>
        /// Set BIMConnect object from IGRExObject
        /// </summary>
        /// <param name="grexObject">IGREXObject with connection information</param>
        /// <returns></returns>
        public override bool SetFromGTC(IGREXObject grexObject)
        {
            base.SetFromGTC(grexObject);
            // The base class reads the common data first. The object is then treated as a GREXHole
            // for the hole fields.
            GREXHole hole = grexObject as GREXHole;

            // The exchange system is converted from meters to feet and then transformed by
            // OwnerCS.
            CS = hole.CoordinateSystem.ToMatrix3d().MeterToFeet();
            CS = CS.TransformBy(this.OwnerCS);

            // Locations
            for (int i = 0; i < hole.NbOfLocations; i++)
            {
                // Points are appended to whatever Locations already holds.
                Locations.Add(hole.get_Location(i).ToPoint3d().MeterToFeet());
            }

            // Diameter
            Diameter = hole.Diameter.MeterToFeet();

            // Depth
            Depth = hole.Depth.MeterToFeet();

            // Hole type
            HoleType = hole.Type;

            Id = hole.ID;

            return true;
        }

        /// <summary>
        /// Set data from Advance Steel connection
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="fo">Advance Steel hole feature</param>
        public override void SetFromAS(Document doc, FeatureObject fo)
        {
            base.SetFromAS(doc, fo);

            // Element origins come back in millimeters. Multiplying by the inverse of the feature
            // CS makes them relative to that CS, the same relative form GetGTCObject writes and
            // CreateToAS reads.
            ConnectionHoleFeature holeFeature = fo as ConnectionHoleFeature;
            Point3d[] Points;
            holeFeature.GetElementOrigins(out Points);
            Matrix3d inverseCs = holeFeature.CS.GetInverse();
            for (int i = 0; i < Points.Length; i++)
            {
                Point3d point = new Point3d(Points[i]);
                point = point.TransformBy(inverseCs);
                Locations.Add(point.MMToFeet());
            }
            
            // The stored CS combines OwnerCS with the feature CS converted to feet.
            this.CS = this.OwnerCS * holeFeature.CS.MMToFeet();
            this.Diameter = holeFeature.Hole.Diameter.MMToFeet();
            this.Depth = holeFeature.Depth.MMToFeet();
        }

        /// <summary>
        /// Returns the unique ids of the created features. The list is empty for a null element, or
        /// for an element that is neither Plate nor Beam.
        /// </summary>
        public List<Guid> CreateToAS(AtomicElement atomicElement)
        {
            List<Guid> locIdList = new List<Guid>();
            if (atomicElement == null)
            {
                return locIdList;
            }

            // Each location's x and y are laid out on the CS plane, and its z is dropped. Example:
            // origin (100,0,0) mm with unit X and Y axes, and a location of (50,20,5) mm, gives
            // the point (150,20,0).
            Matrix3d csInMM = this.CS.FeetToMM();
            foreach (Point3d location in this.Locations)
            {
                Point3d csOrigin;
                Vector3d csX, csY, csZ;
                csInMM.GetCoordSystem(out csOrigin, out csX, out csY, out csZ);

                Point3d locationInMM = location.FeetToMM();
                Point3d locationOnVertex = csOrigin + locationInMM.x * csX + locationInMM.y * csY; // Computed as if CSOrigin is (0,0,0)
                Matrix3d locOnVertexCoordSys = new Matrix3d();
                // Each hole gets its own system, placed at that point with the original axes.
                locOnVertexCoordSys.SetCoordSystem(locationOnVertex, csX, csY, csZ);

                ConnectionHoleFeature asHole = null;
                if (atomicElement is Plate)
                    asHole = new ConnectionHolePlate(atomicElement as Plate, locOnVertexCoordSys);
                else if (atomicElement is Beam)
                    asHole = new ConnectionHoleBeam(atomicElement as Beam, locOnVertexCoordSys, Beam.eEnd.kEnd2);
                if (asHole != null)
                {
                    // A 1-by-1 arranger puts a single hole in each feature; the loop over
                    // locations provides the count.
                    asHole.Arranger = new RectangularArranger(new Matrix2d(), 0.0, 0.0, 1, 1);
                    asHole.Hole = this.CreateHole();
                    asHole.Role = this.JointTransferID;

                    atomicElement.AddFeature(asHole);
                    locIdList.Add(asHole.GetUniqueId());
                }
            }
            return locIdList;
        }

        /// <summary>
        /// Round and slotted types map to subclasses whose constructors set HoleType. The five
        /// countersink and inverted-bolt types map to RevitExtendedHole with an explicit HoleType.
        /// Any other type returns null.
        /// </summary>
        public static RevitHole CreateEmpty(Hole.eHoleType type)
        {
            RevitHole transientObject = null;
            switch (type)
            {
                case Hole.eHoleType.kRound:
                    transientObject = new RevitRoundHole();
                    break;
                case Hole.eHoleType.kSlotted:
                    transientObject = new RevitSlottedHole();
                    break;
                case Hole.eHoleType.kInvertedCountersinkAlongLengthNoShaft:
                    transientObject = new RevitExtendedHole();
                    transientObject.HoleType = eHoleType.EXT_ROUNDED_END;
                    break;
                case Hole.eHoleType.kInvertedCountersinkAcrossLengthNoShaft:
                    transientObject = new RevitExtendedHole();
                    transientObject.HoleType = eHoleType.EXT_RECTANGULAR;
                    break;
                case Hole.eHoleType.kCountersinkAcrossLengthWithShaft:
                    transientObject = new RevitExtendedHole();
                    transientObject.HoleType = eHoleType.EXT_TWO_SIDED_RECTANGULAR;
                    break;
                case Hole.eHoleType.kCountersinkAlongLengthWithShaft:
                    transientObject = new RevitExtendedHole();
                    transientObject.HoleType = eHoleType.EXT_TWO_SIDED_ROUNDED_END;
                    break;
                case Hole.eHoleType.kInvertedBolt:
                    transientObject = new RevitExtendedHole();
                    transientObject.HoleType = eHoleType.EXT_INVERTED_SLOT;
                    break;
            }
            return transientObject;
        }
    }
}
