using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using ADVANCEEXCHANGEMODELLib16;

namespace BIMConnect
{
   /// <summary>
   /// The add-in's build data, read from its assembly: the version, the build date the build stamps into it,
   /// and the file version of the exchange model library it works with.
   /// </summary>
   public class BuildInfo
   {
      public Version Number { get; private set; }
      public DateTime Date { get; private set; }
      public string GTCFileVersion { get; private set; }

      public static BuildInfo GetFromExecutingAssembly()
      {
         Assembly assembly = Assembly.GetExecutingAssembly();
         string buildDate = assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                                    .Where(a => a.Key == "BuildDate").Select(a => a.Value).FirstOrDefault();
         return new BuildInfo
         {
            Number = assembly.GetName().Version,
            Date = DateTime.ParseExact(buildDate, "yyyy-MM-dd", CultureInfo.InvariantCulture),
            GTCFileVersion = FileVersionInfo.GetVersionInfo(typeof(GREXModelClass).Assembly.Location).FileVersion
         };
      }
   }
}
