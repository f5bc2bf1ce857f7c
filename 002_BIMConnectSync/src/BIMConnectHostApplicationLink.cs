using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.FamilyMapping;
using Autodesk.FamilyMapping.Utils;
using Autodesk.IndexingService;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.UI;
using ADVANCEEXCHANGEMODELLib16;
using AdvanceSyncGTCLib16;
using BIMConnect;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Objects;
using BIMConnect.Utils;
using RvtDwgAddon;
namespace BIMConnectSync
{

  /// <summary>
  /// BIMConnect Host Application Link
  /// </summary>
  [Guid("3267E7C6-BCC5-4e6d-BD5C-A3051F4A1C78")]
  public class BIMConnectHostApplicationLink : IGRTCHostAppToSyncGTCLink2, IGRTCHostAppToSyncGTCLink, IGRTCHostAppToSyncGTCLink4, IGRTCHostAppToSyncGTCLink5, IGTCSyncFilter
  {
    public const string GREX_TYPE_GRID = "GREXGrid";

    public const int TIDB_ATT_LOADS_MODIFIED = 1000;

    public const int TIDB_ATT_LOADS_IDENT = 1001;

    public const int TIDB_ATT_LOADS_HOSTAPP = 1002;

    public const int TIDB_ATT_LOADS_FILE = 1003;

    public const int TIDB_ATT_UNSUPPORTED = 1004;

    public const int TIDB_ATT_UNSUPPORTED_HOSTAPP = 1005;

    public const int TIDB_ATT_UNSUPPORTED_FILE = 1006;

    public const int TIDB_ATT_TORSOR_MODIFIED = 1007;

    public const int TIDB_ATT_TORSOR_IDENT = 1008;

    public const int TIDB_ATT_TORSOR_HOSTAPP = 1009;

    public const int TIDB_ATT_TORSOR_FILE = 1010;

    public const int TIDB_ELEMENTTYPE_BEAM_HOSTAPP = 1011;

    public const int TIDB_ELEMENTTYPE_BEAM_FILE = 1012;

    public const int TIDB_ELEMENTTYPE_BEAM = 1013;

    public const int TIDB_ELEMENTTYPE_COLUMN_HOSTAPP = 1014;

    public const int TIDB_ELEMENTTYPE_COLUMN_FILE = 1015;

    public const int TIDB_ELEMENTTYPE_COLUMN = 1016;

    public const int TIDB_ELEMENTTYPE_SLAB_HOSTAPP = 1017;

    public const int TIDB_ELEMENTTYPE_SLAB_FILE = 1018;

    public const int TIDB_ELEMENTTYPE_SLAB = 1019;

    public const int TIDB_ELEMENTTYPE_WALL_HOSTAPP = 1020; 
    
    public const int TIDB_ELEMENTTYPE_WALL_FILE = 1021;

    public const int TIDB_ELEMENTTYPE_WALL = 1022;

    public const int TIDB_ELEMENTTYPE_MODEL = 1023;

    public const int TIDB_ELEMENTTYPE_MATERIAL = 1024;

    public const int TIDB_ELEMENTTYPE_LEVEL = 1025;

    public const int TIDB_ELEMENTTYPE_NODE = 1026;

    public const int TIDB_ELEMENTTYPE_JOINT = 1027;

    public const int TIDB_ELEMENTTYPE_WALL_INCOMP = 1028;

    public const int TIDB_ELEMENTTYPE_SLAB_INCOMP = 1029;

    public const int TIDB_ELEMENTTYPE_COLUMN_INCOMP = 1030;

    public const int TIDB_ELEMENTTYPE_BEAM_INCOMP = 1031;

    public const int TIDB_ELEMENTTYPE_FOOTINGI_HOSTAPP = 1032;

    public const int TIDB_ELEMENTTYPE_FOOTINGI_FILE = 1033;

    public const int TIDB_ELEMENTTYPE_FOOTINGI = 1034;

    public const int TIDB_ELEMENTTYPE_FOOTINGI_INCOMP = 1035;

    public const int TIDB_ELEMENTTYPE_FOOTINGC_HOSTAPP = 1036;

    public const int TIDB_ELEMENTTYPE_FOOTINGC_FILE = 1037;

    public const int TIDB_ELEMENTTYPE_FOOTINGC = 1038;

    public const int TIDB_ELEMENTTYPE_FOOTINGC_INCOMP = 1039;

    public const int TIDB_SYNC_COLUMN_ATTRIBUTES = 1040;

    public const int TIDB_SYNC_BEAM_ATTRIBUTES = 1041;

    public const int TIDB_SYNC_SLAB_ATTRIBUTES = 1042;

    public const int TIDB_SYNC_WALL_ATTRIBUTES = 1043;

    public const int TIDB_SYNC_FOOTINGC_ATTRIBUTES = 1044;

    public const int TIDB_SYNC_FOOTINGI_ATTRIBUTES = 1045;

    public const int TIDB_ELEMENTTYPE_GRID_HOSTAPP = 1046;

    public const int TIDB_ELEMENTTYPE_GRID_FILE = 1047;

    public const int TIDB_ELEMENTTYPE_GRID = 1048;

    public const int TIDB_ELEMENTTYPE_GRID_INCOMP = 1049;

    public const int TIDB_SYNC_GRID_ATTRIBUTES = 1050;

    private ADVANCEEXCHANGEMODELLib16.GREXModel _gtcHostModel;

    private List<int> _ignoreIds;

