/*
 * Holds the add-in's user settings in static fields mirrored to a per-user registry key named by
 * HardcodedValues.RegSettings. Init must run first: it opens or creates the key and loads every
 * flag, the last family path, the family directories and the country. For any value that is
 * missing, it writes a default into the registry. Each property setter then updates its field and
 * writes the new value straight back through SetCurrentUserSubKeyValue. GetLibraryPath finds the
 * Revit content library folder, which seeds the family directory list and the last family path
 * when the registry holds none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Microsoft.Win32;
using Autodesk.FamilyMapping;

namespace BIMConnect
{
   public static class BIMConnectSettings
   {
      
      public static bool Init(ControlledApplication controlledApp)
      {
         // Stored before the reads below, because GetLibraryPath and BuildCountry use it.
         _controlledApp = controlledApp;

         RegistryKey bimconnectsettingsKey = Registry.CurrentUser.OpenSubKey(HardcodedValues.RegSettings, true);
         // The key is opened writable so that missing defaults can be written. If it is neither
         // found nor created, Init returns false and the fields keep their initial values.
         if (bimconnectsettingsKey == null)
            bimconnectsettingsKey = Registry.CurrentUser.CreateSubKey(HardcodedValues.RegSettings);
         if (bimconnectsettingsKey == null)
            return false;

         // Booleans are stored as DWORD 0 or 1, and a read failure yields 0, which loads as false.
         // DisableJoin defaults to true and the other flags default to false. When its value is
         // missing, ExportGrids therefore loads false, replacing its field initial value of true.
         _disableJoin = Convert.ToBoolean(GetOrSetIfMissingKeyValue(bimconnectsettingsKey, Convert.ToInt32(true), HardcodedValues.RegDisableJoin));
         _exportBasedOnViewSettings = Convert.ToBoolean(GetOrSetIfMissingKeyValue(bimconnectsettingsKey, Convert.ToInt32(false), HardcodedValues.RegExportBasedOnViewSettings));
         _exportGrids = Convert.ToBoolean(GetOrSetIfMissingKeyValue(bimconnectsettingsKey, Convert.ToInt32(false), HardcodedValues.RegExportGrids));
         _allowFamilyMapping = Convert.ToBoolean(GetOrSetIfMissingKeyValue(bimconnectsettingsKey, Convert.ToInt32(false), HardcodedValues.RegAllowFamilyMapping));
         _ignoreBeamsCutbacks = Convert.ToBoolean(GetOrSetIfMissingKeyValue(bimconnectsettingsKey, Convert.ToInt32(false), HardcodedValues.RegIgnoreCutbacks));
         // Defaults to the content library path found by GetLibraryPath, or to an empty string
         // when none is found.
         _lastLoadFamilyPath = Convert.ToString(GetOrSetIfMissingKeyValue(bimconnectsettingsKey, GetLibraryPath(_controlledApp), HardcodedValues.RegLastLoadedFamilyPath));
         BuildDirectories(bimconnectsettingsKey);
         BuildCountry(bimconnectsettingsKey);

         bimconnectsettingsKey.Close();
         return true;
      }
      #region Public Functions
      static public bool ViewBasedExport {
         get { return _exportBasedOnViewSettings; }
         set {
            _exportBasedOnViewSettings = value;
            // The field changes even if the registry write fails, because
            // SetCurrentUserSubKeyValue ignores failures silently. The same holds for the other
            // setters.
            SetCurrentUserSubKeyValue(HardcodedValues.RegExportBasedOnViewSettings, Convert.ToInt32(value), RegistryValueKind.DWord);
         }
      }

      
      static public bool ExportGrids {
         get { return _exportGrids; }
         set {
            _exportGrids = value;
            SetCurrentUserSubKeyValue(HardcodedValues.RegExportGrids, Convert.ToInt32(value), RegistryValueKind.DWord);
         }
      }

      static public bool AllowFamilyMapping {
         get { return _allowFamilyMapping; }
         set {
            _allowFamilyMapping = value;
            SetCurrentUserSubKeyValue(HardcodedValues.RegAllowFamilyMapping, Convert.ToInt32(value), RegistryValueKind.DWord);
         }
      }
      static public bool DisableJoin {
         get { return _disableJoin; }
         set {
            _disableJoin = value;
            SetCurrentUserSubKeyValue(HardcodedValues.RegDisableJoin, Convert.ToInt32(value), RegistryValueKind.DWord);
         }
      }
      static public bool IgnoreBeamCutbacksOnExport {
         get { return _ignoreBeamsCutbacks; }
         set {
            _ignoreBeamsCutbacks = value;
            SetCurrentUserSubKeyValue(HardcodedValues.RegIgnoreCutbacks, Convert.ToInt32(value), RegistryValueKind.DWord);
         }
      }

      static public string LastLoadedFamilyPath {
         get { return _lastLoadFamilyPath; }
         set {
            _lastLoadFamilyPath = value;
            SetCurrentUserSubKeyValue(HardcodedValues.RegLastLoadedFamilyPath, value, RegistryValueKind.String);
         }
      }
      static public Autodesk.FamilyMapping.Country CountryLibrary {
         get { return _country; }
         set {
            _country = value;
            // Stored as the enum's integer value, which BuildCountry reads back with a cast.
            SetCurrentUserSubKeyValue(HardcodedValues.RegCountryLibrary, Convert.ToInt32((int)value), RegistryValueKind.DWord);
         }
      }
      static public List<string> Directories {
         get { return _directories; }
         set {
            // A null list is ignored, leaving both the field and the registry unchanged.
            if (value == null)
               return;
            _directories = value;
            RegistryKey key = Registry.CurrentUser.OpenSubKey(HardcodedValues.RegSettings, true);
            if (key == null)
               return;
            try {
               // The old values PathToRfa_0 to PathToRfa_(n-1) are removed first, so no stale
               // entry remains when the new list is shorter. If the count value is missing or a
               // delete fails, the rest of the deletion is skipped and the exception is swallowed.
               int nbstrPathToRFA = (int)key.GetValue(HardcodedValues.RegPathToRfaNumber);
               for (int i = 0; i < nbstrPathToRFA; ++i)
                  key.DeleteValue(HardcodedValues.RegPathToRfa + i.ToString());
            } catch (Exception) { };
            // Writes the count, then one value per entry. For example, ["C:\A", "C:\B"] gives
            // PathToRfa_Nb = 2, PathToRfa_0 = C:\A and PathToRfa_1 = C:\B.
            key.SetValue(HardcodedValues.RegPathToRfaNumber, _directories.Count, RegistryValueKind.DWord);
            int j = 0;
            foreach (string val in _directories) {
               key.SetValue(HardcodedValues.RegPathToRfa + j.ToString(), val, RegistryValueKind.String);
               ++j;
            }
            key.Close();
         }
      }
      #endregion

      #region private functions
      static private void BuildCountry(RegistryKey rkSettings) {
         // The stored integer is cast to Country; when the value is missing, 0 is written and read
         // back. Any value other than Unknown is kept as it stands.
         _country = (Country)BIMConnectSettings.GetOrSetIfMissingKeyValue(rkSettings, 0, HardcodedValues.RegCountryLibrary);
         if (_country != Country.Unknown)
            return;
         // Otherwise the country is chosen from Revit's UI language. A language not listed leaves
         // it Unknown, so it is chosen again at the next Init.
         switch (_controlledApp.Language) {
            case LanguageType.Chinese_Simplified: _country = Country.CHS; break;
            case LanguageType.Czech: _country = Country.CZE; break;
            case LanguageType.English_USA: _country = Country.US; break;
            case LanguageType.English_GB: _country = Country.UK; break;
            case LanguageType.French: _country = Country.FRA; break;
            case LanguageType.German: _country = Country.GER; break;
            case LanguageType.Hungarian: _country = Country.HUN; break;
            case LanguageType.Italian: _country = Country.ITA; break;
            case LanguageType.Japanese : _country = Country.JPN; break;
            case LanguageType.Polish: _country = Country.PL; break;
            case LanguageType.Russian: _country = Country.Russia; break;
            case LanguageType.Spanish: _country = Country.SPA; break;
         }
         // The result is written back, so later sessions read it directly.
         SetCurrentUserSubKeyValue(HardcodedValues.RegCountryLibrary, Convert.ToInt32(_country), RegistryValueKind.DWord);
      }

      static private void BuildDirectories(RegistryKey rkSettings) {
         _directories.Clear();
         // A missing count is created as 0, so the cast below has a DWORD to read.
         if (rkSettings.GetValue(HardcodedValues.RegPathToRfaNumber) == null)
            rkSettings.SetValue(HardcodedValues.RegPathToRfaNumber, 0, RegistryValueKind.DWord);
         int nbDirectories = (int)rkSettings.GetValue(HardcodedValues.RegPathToRfaNumber);
         // With no stored directory, the content library path becomes the single entry
         // PathToRfa_0. If that path is empty too, the list stays empty.
         if (nbDirectories == 0) {
            string libPath = GetLibraryPath(_controlledApp);
            if (!string.IsNullOrEmpty(libPath)) {
               rkSettings.SetValue(HardcodedValues.RegPathToRfaNumber, 1, RegistryValueKind.DWord);
               rkSettings.SetValue(HardcodedValues.RegPathToRfa + "0", libPath, RegistryValueKind.String);
               nbDirectories = 1;
            }
         }
         for (int i = 0; i < nbDirectories; ++i) {
            string key = string.Concat(HardcodedValues.RegPathToRfa, i.ToString());
            try {
               // Entries that are missing, not strings, or empty are skipped, so the list can be
               // shorter than the stored count. The index keeps counting, so a gap does not stop
               // later entries from loading.
               if (rkSettings.GetValue(key) != null) {
                  string val = (rkSettings.GetValue(key)) as string;
                  if (!string.IsNullOrEmpty(val)) {
                     _directories.Add(val);
                  }
               }
            } catch (Exception) { }
         }
      }

      /// <summary>
      /// Returns the DWORD value, first writing defaultValue if it is missing. A null key, an empty
      /// name or any registry error returns 0 instead.
      /// </summary>
      static private int GetOrSetIfMissingKeyValue(RegistryKey key, int defaultValue, string keyName) {
         if (key == null || string.IsNullOrEmpty(keyName))
            return 0;
         try {
            if (key.GetValue(keyName) == null)
               key.SetValue(keyName, defaultValue, RegistryValueKind.DWord);
            return Convert.ToInt32(key.GetValue(keyName));
         } catch (Exception) { }
         return 0;
      }

      /// <summary>
      /// String counterpart of the overload above: it writes defaultValue when the value is
      /// missing, and returns an empty string on a null key, an empty name or an error.
      /// </summary>
      static private string GetOrSetIfMissingKeyValue(RegistryKey key, string defaultValue, string keyName) {
         if (key == null || string.IsNullOrEmpty(keyName))
            return string.Empty;
         try {
            if (key.GetValue(keyName) == null)
               key.SetValue(keyName, defaultValue, RegistryValueKind.String);
            return Convert.ToString(key.GetValue(keyName));
         } catch (Exception) { }
         return string.Empty;
      }

      /// <summary>
      /// Opens the settings key for each write and closes it afterwards. If the key does not exist,
      /// nothing is written, and errors are swallowed.
      /// </summary>
      static private void SetCurrentUserSubKeyValue<T>(string subKeyName, T value, RegistryValueKind valueKind) {
         if (string.IsNullOrEmpty(subKeyName))
            return;
         RegistryKey rkSettings = null;
         try {
            rkSettings = Registry.CurrentUser.OpenSubKey(HardcodedValues.RegSettings, true);
            if (rkSettings != null) {
               rkSettings.SetValue(subKeyName, value, valueKind);
               rkSettings.Close();
            }
         } catch (Exception) {
            if (rkSettings != null)
               rkSettings.Close();
         }
      }
      #endregion

      #region Library Path
     public static string GetLibraryPath(UIApplication app) {
         if (null == app)
            return string.Empty;
         // Only the first configured library path is used. With none, FirstOrDefault yields a pair
         // whose Value is null, and the string overload then returns empty.
         string installedLibrary = app.Application.GetLibraryPaths().FirstOrDefault().Value;
         string versionNumber = app.Application.VersionNumber;
         return GetLibraryPath(installedLibrary, versionNumber);
      }

      public static string GetLibraryPath(ControlledApplication app) {
         if (null == app)
            return string.Empty;
         string installedLibrary = app.GetLibraryPaths().FirstOrDefault().Value;
         string versionNumber = app.VersionNumber;
         return GetLibraryPath(installedLibrary, versionNumber);
      }

      /// <summary>
      /// Returns empty if either input is empty. Otherwise it returns the library folder or,
      /// failing that, defaultLibrary itself.
      /// </summary>
      public static string GetLibraryPath(string defaultLibrary, string versionNumber) {
         if (string.IsNullOrEmpty(defaultLibrary) || string.IsNullOrEmpty(versionNumber))
            return string.Empty;

         string libPath = string.Empty;
         // A path containing "Libraries" is cut after its first occurrence, so
         // "C:\Content\Libraries\US Metric" becomes "C:\Content\Libraries".
         if (defaultLibrary.Contains("Libraries"))
            libPath = System.IO.Path.Combine(defaultLibrary.Substring(0, defaultLibrary.IndexOf("Libraries")), "Libraries");
         else {
            RegistryKey contentKey = null;
            // Otherwise the version number is put into the RevitContent key pattern, and the
            // C_LIBRARIES string is read from under the local machine hive. A non-string value or
            // a registry error leaves libPath empty.
            string registryStringKey = string.Format(HardcodedValues.RevitContent, versionNumber);
            try {
               contentKey = Registry.LocalMachine.OpenSubKey(registryStringKey);
               if (null != contentKey) {
                  object contentPath = contentKey.GetValue("C_LIBRARIES");
                  if (null != contentPath && contentPath is string)
                     libPath = (string)contentPath;
                  contentKey.Close();
               }
            }
            catch (Exception) {
               if (null != contentKey)
                  contentKey.Close();
            }
         }
         if (string.IsNullOrEmpty(libPath))
            libPath = defaultLibrary;
         return libPath;
      }

      #endregion

      #region private variables
      /// <summary>
      /// These initial values apply only until Init loads the registry, or when Init returns early.
      /// </summary>
      static private bool _disableJoin = true;
      static private bool _exportBasedOnViewSettings = false;
      static private bool _exportGrids = true;
      static private bool _allowFamilyMapping = false;
      static private bool _ignoreBeamsCutbacks = false;
      static private List<string> _directories = new List<string>();
      static private Country _country = Autodesk.FamilyMapping.Country.Unknown;
      static private ControlledApplication _controlledApp = null;
      static private string _lastLoadFamilyPath = string.Empty;
      #endregion
   };
}
