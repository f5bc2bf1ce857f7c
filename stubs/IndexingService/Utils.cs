// Small working replacement for Autodesk.IndexingService: the XML reader the add-in calls.
using System.IO;
using System.Xml.Serialization;

namespace Autodesk.IndexingService
{
    public static class Utils
    {
        /// <summary>Reads an object of type T from an XML file written by XmlSerializer.</summary>
        public static T Deserialize<T>(string fileName) where T : class
        {
            using (var stream = File.OpenRead(fileName))
                return new XmlSerializer(typeof(T)).Deserialize(stream) as T;
        }
    }
}
