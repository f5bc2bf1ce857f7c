/*
 * Reads attribute values from exchange-model objects by attribute name. m_FunctionDict maps each
 * name to a static reader, and GetValue looks the name up and calls that reader. GetValue returns
 * null for an unknown name, for null or empty input, and for any exception a reader throws. Each
 * reader checks the object's runtime interface and returns null, an empty string or false when the
 * object is not a kind it handles. Readers that format lengths, angles or points fetch the active
 * Revit document through RevitLinkUtils and format against it.
 */
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using BIMConnect.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.FamilyMapping.FamilyProfile;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Mapping;

namespace BIMConnectSync
{
	/// <summary>
	/// collection of methods for reading attributes from GRX models.
	/// all methods are static methods.
	/// satisfies the pattern: keyword- method 
	/// the collection is mapped for future accesses
	/// </summary>
	public partial class AttributeGetter
	{
		/// <summary>
		/// static dictionary containing attribute - function pairs.
		/// most if not all of the static functions should be added to the collection
		/// </summary>
		private static Dictionary<string, Func<object, object>> m_FunctionDict = new Dictionary<string, Func<object, object>>()
		{
			{ "Type", GetType },
			{ "Material", GetMaterial },
			{ "Position", GetPosition },
			{ "Angle", GetAngle },
			{ "Thickness", GetThickness },
			{ "Approval status", GetApprovalStatus },
			{ "Connection parameters", GetJointParameters },
			{ "Grid Group Details", GetGridLinesX },
			{ "Grid Group Details (second)", GetGridLinesY },
		};

		#region staticFunctionCollectionHere
      
		/// <summary>
		/// uses the variable functionDict for retrieving attribute values. is the bridge between live code and models
		/// </summary>
		/// <param name="attributeName"></param>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static object GetValue( string attributeName, object obj )
		{
			// Stays null when the name or object is missing, when the name is not registered, or
			// when the reader throws.
			object readValue = null;
			if ( !string.IsNullOrEmpty( attributeName ) && obj != null )
			{
				try
				{
					// Lookup uses the dictionary's default case-sensitive comparer, so "type" does
					// not match "Type" and yields null.
					if ( m_FunctionDict.ContainsKey( attributeName ) )
					{
						object readVal = m_FunctionDict[attributeName]( obj );
						if ( obj != null )
							readValue = readVal;
					}
				}
				catch ( Exception ex )
				{
				}
			}
			return readValue;
		}
      
		/// <summary>
		/// returns a type string based on any given object.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static object GetType( object obj )
		{
			if ( obj == null )
				return null;
			// Only steel lines produce a string here; any other line returns its start section
			// object itself, not a name.
			if ( obj is IGREXLine )
			{
				var line = (IGREXLine)obj;

				var section = line.SectionStart;
				// The material is read through RevitLinkUtils.TryCatch, and a null result sends
				// the line to the non-steel return below.
				var material = RevitLinkUtils.TryCatch(() => line.Material);

				// Check if it is a steel member
				if ( material!= null && material.MaterialType == eMaterialType.eMaterial_Steel )
				{
					// Upper-casing lets "r" and "c" match as well; a null or empty Class falls
					// through to section.Name.
					var sectionType = section.Class?.ToUpperInvariant();
					if ( !string.IsNullOrEmpty( sectionType ) )
					{
						// Specific logic for angles to return R307x308x19
						if ( sectionType.Equals( "R" ) || sectionType.Equals( "C" ))
						{
							// Angle
							double width = 0.0;
							double depth = 0.0;

							// Class R takes width and depth from WebWidth and WebHeight, while
							// class C reads WebWidth for both.
							if ( sectionType.Equals( "R" ) )
							{
								width = section.get_DoubleParameter( "WebWidth" );
								depth = section.get_DoubleParameter( "WebHeight" );
							}
							else if ( sectionType.Equals( "C" ) )
							{
								width = section.get_DoubleParameter( "WebWidth" );
								depth = section.get_DoubleParameter( "WebWidth" );
							}

							// Depth is written before width, and the prefix is "R" for both
							// classes: depth 307 and width 308 give "R307x308". ToString uses the
							// current culture, so decimals may appear with a comma.
							return "R" + depth.ToString() + "x" + width.ToString();
						}
					}

					// Steel sections of any other class, or with an empty Class, are identified by
					// their Name.
					return section.Name;
				}
				
				return section;
			}
			else if ( obj is IGREXFootingI )
			{
				var footing = obj as IGREXFootingI;
				double width, length, height;
				// get_Volume returns the three dimensions through out parameters. With N2, the
				// values 1.5, 2 and 0.4 give "Footing1.50x2.00x0.40", and group separators follow
				// the current culture.
				footing.get_Volume( out width, out length, out height );
				return "Footing" + width.ToString( "N2" ) + "x" + length.ToString( "N2" ) + "x" + height.ToString( "N2" );
			}
			else if ( obj is IGREXJoint )
			{
				return (obj as IGREXJoint).InternalName;
			}
			return null;
		}
      
