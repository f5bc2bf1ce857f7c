using System.Collections.Generic;
using System.Linq;
using ADVANCEEXCHANGEMODELLib16;
using Autodesk.Revit.DB;
using BIMConnect.Utils;

namespace BIMConnectSync
{
	public partial class AttributeGetter
	{
		/// <summary>
		/// The position of a beam, column or plate in the form AttributeSetter.SetPosition takes it back, as text in the
		/// active document's length unit ("x,y,z" per point, points separated by ";"): a beam's CAD start and end, and
		/// for a curved beam the middle point its bulge gives; a column's physical start and end; a plate's outline
		/// shifted by its offset, a point followed by "(bulge)" where its segment is an arc. Other objects give null.
		/// </summary>
		public static object GetPosition( object obj )
		{
			if ( obj == null )
				return null;

			var document = RevitLinkUtils.getActiveDocument( RevitLinkUtils.App );
			var points = new List<string>();
			if ( obj is IGREXBeam )
			{
				var beam = obj as IGREXBeam;
				points.Add( FormatPoint( beam.CADStart.ToXYZ(), document ) );
				points.Add( FormatPoint( beam.CADEnd.ToXYZ(), document ) );
				var middle = RevitLinkUtils.GetMidPoint( beam );
				if ( middle != null )
					points.Add( FormatPoint( middle, document ) );
			}
			else if ( obj is IGREXColumn )
			{
				var profile = new ProfileHelper( obj as IGREXColumn );
				points.Add( FormatPoint( profile.GetPhysStartPoint().ToXYZ(), document ) );
				points.Add( FormatPoint( profile.GetPhysEndPoint().ToXYZ(), document ) );
			}
			else if ( obj is IGREXPlate )
			{
				var plate = obj as IGREXPlate;
				var shift = plate.Normal.ToXYZ().Multiply( plate.Offset );
				for ( int i = 0; i < plate.NbOfPoints; i++ )
				{
					var bulge = plate.get_Bulge( i );
					points.Add( FormatPoint( plate.get_Point( i ).ToXYZ().Add( shift ), document )
					            + ( bulge != 0.0 ? "(" + bulge.ToString( System.Globalization.CultureInfo.InvariantCulture ) + ")" : "" ) );
				}
			}
			else
				return null;

			return string.Join( ";", points );
		}

		private static string FormatPoint( XYZ point, Document document )
		{
			return point.Format2D( document, "," ) + "," + point.Z.FormatLength( document );
		}
	}
}
