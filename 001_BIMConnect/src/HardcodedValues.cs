/*
 * Shared string constants: registry value names, folder and file names, and registry paths used by
 * the add-in.
 */
using System;

namespace BIMConnect
{
  public static class HardcodedValues
   { 
      /// <summary>
      /// Per-user registry subkey under which BIMConnectSettings reads and writes all the setting
      /// values named below.
      /// </summary>
      public static string RegSettings = "Software\\Autodesk\\Advance Steel Extension\\2020";
      public static string RegExportBasedOnViewSettings = "ExportBasedOnViewSettings";
      public static string RegDisableJoin = "DisableJoin";
      public static string RegIgnoreCutbacks = "IgnoreBeamCutbacksOnExport";
      public static string RegExportGrids = "ExportGrids";
      public static string RegAllowFamilyMapping = "AllowFamilyMapping";
      /// <summary>
      /// Each family directory is stored under this prefix plus a zero-based index, and their count
      /// is stored under PathToRfa_Nb.
      /// </summary>
      public static string RegPathToRfa = "PathToRfa_";
      public static string RegPathToRfaNumber = "PathToRfa_Nb";
      public static string RegCountryLibrary = "CountryLibrary";
      public static string RegLastLoadedFamilyPath = "LastLoadedFamilyPath";
      public static string PathToHelpFile = "BIMConnect.chm";
      public static string GTCInstallationPath = "Autodesk Shared\\Advance\\";
      public static string ReportLog = @"\Autodesk\Advance Steel Extension\2020";
      public static string RvtDwgAddon = "RvtDwgAddon";
      public static string ASSettings = "ASSettings";
      public static string ASSettingsHandler = "ASSettingsHandler";
      /// <summary>
      /// Written as a full path with the hive name in front, unlike RegSettings, which is relative
      /// to the current-user hive.
      /// </summary>
      public static string ASRegistryPath_MachineEnvironment = "HKEY_LOCAL_MACHINE\\Environment";
      public static string SteelModelManager = "SteelModelManager";
      public static string FamilyTemplatesDir = "Family Templates";
      public static string EnglishImperialDir = "English Imperial";
      public static string EnglishMetricDir = "English Metric";
      public static string DependenciesDir = "Dependencies";
      public static string HyperLink = "http://www.autodesk.com/adv-steel-revit-extension-help-2019-enu";
      /// <summary>
      /// Format pattern under the local machine hive. GetLibraryPath puts the Revit version number
      /// into {0} and reads C_LIBRARIES from that key.
      /// </summary>
      public static string RevitContent = @"SOFTWARE\Wow6432Node\Autodesk\RevitContent\{0}.0\RVT";
      public static string GTCDebugWin32 = @"GTC\Bin\v110\Win32";
      public static string GTCDebugx64 = @"GTC\Bin\v110\x64";
      public static string GTCJetDriverDir = @"GTC\JetRpcOdbcDriver";
      public static string AnalysisDir = "Analysis";
      public static string BIMCONNECT_PARAMS_FILE = "bimconnect_params.txt";
    }
}
