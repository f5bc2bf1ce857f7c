namespace BIMConnect
{
    /// <summary>
    /// Exports the document into the exchange model. Analyser is the analysis-results reader the export loads for
    /// hubs; null while none is loaded.
    /// </summary>
    public class BIMConnectExporter
    {
        public static object Analyser { get; private set; }
    }
}
