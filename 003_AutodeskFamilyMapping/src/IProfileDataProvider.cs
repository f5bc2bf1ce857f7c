/*
 * Declares the interface for looking up section profiles and Revit family names from a
 * FamilyDescriptor. It also holds the enums the mapping code shares: object kinds, profile
 * reference axes, countries and Revit versions.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.FamilyMapping
{
    public interface IProfileDataProvider
    {
        bool AllowFamilyMapping();
        IReadOnlyList<string> GetFamilyNames(String sectionClass);
        /// <summary>
        /// GetProfile and GetFamily report success through their bool result and pass the names
        /// back in out parameters.
        /// </summary>
        bool GetProfile(FamilyDescriptor descriptor, out String sectionClass, out String sectionSize);
        bool GetFamily(FamilyDescriptor descriptor, Country country, RevitVersion version, out String familyName, out String symbolName);
    }

    /// <summary>
    /// Kinds of objects that can be synchronized. Unknown comes first, so a default-initialized
    /// value is Unknown.
    /// </summary>
    public enum SyncObjectType
    {
        Unknown,
        Wall,
        Slab,
        ContinuousFooting,
        Beam,
        Column,
        IsolatedFooting,
        Load,
        Joint,
	    Node,		//I-Support
	    SpecialPart,	//I-Support
        Hole,
        Plate,
        Support,
        Grid,
        Bolt,
        Anchor,
        Weld,
        CustomJoint,
        Feature,
        POLYBEAM,
        Opening,
        CuttingPlane,
        Cope,
        Modifier,
        SyncCADObjectType,
        SyncBeamPartObjectType,
        SyncPointVertebraeObjectType,
        SyncRebarObjectType,
        SyncRoofObjectType,
        SyncWallObjectType
    }

    /// <summary>
    /// The first nine values form a three-by-three grid read row by row from top left, so the
    /// center is 4; kContourCenter lies outside that grid.
    /// </summary>
    public enum GeomRefAxis
    {
        kUpperLeft = 0,
        kUpperSys,
        kUpperRight,
        kMidLeft,
        /// <summary>
        /// This center value is the default reference axis in FamilyProfileData; kContourCenter is
        /// the fixed choice on the column dynamic path.
        /// </summary>
        kSysSys,
        kMidRight,
        kLowerLeft,
        kLowerSys,
        kLowerRight,
        kContourCenter,
    }

    public enum Country
    {
        Unknown,
        UK,
        Canada,
        FRA,
        Romania,
        US,
        GER,
        Australia,
        CZE,
        PL,
        ITA,
        Russia,
        SPA,
        Benelux,
        CHS,
        HUN,
        JPN
    }

    /// <summary>
    /// Numbering starts at 1, and Current aliases Revit2020, so the two compare equal.
    /// </summary>
    public enum RevitVersion
    {
        kUnknown = 1,
        k2009 = 2,
        k2010 = 3,
        k2011 = 4,
        k2012 = 5,
        k2013 = 6,
        Revit2020 = 7,
        /// <summary>The version this library maps for.</summary>
        Current = Revit2020,
    }
}