    /// <summary>
    /// It is necessary to use SetForegroundWindow method to bring Revit window
    /// to the foreground, because it does not become foreground window automatically
    /// when, for example, performing update synchronization.
    /// </summary>
    /// <param name="hWnd"></param>
    /// <returns></returns>
    [DllImport("USER32.DLL")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// BIMConnectHostApplicationLink.
    /// </summary>
    /// <param name="uiApp"></param>
    public BIMConnectHostApplicationLink(UIApplication uiApp)
    {
      App = uiApp;
      Manager = new RequestManager();
      _ignoreIds = new List<int>();
    }

    /// <summary>
    /// Create Synchronizer's host application model	
    /// </summary>
    public void BuildAppHostModel()
    {
      // A new model is built on each call, replacing the one getHostAppModel returns.
      _gtcHostModel = new ADVANCEEXCHANGEMODELLib16.GREXModelClass();

      var exporter = new BIMConnectExporter(false);
      exporter.Export(App, _gtcHostModel, "");

      // Materials are registered from the freshly exported objects, so the material lookups used
      // later during creation see this model's materials.
      RevitMaterials.SetFromGTC(((object[])_gtcHostModel.Objects).Cast<IGREXObject>());
    }

    /// <summary>
    /// The UIApplication of the host application. 
    /// </summary>
    public UIApplication App { get; private set; }

    /// <summary>
    /// The manager of queued requests.
    /// </summary>
    public RequestManager Manager { get; private set; }

    /// <summary>
    /// This method needs to be overridden to allow the DLL
    /// to retrieve a handle to the properly-loaded resource.
    /// </summary>
    /// <returns></returns>
    public IntPtr getResourceHandle()
    {
      return BIMConnectSyncResWrap.GetResourceModuleHandle();
    }

    /// <summary>
    /// Returns the value of attribute.
    /// </summary>
    /// <param name="strAttName">Attribute name</param>
    /// <param name="strGREXType">GREX type name for object</param>
    /// <param name="varGREXValues">The attribute value in array format</param>
    /// <returns>
    /// In case of success returns instance of the attribute.
    /// In case of failure returns NULL value.
    /// </returns>
    public object getAttributeValue(string strAttName,string strGREXType, object varGREXValues)
    {
      // A single value is returned as is; an empty array yields the GREX type name for "Element
      // type" and null otherwise; two or more values also yield null.
      var values = (object[])varGREXValues;

      if (values.GetLength(0) == 0)
      {
        return strAttName == "Element type" ? (object)strGREXType : null;
      }

      return values.GetLength(0) == 1 ? values[0] : null;
    }

    /// <summary>
    /// Converts instance of attribute to string. 
    /// This string is displayed in host application. 
    /// </summary>
    /// <param name="strAttName">Attribute name.</param>
    /// <param name="strGREXType">GREX type name.</param>
    /// <param name="varValue">Instance of attribute.</param>
    /// <param name="ff">Formatting mode (flag).</param>
    /// <returns>If this method succeeds, in case of success returns the string 
    /// representation of the attribute. In case of fail returns empty string.</returns>
    public string formatAttributeValue(string strAttName, string strGREXType, object varValue, FormatFor ff)
    {
      var strValue = string.Empty;

      // X for the missing values (see #16335)
      if (varValue == null)
      {
        strValue = "X";
      }
      else if (varValue is IGREXMaterial || varValue is IGREXSection)
      {
        strValue = varValue.GetPropertyValue<string>("Name");
      }
      else if (varValue is string)
      {
        strValue = Convert.ToString(varValue);
      }
      else if (varValue is int)
      {
        strValue = varValue.ToString();
      }
      else if (varValue is double)
      {
        // Only "Thickness" is formatted as a length in the active document's units; every other
        // double is shown as a plain number.
        if (strAttName == "Thickness")
        {
          var doc = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
          strValue = ((double)varValue).FormatLength(doc);
        }
        else
        {
          strValue = Convert.ToString(varValue);
        }
      }
      else if (varValue is bool)
      {
        strValue = ((bool)varValue) ? "true" : "false";
      }
      else if (ff == 0 && strAttName == "Efforts...")
      {
        // do not allow modification attribute see #17349
        strValue = string.Empty;
      }

      return strValue;
    }

    /// <summary>
    /// Provides resource ID of bitmap for requested attribute.
    /// </summary>
    /// <param name="strAttName">Attribute name.</param>
    /// <param name="strGREXType">GREX type name for object.</param>
    /// <param name="abt">Type of bitmap for attribute.</param>
    /// <returns>
    /// In case of success returns resource ID of bitmap for attribute. 
    /// In case of failure returns zero value.
    /// </returns>
    public int getBMPResIDForAtt(string strAttName, string strGREXType, AttBitmapType abt)
    {
      // A null name or type returns 0, meaning no bitmap, before the resource table is consulted.
      if (strAttName == null || strGREXType == null)
      {
        return 0;
      }

      var returnValue = 0;

      // #16162 category should be treated differently see DefineTypeName in Synchro Object
      if (strAttName.CompareTo("Element type") != 0)
      {
        switch (abt)
        {
          case AttBitmapType.abtIncompatible:
            returnValue = TIDB_ATT_UNSUPPORTED;
            return BIMConnectSyncResWrap.TranslateResourceId(returnValue);

          case AttBitmapType.abtUnsupported:
            returnValue = TIDB_ATT_UNSUPPORTED;
            return BIMConnectSyncResWrap.TranslateResourceId(returnValue);

          case AttBitmapType.abtUnsupportedHostApp:
            returnValue = TIDB_ATT_UNSUPPORTED_HOSTAPP;
            return BIMConnectSyncResWrap.TranslateResourceId(returnValue);

          case AttBitmapType.abtUnsupportedFile:
            returnValue = TIDB_ATT_UNSUPPORTED_FILE;
            return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
      }

      if (strAttName.CompareTo("Efforts...") == 0)
      {
        switch (abt)
        {
          case AttBitmapType.abtHostApp:
            returnValue = TIDB_ATT_LOADS_HOSTAPP;
            break;

          case AttBitmapType.abtFile:
            returnValue = TIDB_ATT_LOADS_FILE;
            break;

          case AttBitmapType.abtIdent:
            returnValue = TIDB_ATT_LOADS_IDENT;
            break;

          case AttBitmapType.abtModified:
            returnValue = TIDB_ATT_LOADS_MODIFIED;
            break;
        }

        return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
      }
      else if (strAttName.CompareTo("ReleaseStart") == 0 || strAttName.CompareTo("ReleaseEnd") == 0 || strAttName.CompareTo("Connection parameters") == 0)
      {
        switch (abt)
        {
          case AttBitmapType.abtHostApp:
            returnValue = TIDB_ATT_TORSOR_HOSTAPP;
            break;

          case AttBitmapType.abtFile:
            returnValue = TIDB_ATT_TORSOR_FILE;
            break;

          case AttBitmapType.abtIdent:
            returnValue = TIDB_ATT_TORSOR_IDENT;
            break;

          case AttBitmapType.abtModified:
            returnValue = TIDB_ATT_TORSOR_MODIFIED;
            break;
        }

        return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
      }
      else if (string.Compare(strAttName, "Element type") == 0)
      {
        if (string.Compare(strGREXType, "GREXColumn") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              returnValue = TIDB_ELEMENTTYPE_COLUMN_HOSTAPP;
              break;
            case AttBitmapType.abtFile:
              returnValue = TIDB_ELEMENTTYPE_COLUMN_FILE;
              break;
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_COLUMN;
              break;
            case AttBitmapType.abtIncompatible:
              returnValue = TIDB_ELEMENTTYPE_COLUMN_INCOMP;
              break;

            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXBeam") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              returnValue = TIDB_ELEMENTTYPE_BEAM_HOSTAPP;
              break;
            case AttBitmapType.abtFile:
              returnValue = TIDB_ELEMENTTYPE_BEAM_FILE;
              break;
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_BEAM;
              break;
            case AttBitmapType.abtIncompatible:
              returnValue = TIDB_ELEMENTTYPE_BEAM_INCOMP;
              break;
            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXSlab") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              returnValue = TIDB_ELEMENTTYPE_SLAB_HOSTAPP;
              break;
            case AttBitmapType.abtFile:
              returnValue = TIDB_ELEMENTTYPE_SLAB_FILE;
              break;
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_SLAB;
              break;
            case AttBitmapType.abtIncompatible:
              returnValue = TIDB_ELEMENTTYPE_SLAB_INCOMP;
              break;
            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXPlate") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              returnValue = TIDB_ELEMENTTYPE_SLAB_HOSTAPP;
              break;
            case AttBitmapType.abtFile:
              returnValue = TIDB_ELEMENTTYPE_SLAB_FILE;
              break;
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_SLAB;
              break;
            case AttBitmapType.abtIncompatible:
              returnValue = TIDB_ELEMENTTYPE_SLAB_INCOMP;
              break;
            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXWall") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              returnValue = TIDB_ELEMENTTYPE_WALL_HOSTAPP;
              break;
            case AttBitmapType.abtFile:
              returnValue = TIDB_ELEMENTTYPE_WALL_FILE;
              break;
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_WALL;
              break;
            case AttBitmapType.abtIncompatible:
              returnValue = TIDB_ELEMENTTYPE_WALL_INCOMP;
              break;
            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXFootingI") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              returnValue = TIDB_ELEMENTTYPE_FOOTINGI_HOSTAPP;
              break;
            case AttBitmapType.abtFile:
              returnValue = TIDB_ELEMENTTYPE_FOOTINGI_FILE;
              break;
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_FOOTINGI;
              break;
            case AttBitmapType.abtIncompatible:
              returnValue = TIDB_ELEMENTTYPE_FOOTINGI_INCOMP;
              break;
            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXFootingC") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              returnValue = TIDB_ELEMENTTYPE_FOOTINGC_HOSTAPP;
              break;
            case AttBitmapType.abtFile:
              returnValue = TIDB_ELEMENTTYPE_FOOTINGC_FILE;
              break;
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_FOOTINGC;
              break;
            case AttBitmapType.abtIncompatible:
              returnValue = TIDB_ELEMENTTYPE_FOOTINGC_INCOMP;
              break;
            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, GREX_TYPE_GRID) == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              returnValue = TIDB_ELEMENTTYPE_GRID_HOSTAPP;
              break;
            case AttBitmapType.abtFile:
              returnValue = TIDB_ELEMENTTYPE_GRID_FILE;
              break;
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_GRID;
              break;
            case AttBitmapType.abtIncompatible:
              returnValue = TIDB_ELEMENTTYPE_GRID_INCOMP;
              break;
            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXModel") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              returnValue = TIDB_ELEMENTTYPE_MODEL;
              break;
            default:
              break;
          }

          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXMaterial") == 0)
        {
          returnValue = TIDB_ELEMENTTYPE_MATERIAL;
          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXLevel") == 0)
        {
          returnValue = TIDB_ELEMENTTYPE_LEVEL;
          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXNode") == 0)
        {
          returnValue = TIDB_ELEMENTTYPE_NODE;
          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
        else if (string.Compare(strGREXType, "GREXJoint") == 0)
        {
          returnValue = TIDB_ELEMENTTYPE_JOINT;
          return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
        }
      }

      // Reached for attributes with no specific icon set, and for unknown element types; other
      // bitmap types stay 0.
      switch (abt)
      {
        // if this bitmap type was not handled above
        case AttBitmapType.abtUnsupported:
          returnValue = TIDB_ATT_UNSUPPORTED;
          break;
        case AttBitmapType.abtUnsupportedHostApp:
          returnValue = TIDB_ATT_UNSUPPORTED_HOSTAPP;
           break;
        case AttBitmapType.abtUnsupportedFile:
          returnValue = TIDB_ATT_UNSUPPORTED_FILE;
          break;
      }

      return BIMConnectSyncResWrap.TranslateResourceId(returnValue);
    }

    /// <summary>
    /// Provides an array of resource IDs for bitmaps which may appear for the attribute.
    /// </summary>
    /// <param name="strAttName">Attribute name.</param>
    /// <returns>Array of bitmaps IDs.</returns>
    public object getAllBMPResIDsForAtt(string strAttName)
    {
      // The returned list has to cover every ID that getBMPResIDForAtt can return for the
      // attribute, so both methods need to change together.
      var found = false;
      var l = new ArrayList();

      // #17883 - This is image of question mark
      l.Add(TIDB_ATT_UNSUPPORTED);

      l.Add(TIDB_ATT_UNSUPPORTED_HOSTAPP);

      l.Add(TIDB_ATT_UNSUPPORTED_FILE);

      if (string.Compare(strAttName, "Efforts...") == 0)
      {
        l.Add(TIDB_ATT_LOADS_HOSTAPP);
        l.Add(TIDB_ATT_LOADS_FILE);
        l.Add(TIDB_ATT_LOADS_IDENT);
        l.Add(TIDB_ATT_LOADS_MODIFIED);

        found = true;
      }

      if (string.Compare(strAttName, "ReleaseStart") == 0 || string.Compare(strAttName, "ReleaseEnd") == 0 || string.Compare(strAttName, "Connection parameters") == 0)
      {
        l.Add(TIDB_ATT_TORSOR_HOSTAPP);
        l.Add(TIDB_ATT_TORSOR_FILE);
        l.Add(TIDB_ATT_TORSOR_IDENT);
        l.Add(TIDB_ATT_TORSOR_MODIFIED);

        found = true;
      }

      if (string.Compare(strAttName, "Element type") == 0)
      {
        l.Add(TIDB_ELEMENTTYPE_COLUMN);
        l.Add(TIDB_ELEMENTTYPE_COLUMN_FILE);
        l.Add(TIDB_ELEMENTTYPE_COLUMN_HOSTAPP);
        l.Add(TIDB_ELEMENTTYPE_COLUMN_INCOMP);
        l.Add(TIDB_ELEMENTTYPE_BEAM);
        l.Add(TIDB_ELEMENTTYPE_BEAM_FILE);
        l.Add(TIDB_ELEMENTTYPE_BEAM_HOSTAPP);
        l.Add(TIDB_ELEMENTTYPE_BEAM_INCOMP);
        l.Add(TIDB_ELEMENTTYPE_SLAB);
        l.Add(TIDB_ELEMENTTYPE_SLAB_FILE);
        l.Add(TIDB_ELEMENTTYPE_SLAB_HOSTAPP);
        l.Add(TIDB_ELEMENTTYPE_SLAB_INCOMP);
        l.Add(TIDB_ELEMENTTYPE_WALL);
        l.Add(TIDB_ELEMENTTYPE_WALL_FILE);
        l.Add(TIDB_ELEMENTTYPE_WALL_HOSTAPP);
        l.Add(TIDB_ELEMENTTYPE_WALL_INCOMP);
        l.Add(TIDB_ELEMENTTYPE_FOOTINGI);
        l.Add(TIDB_ELEMENTTYPE_FOOTINGI_FILE);
        l.Add(TIDB_ELEMENTTYPE_FOOTINGI_HOSTAPP);
        l.Add(TIDB_ELEMENTTYPE_FOOTINGI_INCOMP);
        l.Add(TIDB_ELEMENTTYPE_FOOTINGC);
        l.Add(TIDB_ELEMENTTYPE_FOOTINGC_FILE);
        l.Add(TIDB_ELEMENTTYPE_FOOTINGC_HOSTAPP);
        l.Add(TIDB_ELEMENTTYPE_FOOTINGC_INCOMP);

        l.Add(TIDB_ATT_LOADS_HOSTAPP);
        l.Add(TIDB_ATT_LOADS_FILE);
        l.Add(TIDB_ATT_LOADS_IDENT);
        l.Add(TIDB_ATT_LOADS_MODIFIED);
        l.Add(TIDB_ELEMENTTYPE_MODEL);
        l.Add(TIDB_ELEMENTTYPE_MATERIAL);
        l.Add(TIDB_ELEMENTTYPE_LEVEL);
        l.Add(TIDB_ELEMENTTYPE_NODE);
        // The loads-modified ID appears twice in this list, so it is added again here.
        l.Add(TIDB_ATT_LOADS_MODIFIED);
        l.Add(TIDB_ELEMENTTYPE_JOINT);

        l.Add(TIDB_ELEMENTTYPE_GRID);
        l.Add(TIDB_ELEMENTTYPE_GRID_FILE);
        l.Add(TIDB_ELEMENTTYPE_GRID_HOSTAPP);
        l.Add(TIDB_ELEMENTTYPE_GRID_INCOMP);

        found = true;
      }

      // Null is returned for attributes that have no bitmap set of their own, even though the
      // three unsupported icons were already added.
      if (!found)
      {
        return null;
      }

      var translatedIds = new ArrayList();
      for (var i = 0; i < l.Count; i++)
      {
        translatedIds.Add(BIMConnectSyncResWrap.TranslateResourceId((int)l[i]));
      }

      // The IDs are translated one by one and returned as an int array.
      return translatedIds.ToArray(typeof(int));
    }

    /// <summary>
    /// Provides resource ID of bitmap for the attributes of a GREX type.
    /// </summary>
    /// <param name="strGREXType">GREX type name.</param>
    /// <returns>Resource ID of bitmap, or zero for an unknown type.</returns>
    public int getBMPResIDForTypeAtts(string strGREXType)
    {
      if (string.Compare(strGREXType, "GREXColumn") == 0)
      {
        return BIMConnectSyncResWrap.TranslateResourceId(TIDB_SYNC_COLUMN_ATTRIBUTES);
      }

      if (string.Compare(strGREXType, "GREXBeam") == 0)
      {
        return BIMConnectSyncResWrap.TranslateResourceId(TIDB_SYNC_BEAM_ATTRIBUTES);
      }

      if (string.Compare(strGREXType, "GREXWall") == 0)
      {
        return BIMConnectSyncResWrap.TranslateResourceId(TIDB_SYNC_WALL_ATTRIBUTES);
      }

      if (string.Compare(strGREXType, "GREXSlab") == 0)
      {
        return BIMConnectSyncResWrap.TranslateResourceId(TIDB_SYNC_SLAB_ATTRIBUTES);
      }

      if (string.Compare(strGREXType, "GREXFootingC") == 0)
      {
        return BIMConnectSyncResWrap.TranslateResourceId(TIDB_SYNC_FOOTINGC_ATTRIBUTES);
      }

      if (string.Compare(strGREXType, "GREXFootingI") == 0)
      {
        return BIMConnectSyncResWrap.TranslateResourceId(TIDB_SYNC_FOOTINGI_ATTRIBUTES);
      }

      if (string.Compare(strGREXType, GREX_TYPE_GRID) == 0)
      {
        return BIMConnectSyncResWrap.TranslateResourceId(TIDB_SYNC_GRID_ATTRIBUTES);
      }

      return 0;
    }

    /// <summary>
    /// Provides the attribute display type (handles type of bitmap Windows resource).
    /// </summary>
    /// <param name="strAttName">Attribute name.</param>
    /// <returns>Attribute display type.</returns>
    public AttDisplayType getAttDisplayType(string strAttName)
    {
      // A null name is shown as a bitmap, which matches the 0 that getBMPResIDForAtt returns for
      // null.
      if (strAttName == null)
      {
        return AttDisplayType.adtBMP;
      }

      if (strAttName.CompareTo("Element type")         == 0 ||
          strAttName.CompareTo("Efforts...")           == 0 ||
          strAttName.CompareTo("ReleaseStart")         == 0 ||
          strAttName.CompareTo("ReleaseEnd")           == 0 ||
          strAttName.CompareTo("Connection parameters")== 0)
      {
        return AttDisplayType.adtBMP;
      }
      return AttDisplayType.adtString;
    }

    /// <summary>
    /// This method provides the support of the attribute value in the plugin.
    /// </summary>
    /// <param name="attributeName">Attribute name.</param>
    /// <param name="strGREXType">GREX type name.</param>
    /// <param name="varHostAppValue">The attribute value from the host application.</param>
    /// <param name="varFileValue">The attribute value from the synchronizer file.</param>
    /// <returns>True if attribute value is incompatible.</returns>
    public bool areAttValuesIncompatible(string attributeName, string strGREXType, object varHostAppValue, object varFileValue)
    {
      // #16162 - This should go to DefineTypeName in Synchro Object
      if (attributeName.CompareTo("Type") == 0 && Convert.ToString(varHostAppValue).Contains(BIMConnectResManager.GetString("S101")))
      {
        return true;
      }
      
      return false;
    }

    /// <summary>
    /// This method will evaluate value of attribute and return it.
    /// </summary>
    /// <param name="obj">Can be family instance element or family type element.</param>
    /// <param name="attributeDescriptor">Instance of interface IGRTCSyncGTCAttDesc.</param>
    /// <returns>Instance of attribute.</returns>
    public object evaluateAttribute(object obj, object attributeDescriptor)
    {
      // Only IGRTCSyncGTCAttDesc descriptors are evaluated; any other input gives null.
      if (obj == null || attributeDescriptor == null || !(attributeDescriptor is IGRTCSyncGTCAttDesc))
      {
        return null;
      }

      return AttributeGetter.GetValue((attributeDescriptor as IGRTCSyncGTCAttDesc).InternalAttName, obj);
    }

    /// <summary>
    /// This method provides model of host application.
    /// </summary>
    /// <returns>GREX model.</returns>
    public object getHostAppModel()
    {
      return _gtcHostModel;
    }

    /// <summary>
    /// This method will be called when user double clicked on an object on the side 
    /// of host application, so it is used to show the corresponding object 
    /// of the host application.
    /// </summary>
    /// <param name="obj">Instance of IGREXObject.</param>
    public void notifyObjectDoubleClicked(object obj)
    {
      if (obj == null || !(obj is IGREXObject))
      {
        return;
      }

      // Selects and shows every element that references the object; nothing happens when there are
      // none.
      var elementIds = StorageTableUtils.GetReferences((obj as IGREXObject).ID).Select(x => x.ElementId).ToList();
      if (elementIds.Count > 0)
      {
        App.ActiveUIDocument.Selection.SetElementIds(elementIds);
        App.ActiveUIDocument.ShowElements(elementIds);
      }
    }

    /// <summary>
    /// This method will be called after the dialog is closed. 
    /// It can be used for clean-up operations.
    /// </summary>
    public void notifyDlgBarClosed()
    {
      // The caches, the dialog flag and the document events are all reset so that the next sync
      // dialog opens from a clean state.
      RevitCache.ClearAll();
      BIMConnectSyncCommand.IsDialogOpen = false;
      DocumentEvents.Clear();

      // necessary to set Revit main window to the foreground after sync dialog is closed 
      IntPtr mWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
      if (mWnd != IntPtr.Zero)
      {
        SetForegroundWindow(mWnd);
      }
    }

    /// <summary>
    /// This method will be called before the dialog is closed. 
    /// </summary>
    public void notifyDlgBarWillClose()
    {

    }

    /// <summary>
    /// This method will be called when user clicked elements on the mezzanine tree
    /// </summary>
    /// <param name="hostObjects">List of clicked objects.</param>
    public void notifyElementsClicked(object hostObjects)
    {
    }

    /// <summary>
    /// This method will be called when user requires to open the help page.
    /// </summary>
    public void notifyOnBtnHelp()
    {
      RevitLinkUtils.ShowHelp(null);
    }

    /// <summary>
    /// This method will be called in the beginning of a synchronization process 
    /// to evaluate element names for a given object.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public string getReportElementName(object obj)
    {
      if (obj is IGREXMember)
      {
        var member = obj as IGREXMember;
        // A member is reported by its name and number separated by a space, for example "B 12";
        // any other object gets an empty string.
        return member.Name + " " + member.Number;
      }

      return string.Empty;
    }

    /// <summary>
    /// Applies changes to host application.
    /// </summary>
    /// <param name="hostObjects">Array of objects from host application.</param>
    /// <param name="fileObjects">Array of objects from synchronizer file.</param>
    /// <param name="changeTypes">Array of types of changes made.</param>
    /// <param name="acceptedAttributes">Array of arrays containing names of attributes for objects.</param>
    /// <param name="outObjects">Expected return value.Array of instances of host application objects.If object was 
    /// deleted there should be null written to appropriate location of array.</param>
    /// <param name="returnValues">Expected return value.Array of int's values depend on type 
    /// of change made(applied to every single object).</param> 
    public void applyAllChanges(object hostObjects, object fileObjects, object changeTypes, object acceptedAttributes, out object outObjects, out object returnValues)
    {
      outObjects = null;
      returnValues = null;

      if (hostObjects == null || fileObjects == null || changeTypes == null || acceptedAttributes == null)
      {
        return;
      }

      var changeTypeArray = (int[])changeTypes;
      var hostObjectsArray = (object[])hostObjects;
      var fileObjectsArray = (object[])fileObjects;
      var attributeArray = (object[])acceptedAttributes;

      var returnObjects = new List<object>();
      var returnValueList = new List<int>();
      var unresolvedObjects = new List<object>();

      // Two passes over the same arrays: this first pass only collects the file objects whose
      // supports must be resolved later, and the second pass queues the actual requests.
      for (var index = 0; index < changeTypeArray.Length; index++)
      {
        var changeType = (ChangeType)changeTypeArray[index];

        if (changeType == ChangeType.ctCreation)
        {
          unresolvedObjects.Add(fileObjectsArray[index]);
        }
        else if (changeType == ChangeType.ctModification)
        {
          // Assumes acceptedAttributes holds one string array per change entry, aligned by index
          // with changeTypes, hostObjects and fileObjects; a shorter array throws
          // IndexOutOfRangeException.
          var attributeList = (string[])attributeArray[index];
          foreach (var attributeName in attributeList)
          {
            if (attributeName.Equals("Type"))
            {
              unresolvedObjects.Add(fileObjectsArray[index]);
            }
          }
        }
      }

      // The manager stays locked while the whole batch is queued, so the storage, sync and element
      // requests go in as one ordered group and Resolve lands at its end.
      Manager.Lock();

      // Storage preparation, saving and the sync update are queued ahead of every element request,
      // and only when there is at least one change; an empty batch queues nothing and returns
      // empty arrays.
      if (changeTypeArray.Length > 0)
      {
        Manager.Push(RequestId.PrepareStorage);
        Manager.Push(RequestId.SaveStorage);
        Manager.Push(RequestId.SyncUpdate);
      }

      // Each change appends exactly one entry to both returnObjects and returnValueList, so the
      // output arrays stay index-aligned with the input arrays the caller passed in.
      for (var index = 0; index < changeTypeArray.Length; index++)
      {
        switch ((ChangeType)changeTypeArray[index])
        {
          case ChangeType.ctCreation:
            Manager.Push(RequestId.Create, null, fileObjectsArray[index], null);
            // The file object is returned in place of a host object because the creation is only
            // queued here and no Revit element exists yet.
            returnObjects.Add(fileObjectsArray[index]);
            returnValueList.Add(0);
            break;

          case ChangeType.ctModification:
            Manager.Push(RequestId.Update, hostObjectsArray[index], fileObjectsArray[index], attributeArray[index]);
            returnObjects.Add(hostObjectsArray[index]);
            returnValueList.Add(0);
            break;

          case ChangeType.ctRemoval:
            Manager.Push(RequestId.Delete, hostObjectsArray[index], null, null);
            // A removed entry reports null at its index, which the caller reads as a deleted
            // object.
            returnObjects.Add(null);
            returnValueList.Add(0);
            break;
        }
      }

      // resolving of support elements should not be performed immediately
      // during update or some other processing but it needs to be performed last once #17487
      if (unresolvedObjects.Count > 0)
      {
        // Resolve is pushed after every Create and Update request so that support elements are
        // resolved once, at the end of the batch.
        Manager.Push(RequestId.Resolve, unresolvedObjects.ToArray());
      }

      Manager.Unlock();

      outObjects = returnObjects.ToArray();
      returnValues = returnValueList.ToArray();
    }

    /// <summary>
    /// Applies changes to host application object.
    /// </summary>
    /// <param name="hostObject">Instance of host application object.</param>
    /// <param name="fileObject">Instance of synchronizer object.</param>
    /// <param name="acceptedAttributes">Names of accepted attributes.</param>
    /// <param name="forceModifications">Flag Force modifications.</param>
    /// <returns>
    /// Empty string when the modifications were applied, otherwise null.
    /// </returns>
    public string applyObjectModifications(object hostObject, object fileObject, object acceptedAttributes, bool forceModifications)
    {
      if (hostObject == null || fileObject == null || acceptedAttributes == null || !(hostObject is IGREXObject) || !(fileObject is IGREXObject))
      {
        return null;
      }

      var doc = RevitLinkUtils.getActiveDocument(App);
      var attributes = (string[])acceptedAttributes;
      var references = StorageTableUtils.GetReferences((hostObject as IGREXObject).ID);
      if (references.Count == 0)
      {
        // the host object is GREX only, it was not loaded from GTC, so we can't modify its attributes
        return null;
      }

      var success = true;

      // Only the first stored reference decides whether this is an old steel plate; the other
      // references are handed on to the attribute setter.
      var element = doc.GetElement(references.FirstOrDefault());
      // An old steel plate is converted as a whole instead of having attributes set, and the call
      // returns right after, so the accepted attribute list is not applied to it.
      if (element.IsOldSteelPlate())
      {
        success &= TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("S128"), () =>
        {
          return RevitPlateObsolete.ConvertOldPlateToASPlate(doc, fileObject as IGREXPlate, element, App);
        });

        return success ? string.Empty : null;
      }
      
      // Joint attributes are each committed in a separate transaction, so one attribute that fails
      // does not roll back the others; other objects set every attribute inside a single
      // transaction.
      if (fileObject is IGREXJoint)
      {
        foreach (var attributeName in attributes)
        {
          success &= TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("S123"), () =>
          {
            return AttributeSetter.SetValue(attributeName, fileObject as IGREXObject, hostObject as IGREXObject, references, App);
          });
        }
      }
      else
      {
        success &= TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("S123"), () =>
        {
          var result = true;
          foreach (var attributeName in attributes)
          {
            result &= AttributeSetter.SetValue(attributeName, fileObject as IGREXObject, hostObject as IGREXObject, references, App);
          }

          return result;
        });
      }
      return success ? string.Empty : null;
    }

    /// <summary>
    /// Creates new host application object from instance of synchronizer object.
    /// </summary>
    /// <param name="fileObject">Instance of synchronizerobject.</param>
    /// <returns>In case of success returns newly created host application object.
    /// In case of fail returns null value.
    /// </returns>
    public object applyObjectCreation(object fileObject)
    {
      if (fileObject == null)
      {
        return null;
      }

      var doc = RevitLinkUtils.getActiveDocument(App);
      return TransactionManager.StartAndCommit<Element>(doc, BIMConnectResManager.GetString("S122"), () =>
      {
        var member = fileObject as IGREXMember;
        if (member != null)
        {
          // importing element does set material ID so we need to replace it with proper material ID via mapping
          var material = RevitLinkUtils.TryCatch(() => member.Material);
          // A material that is missing by name is imported and mapped before the element is
          // imported, so the importer can look the element's material up through that mapping.
          if (material != null && RevitMaterials.GetMaterialByName(material.Name) == null)
          {
            // the material does not exists so create a new one
            var tmp = RevitMaterials.ImportMaterial(material, App);
            RevitMaterials.AddMaterialMap(material, tmp as Material);
          }
        }

        // Runs inside the same transaction as the material import, so a failed element import can
        // also undo the material created for it.
        return new BIMConnectImporter(false).ImportElement(fileObject as IGREXObject, App, true);
      });
    }

    /// <summary>
    /// Removes host application object.
    /// </summary>
    /// <param name="hostObject">Host application object to be removed.</param>
    /// <param name="forceRemove">Flag to force removing of the object.</param>
    /// <returns>
    /// Empty string when the removal was processed, otherwise null.
    /// </returns>
    public string applyObjectRemoval(object hostObject, bool forceRemove)
    {
      if (hostObject == null || !(hostObject is IGREXObject))
      {
        return null;
      }

      var doc = RevitLinkUtils.getActiveDocument(App);
      // Elements with no stored references are treated as removed, without touching the document.
      TransactionManager.StartAndCommit(doc, BIMConnectResManager.GetString("S124"), () =>
      {
        var references = StorageTableUtils.GetReferences((hostObject as IGREXObject).ID);
        if (references.Count == 0)
        {
          // the host object is GREX only, it was not loaded from GTC, so we can't modify its attributes
          return true;
        }
        else
        {
          // Every element that references the exchange object is handled, and each one is either
          // deleted directly or removed through the steel database.
          foreach (var reference in references)
          {
            var support = false;
            if (reference.IsSubelement())
            {
              // cannot delete subelement of parametric one e.g. subelement of Window, Beam...
              support = true;
            }
            else
            {
              // for example profile element is CatGenericModel Revit category. Delete this element will result
              // in deleting of AS steel element by Revit which then cause error.
              var element = doc.GetElement(reference);
              if (element != null)
              {
                // An element that carries fabrication data is not deleted by Revit; it is removed
                // through its steel filer object instead, so the steel element is deleted along
                // with it.
                if (element.HasFabrication())
                {
                  support = true;
                }
                else
                {
                  doc.Delete(element.Id);
                }
              }
            }

            if (support)
            {
              // The fabrication transaction is committed only when a filer object is found; when
              // none is found nothing is removed for that reference.
              using (var trans = new FabricationTransaction(doc, false, BIMConnectResManager.GetString("S124"), true))
              {
                var filerObject = SteelUtils.GetFilerObject(doc, reference);
                if (filerObject != null)
                {
                  filerObject.DelFromDb();
                  trans.Commit();
                }
              }
            }
          }
        }

        return true;
      });

      // Runs the tasks queued during the removal, after the Revit transaction has been committed.
      RevitLinkUtils.ExecuteAllTasks(doc);
      return string.Empty;
    }

    /// <summary>
    /// Sets it as a property name Model of BIMConnectHostApplicationLink instance.
    /// </summary>
    public object Model
    {
      set
      {
        // Values that are not exchange models leave the previous ignore list in place.
        if (!(value is IGREXModel))
        {
          return;
        }

        var model = value as ADVANCEEXCHANGEMODELLib16.GREXModel;
        if (model == null)
        {
          return;
        }

        // Replaces the ignore list that isValid consults; until a model is set, the list from the
        // constructor is empty and every object counts as valid.
        _ignoreIds = RevitLinkUtils.GetIgnoreIds(((object[])model.Objects).Cast<IGREXObject>(), out _);
      }
    }

    /// <summary>
    /// This method will be called in the synchronizer's Model::readObjects() function.
    /// </summary>
    /// <param name="pObject"></param>
    /// <returns></returns>
    public bool isValid(object pObject)
    {
      // Objects that are null or not exchange objects are reported valid; only IDs found in the
      // ignore list are filtered out.
      if (pObject != null && pObject is IGREXObject && _ignoreIds.Contains((pObject as IGREXObject).ID))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Notifies user about objects which weren't synchronized.
    /// </summary>
    public void informAboutIncompatibleElements(object varOutObjects)
    {
      if (varOutObjects == null)
      {
        return;
      }

      var doc = RevitLinkUtils.getActiveDocument(App);
      if (doc == null)
      {
        return;
      }

      var hostAppObjects = (object[])varOutObjects;
      if (hostAppObjects.Length > 0)
      {
        // The report goes next to the saved project file; an unsaved document has an empty path,
        // so the user's Personal folder is used instead.
        var dirPath = doc.PathName;
        var actualSaveDir = doc.PathName;
        if (!string.IsNullOrEmpty(dirPath))
        {
          actualSaveDir = Path.GetDirectoryName(dirPath);
        }
        else
        {
          actualSaveDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        // A fixed file name, so each run overwrites the previous report in that folder.
        actualSaveDir = actualSaveDir + @"\" + "IncompatibleSyncElements.txt";

        // Any failure while writing the report or showing the message is swallowed, so the
        // synchronization goes on without a report.
        try
        {
          using (var writer = new StreamWriter(actualSaveDir))
          {
            writer.WriteLine("Following elements failed to synchronize:");
            for (var i = 0; i < hostAppObjects.Length; ++i)
            {
              // logic of BIMConnect.Sync determines element
              var reference = StorageTableUtils.GetReferences((hostAppObjects[i] as IGREXObject).ID).FirstOrDefault();
              if (reference != null)
              {
                writer.WriteLine("Revit Element ID: " + (reference.ElementId).ToString());
              }
            }

            // Brief Message.
            MessageBox.Show(BIMConnectResManager.GetString("S127") + actualSaveDir, BIMConnectResManager.GetString("S100"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

          }
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Refreshes Synchro model.
    /// </summary>
    public void RefreshHostAppModel()
    {      
      // Queues the same three storage and sync requests as the start of applyAllChanges, under the
      // lock so that they run in this order.
      Manager.Lock();
      Manager.Push(RequestId.PrepareStorage);
      Manager.Push(RequestId.SaveStorage);
      Manager.Push(RequestId.SyncUpdate);
      Manager.Unlock();
    }

    /// <summary>
    /// Resolves information about sections of elements which are unknown. It is used 
    /// after loading *.gtc file.
    /// </summary>
    /// <param name="modelObjects">Objects of the model.</param>
    public void ResolveUnknownSections(object[] modelObjects)
    {
      if (modelObjects == null)
      {
        return;
      }

      TransactionManager.StartAndCommit(RevitLinkUtils.getActiveDocument(App), BIMConnectResManager.GetString("S126"), () =>
      {
        var service = new Service(RevitLinkUtils.GetOrCreateUserApplicationPath());
        var mappingUtils = FamilyMappingUtils.Instance;
        var dataProvider = new BIMConnect.Utils.ProfileDataProvider();
        var descriptors = mappingUtils.ResolveDescriptors(service, dataProvider , RevitLinkUtils.getActiveDocument(App), RevitLinkUtils.GetDescriptors(modelObjects.Cast<IGREXObject>()));
        // The mapping dialog is shown only when some section descriptors are left unresolved, and
        // it runs while the transaction is open, so the mappings chosen are committed with it.
        if (descriptors.Any())
        {
          var form = new BIMConnectImportMappingDlg(descriptors, App);
          form.ShowDialog();
        }

        return true;
      });
    }

    /// <summary>
    /// Access to the native resource library.
    /// </summary>
    private class BIMConnectSyncResWrap
    {
      /// <summary>
      /// Every resource ID goes through the native library, so the constants above are the values
      /// before translation.
      /// </summary>
      public static int TranslateResourceId(int nResource)
      {
        return BIMConnectSyncResWrapx64.TranslateResourceId(nResource);
      }

      public static IntPtr GetResourceModuleHandle()
      {
        return BIMConnectSyncResWrapx64.GetResourceModuleHandle();
      }
    }

    /// <summary>
    /// Imports of the 64-bit native resource library.
    /// </summary>
    private class BIMConnectSyncResWrapx64
    {
      [DllImport("BIMConnectSyncRes.dll")]
      public static extern int TranslateResourceId(int nResource);

      [DllImport("BIMConnectSyncRes.dll")]
      public static extern IntPtr GetResourceModuleHandle();
    }
  }
}
