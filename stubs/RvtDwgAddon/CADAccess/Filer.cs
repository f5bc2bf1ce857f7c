// Stand-in for the steel modeler's database access (Autodesk.AdvanceSteel.CADAccess): a filer, the named values
// and version a rule object is saved with. A plain stand-in: it keeps what is written to it.
using System.Collections.Generic;

namespace Autodesk.AdvanceSteel.CADAccess
{
    public interface IFiler
    {
        void WriteVersion(int version);

        int ReadVersion();

        void WriteItem(object value, string name);

        /// <summary>
        /// The items written, by name.
        /// </summary>
        Dictionary<string, object> GetItems();
    }

    public class Filer : IFiler
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();
        private int version;

        public Filer()
        {
        }

        public void WriteVersion(int version) => this.version = version;

        public int ReadVersion() => version;

        /// <summary>
        /// Writes the value under the name, replacing an earlier one.
        /// </summary>
        public void WriteItem(object value, string name) => items[name] = value;

        public Dictionary<string, object> GetItems() => new Dictionary<string, object>(items);
    }
}
