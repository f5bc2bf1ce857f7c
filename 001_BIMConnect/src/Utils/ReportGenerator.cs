using System.Collections.Generic;
using System.IO;

namespace BIMConnect.Utils
{
    /// <summary>
    /// Collects report lines, from any thread, and writes them to the report file in the order they came.
    /// </summary>
    public class ReportGenerator
    {
        private readonly List<string> _lines = new List<string>();
        private string _fileName = string.Empty;

        public void AddReportLine(string line)
        {
            lock (_lines)
                _lines.Add(line);
        }

        public void SetFileName(string fileName)
        {
            _fileName = fileName;
        }

        public void DoReport()
        {
            lock (_lines)
                File.WriteAllLines(_fileName, _lines);
        }
    }
}