		/// <summary>
		/// Returns a material effect name based on a given object 
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static object GetMaterial( object obj )
		{
			if (obj == null )
				return null;
#region V2 code
			// Non-member objects, and members whose material read returns null, yield the empty
			// string rather than null.
			var profileType = string.Empty;

			if ( obj is IGREXMember )
			{
				var member = obj as IGREXMember;
				var material = RevitLinkUtils.TryCatch(() => member.Material);
				if ( material != null )
				{
					profileType = material.Name;
					string bestMatch;
					// When GetALDENORMaterial reports a match, bestMatch replaces the raw material
					// name; otherwise the raw name is kept.
					if ( MappingUtils.GetALDENORMaterial(material.Name, out bestMatch) )
					{
						profileType = bestMatch;
					}
				}
			}
			return profileType;
#endregion
		}
      
		/// <summary>
		/// returns thickness associated with a given model object.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static object GetThickness( object obj )
		{
			if ( obj == null )
				return null;

			// The active document is fetched before the type check, for every non-null object.
			var document = RevitLinkUtils.getActiveDocument( RevitLinkUtils.App );

			if ( obj is IGREXSurface )
			{
				// The surface thickness is formatted as a length in the document's units.
				return ( (IGREXSurface)obj ).Thickness.FormatLength( document );
			}
			return null;
		}
      
		/// <summary>
		/// returns the angle associated with known model objects
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static object GetAngle( object obj )
		{
			if ( obj == null )
				return null;

			var document = RevitLinkUtils.getActiveDocument( RevitLinkUtils.App );
			// Remains null for anything other than a beam or column, which makes the method return
			// null.
			IFamilyProfileDataProvider aldenorData = null;

			if ( obj is GREXBeam )
			{
				var beam = obj as GREXBeam;

				// The section's Standard is preferred as the family name, with Class used when
				// Standard is empty.
				var sectionName = string.IsNullOrEmpty( beam.SectionStart.Standard ) ? beam.SectionStart.Class : beam.SectionStart.Standard;

				var material = RevitLinkUtils.TryCatch(() => beam.Material);

				var info = new FamilyInfoImpl( SyncObjectType.Beam, 
					sectionName, 
					beam.SectionStart.Name, 
					beam.SectionStart.Class, 
					true, 
					beam.SectionStart is IGREXSectionType );
				// The beam profile data wraps the beam together with its family info; the angle is
				// read from it below.
				aldenorData = new GTCBeamProfileData( beam, info );
			}
			else if ( obj is GREXColumn )
			{
				var column = obj as GREXColumn;

				var sectionName = string.IsNullOrEmpty( column.SectionStart.Standard ) ? column.SectionStart.Class : column.SectionStart.Standard;

				var material = RevitLinkUtils.TryCatch(() => column.Material);

				var info = new FamilyInfoImpl( SyncObjectType.Column,
					sectionName,
					column.SectionStart.Name,
					column.SectionStart.Class,
					true,
					column.SectionStart is IGREXSectionType );
				aldenorData = new GTCColumnProfileData( column, info );
			}

			// The angle comes from the computed profile data and is formatted with the document's
			// angle settings.
			if ( aldenorData != null )
				return aldenorData.GetProfileData().Angle.FormatAngle( document );
			else
				return null;
		}
      
		/// <summary>
		/// Returns a joint's approval status as its enum name with the leading 'e' removed, e.g.
		/// eProposed becomes "Proposed"; objects that are not IGREXJoint2 give null.
		/// </summary>
		public static object GetApprovalStatus( object obj )
		{
			if ( obj == null )
				return null;

