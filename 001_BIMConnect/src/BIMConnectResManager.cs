/*
 * Loads the add-in's localized resources once into a static key-to-object dictionary and answers
 * lookups from it. Init must run first: it maps the Revit language to a culture, reads that
 * culture's resource set from the executing assembly and stores all of its entries. Until then, or
 * when a key is missing or holds another type, GetString returns an empty string and GetObject
 * returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Windows;


namespace BIMConnect
{
    public class BIMConnectResManager
    {
        /// <summary>
        /// Stays null until Init runs, and each later Init call replaces the whole dictionary.
        /// </summary>
        private static Dictionary<string, object> _resourceDict = null;

        public static void Init(Autodesk.Revit.ApplicationServices.LanguageType language)
        {
            System.Reflection.Assembly curAss = System.Reflection.Assembly.GetExecutingAssembly();
            if (curAss != null)
            {
                _resourceDict = GetResources(GetCulture(language), @"BIMConnect.res.LocalRes", curAss);                
            }
        }

        public static string GetString(string id)
        {
            if (_resourceDict == null || string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }

            object value = null;
            if (_resourceDict.TryGetValue(id, out value) && value != null)
            {
                // A value that is not a string gives an empty string; it is not converted.
                if (value is string)
                {
                    return Convert.ToString(value);
                }
            }
            return string.Empty;
        }

        public static T GetObject<T>(string id) where T : class
        {
            if (_resourceDict == null || string.IsNullOrEmpty(id))
            {
                return null;
            }

            object value = null;
           if (_resourceDict.TryGetValue(id, out value) && value != null)
            {
                // A stored value of another type gives null rather than a cast exception.
                if (value is T)
                {
                    return value as T;
                }
            }
            return null;        
        }

        private static CultureInfo GetCulture(Autodesk.Revit.ApplicationServices.LanguageType country)
        {
            // Only English_USA is mapped, so every other language also falls back to en-US.
            Dictionary<Autodesk.Revit.ApplicationServices.LanguageType, string> supportedCultureMap = new Dictionary<Autodesk.Revit.ApplicationServices.LanguageType, string>()
            {
                { Autodesk.Revit.ApplicationServices.LanguageType.English_USA,"en-US"},
            };
            if (supportedCultureMap.ContainsKey(country))
            {
                return new CultureInfo(supportedCultureMap[country]);
            }
            return new CultureInfo("en-US");
        }

        private static Dictionary<string, object> GetResources(CultureInfo cultureInfo, string baseName, System.Reflection.Assembly assembly)
        {
            if (cultureInfo == null || string.IsNullOrEmpty(baseName) || assembly == null)
            {
                return new Dictionary<string, object>();
            }

            ResourceManager resMan = new ResourceManager(baseName, assembly);
            if (resMan != null)
            {
                // If reading fails, for example because no resource set can be found, the
                // exception is swallowed and an empty dictionary is returned.
                try
                {
                    // The two true arguments let the set be loaded if it is not cached yet and
                    // fall back to parent cultures, such as from en-US to the neutral resources.
                    using (ResourceSet resourceSet = resMan.GetResourceSet(cultureInfo, true, true))
                    {
                        return resourceSet.OfType<DictionaryEntry>().ToDictionary(r => r.Key.ToString(), r => r.Value);
                    }
                }

                catch (Exception)
                {
                }
            }
            return new Dictionary<string, object>();
        }     

    }
}
