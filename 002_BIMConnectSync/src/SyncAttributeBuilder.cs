/*
 * Describes, for each GREX object type, which attributes are synchronised and how. Each
 * Build...Desc method creates a new GRTCSyncGTCGREXTypeDesc with the GREX type name, a display
 * name looked up from resources and a list of attribute descriptions made by BuildAttribute.
 * BuildSyncTypeDesc picks the builder through MapDescObjectType, and the command's AddTypeDesc
 * hands the results to the sync manager. Every description starts with the element type attribute,
 * flagged as not evaluated by the host application.
 */
using BIMConnect;
using BIMConnect.ExtensibleStorage;
using System;
using System.Collections.Generic;

namespace BIMConnectSync
{
    public static class SyncAttributeBuilder
    {
        /// <summary>
        /// Internal attribute names. BuildAttribute uses each one both as InternalAttName and as
        /// the name of the attribute's single method description.
        /// </summary>
        public const string ATT_NAME_THICKNESS = "Thickness";
        public const string ATT_NAME_RELEASESTART = "ReleaseStart";
        public const string ATT_NAME_RELEASEEND = "ReleaseEnd";
        public const string ATT_NAME_EFFORTS = "Efforts...";
        public const string ATT_NAME_ELEMENTTYPE = "Element type";
        public const string ATT_NAME_TYPE = "Type";
        public const string ATT_NAME_MATERIAL = "Material";
        public const string ATT_NAME_ANGLE = "Angle";
        public const string ATT_NAME_POSITION = "Position";
        public const string ATT_NAME_JOINT_PARAMETERS = "Connection parameters";
        public const string ATT_NAME_APPROVAL_STATUS = "Approval status";
        public const string ATT_LINESX_GRID = "Grid Group Details";
        public const string ATT_LINESY_GRID = "Grid Group Details (second)";

        /// <summary>
        /// attributeName is a resource key, so AttName is the text looked up for it. For example,
        /// BuildAttribute("S110", ATT_NAME_THICKNESS, true) gives an attribute whose internal name
        /// and method name are both Thickness and whose EvaluatedByHostApp is true. Each call
        /// builds new description objects.
        /// </summary>
        public static AdvanceSyncGTCLib16.GRTCSyncGTCAttDesc BuildAttribute(string attributeName, string internalAttributeName, bool evaluatedByHostApp)
		{
            AdvanceSyncGTCLib16.GRTCSyncGTCAttDesc attDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCAttDesc();
			attDesc.AttName = BIMConnectResManager.GetString(attributeName);
			attDesc.InternalAttName = internalAttributeName;
			attDesc.EvaluatedByHostApp = evaluatedByHostApp;
			AdvanceSyncGTCLib16.GRTCSyncGTCMethodDesc methodDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCMethodDesc();
			methodDesc.MethodName = internalAttributeName;
			attDesc.addMethodDesc(methodDesc);
			return attDesc;
		}

		/// <summary>
		/// Each call runs the builder again and returns a new description; a name not in the map,
		/// such as GREXFoo, returns null.
		/// </summary>
		public static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildSyncTypeDesc(string objectName)
		{
			if (MapDescObjectType.ContainsKey(objectName))
				return MapDescObjectType[objectName]();
			return null;
		}

		/// <summary>
		/// Columns carry five attributes: element type and material, not evaluated by the host
		/// application, then type, angle and position, which are.
		/// </summary>
		private static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildColumnDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc detDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			detDesc.GREXTypeName = "GREXColumn";
			detDesc.UserTypeName = BIMConnectResManager.GetString("S108");

			detDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			detDesc.addAttDesc(BuildAttribute("S113", ATT_NAME_MATERIAL, false));
			detDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
			detDesc.addAttDesc(BuildAttribute("S116", ATT_NAME_ANGLE, true));
			detDesc.addAttDesc(BuildAttribute("S112", ATT_NAME_POSITION, true));
			return detDesc;
		}

		/// <summary>
		/// Same five attributes in the same order as columns; only the GREX type name and display
		/// name differ.
		/// </summary>
		private static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildBeamDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc detDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			detDesc.GREXTypeName = "GREXBeam";
			detDesc.UserTypeName = BIMConnectResManager.GetString("S109");

			detDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			detDesc.addAttDesc(BuildAttribute("S113", ATT_NAME_MATERIAL, false));
			detDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
			detDesc.addAttDesc(BuildAttribute("S116", ATT_NAME_ANGLE, true));
			detDesc.addAttDesc(BuildAttribute("S112", ATT_NAME_POSITION, true));
			return detDesc;
		}

		/// <summary>
		/// Walls carry only the element type and a host-evaluated thickness.
		/// </summary>
		private static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildWallDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc detDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			detDesc.GREXTypeName = "GREXWall";
			detDesc.UserTypeName = BIMConnectResManager.GetString("S102");
			detDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			detDesc.addAttDesc(BuildAttribute("S110", ATT_NAME_THICKNESS, true));
			return detDesc;
		}

		/// <summary>
		/// Same two attributes as walls.
		/// </summary>
		private static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildSlabDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc detDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			detDesc.GREXTypeName = "GREXSlab";
			detDesc.UserTypeName = BIMConnectResManager.GetString("S111");
			detDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			detDesc.addAttDesc(BuildAttribute("S110", ATT_NAME_THICKNESS, true));
			return detDesc;
		}

		/// <summary>
		/// Plates follow the wall pair with a material that is not host-evaluated and a
		/// host-evaluated position, in that order after thickness.
		/// </summary>
		private static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildPlateDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc detDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			detDesc.GREXTypeName = "GREXPlate";
			detDesc.UserTypeName = BIMConnectResManager.GetString("S103");
			detDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			detDesc.addAttDesc(BuildAttribute("S110", ATT_NAME_THICKNESS, true));
			detDesc.addAttDesc(BuildAttribute("S113", ATT_NAME_MATERIAL, false));
            detDesc.addAttDesc(BuildAttribute("S112", ATT_NAME_POSITION, true));
            return detDesc;
		}

		/// <summary>
		/// FootingC has element type and a host-evaluated type only, without the material that
		/// FootingI carries.
		/// </summary>
		private static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildFootingCDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc detDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			detDesc.GREXTypeName = "GREXFootingC";
			detDesc.UserTypeName = BIMConnectResManager.GetString("S106");
			detDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			detDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
			return detDesc;
		}

		/// <summary>
		/// FootingI carries element type and material, neither host-evaluated, then a
		/// host-evaluated type.
		/// </summary>
		private static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildFootingIDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc detDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			detDesc.GREXTypeName = "GREXFootingI";
			detDesc.UserTypeName = BIMConnectResManager.GetString("S105");

			detDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			detDesc.addAttDesc(BuildAttribute("S113", ATT_NAME_MATERIAL, false));
			detDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
			return detDesc;
		}

		/// <summary>
		/// Joints carry element type, then three host-evaluated attributes: type, connection
		/// parameters and approval status.
		/// </summary>
		private static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildJointDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc detDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			detDesc.GREXTypeName = "GREXJoint";
			detDesc.UserTypeName = BIMConnectResManager.GetString("S104");

			detDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			detDesc.addAttDesc(BuildAttribute("S107", ATT_NAME_TYPE, true));
			detDesc.addAttDesc(BuildAttribute("S117", ATT_NAME_JOINT_PARAMETERS, true));
            detDesc.addAttDesc(BuildAttribute("S118", ATT_NAME_APPROVAL_STATUS, true));
            return detDesc;
		}

		/// <summary>
		/// Public, unlike the other builders, so it can be called without going through the map.
		/// The grid's lines attribute uses the first grid group name, ATT_LINESX_GRID.
		/// </summary>
		public static AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc BuildGridDesc()
		{
			AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc gridDesc = new AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc();
			gridDesc.GREXTypeName = "GREXGrid";
			gridDesc.UserTypeName = BIMConnectResManager.GetString("S119");

			gridDesc.addAttDesc(BuildAttribute("S114", ATT_NAME_ELEMENTTYPE, false));
			gridDesc.addAttDesc(BuildAttribute("S120", ATT_LINESX_GRID, true));
			return gridDesc;
		}

		/// <summary>
		/// Keys are the GREX type names each builder writes into its description. The nine entries
		/// match the nine names AddTypeDesc iterates over, and lookups are case sensitive because
		/// the dictionary uses the default string comparer.
		/// </summary>
		private static Dictionary<string, Func<AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc>>
		MapDescObjectType = new Dictionary<string, Func<AdvanceSyncGTCLib16.GRTCSyncGTCGREXTypeDesc>>
		{
            {"GREXColumn", BuildColumnDesc},
            {"GREXBeam"  , BuildBeamDesc},
            {"GREXWall"  , BuildWallDesc},
            {"GREXSlab"  , BuildSlabDesc},
			{"GREXPlate" , BuildPlateDesc},
			{"GREXFootingC", BuildFootingCDesc},
			{"GREXFootingI", BuildFootingIDesc},
			{"GREXJoint" , BuildJointDesc},
            {"GREXGrid" , BuildGridDesc}
        };
	}
}