			string approvalStatus = null;
			if ( obj is IGREXJoint2 )
			{
				var joint2 = obj as IGREXJoint2;
				// Any status above eBolted is written back to the joint as eProposed before the
				// name is read, so this reader changes the model object.
				if ( joint2.ApprovalStatus > eApprovalStatus.eBolted )
					joint2.ApprovalStatus = eApprovalStatus.eProposed;
				approvalStatus = Enum.GetName( typeof( eApprovalStatus ), joint2.ApprovalStatus ).TrimStart( 'e' );
			}
			return approvalStatus;
		}

		/// <summary>
		/// Lists the grid's X axes in the order from OrderGridAxesList, skipping axes that
		/// RevitGrid_ShouldIgnoreAxis rejects. A grid with no X lines returns the bool false, and a
		/// non-grid object returns an empty string.
		/// </summary>
		public static object GetGridLinesX( object obj )
		{
			if ( obj == null )
				return null;

			var document = RevitLinkUtils.getActiveDocument( RevitLinkUtils.App );
			string value = "";
			var sGridLines = new List<object>();
			if ( obj is GREXGrid )
			{
				var grp = (GREXGrid)obj;
				if ( grp.NbOfXGridLines <= 0 )
					return false;
				if ( grp.NbOfXGridLines >= 1 )
				{
					IList<IGREXGridLine> gridLinesX = new List<IGREXGridLine>();
					for ( int i = 0; i < grp.NbOfXGridLines; i++ )
					{

						gridLinesX.Add( grp.get_GridLineX( i ) as IGREXGridLine );
					}

					// Axes are sorted before formatting, so the output order follows
					// OrderGridAxesList and not the grid's own indices.
					gridLinesX = RevitLinkUtils.OrderGridAxesList( gridLinesX );

					foreach ( var gridLinex in gridLinesX )
					{
						if ( RevitLinkUtils.RevitGrid_ShouldIgnoreAxis( gridLinex ) )
							continue;
						// Each entry reads Name(start;end) plus a trailing space; each point is
						// formatted in 2D by Format2D in document units, with "," between its
						// coordinates.
						string val = gridLinex.Name
						             + "("
						             + ( gridLinex.Start ).ToXYZ()
							             .Format2D( document, "," ) + ";"
						             + ( gridLinex.End ).ToXYZ()
							             .Format2D( document, "," ) + ") ";

						value += val;
						sGridLines.Add(val);
					}

					// When every axis is ignored, the marker "#@#@#@#@#@" is returned instead of
					// an empty string.
					if ( string.IsNullOrEmpty( value ) )
						value = "#@#@#@#@#@";
				}
				else
					return false;
			}
			return value;
		}

		/// <summary>
		/// Mirrors GetGridLinesX for the Y axes, with the same false, empty-string and marker
		/// results.
		/// </summary>
		public static object GetGridLinesY( object obj )
		{
			if ( obj == null )
				return null;
			var document = RevitLinkUtils.getActiveDocument( RevitLinkUtils.App );

			string value = "";
			if ( obj is GREXGrid )
			{
				var gridGroup = (GREXGrid)obj;
				if ( gridGroup.NbOfYGridLines <= 0 )
					return false;
				if ( gridGroup.NbOfYGridLines >= 1 )
				{
					IList<IGREXGridLine> gridLinesY = new List<IGREXGridLine>();

					for ( int i = 0; i < gridGroup.NbOfYGridLines; i++ )
					{
						gridLinesY.Add( gridGroup.get_GridLineY( i ) as IGREXGridLine );
					}
					gridLinesY = RevitLinkUtils.OrderGridAxesList( gridLinesY );

					foreach ( var gridLiney in gridLinesY )
					{
						if ( RevitLinkUtils.RevitGrid_ShouldIgnoreAxis( gridLiney ) )
							continue;

						value = value + gridLiney.Name + "("
						        + ( gridLiney.Start ).ToXYZ()
							        .Format2D( document, "," ) + ";"
						        + ( gridLiney.End ).ToXYZ()
							        .Format2D( document, "," ) + ") ";
					}

					if ( string.IsNullOrEmpty( value ) )
						value = "#@#@#@#@#@";
				}
				else
					return false;
			}
			return value;
		}

		#endregion

		/// <summary>
		/// returns the object itself when it is a joint.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static object GetJointParameters( object obj )
		{
			// Returns the joint object itself rather than a derived value; the type test already
			// rules out null.
			if ( obj != null && obj is IGREXJoint ) return obj;
			return null;
		}

	}
}
