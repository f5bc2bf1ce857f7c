using System.Windows.Forms;
using ADVANCEEXCHANGEMODELLib16;
using BIMConnect.Objects;
using BIMConnect.Utils;

namespace BIMConnect
{
    /// <summary>
    /// Reads an exchange file of one of the import formats into the exchange model, through the exchange model's
    /// reader for that format. A file that cannot be read leaves the model as it was; with showMessages the reason
    /// is shown to the user.
    /// </summary>
    public class ExchangeFormatsManager
    {
        private readonly ImportExportFormat _format;
        private readonly bool _showMessages;

        public ExchangeFormatsManager(ImportExportFormat format, bool showMessages)
        {
            _format = format;
            _showMessages = showMessages;
        }

        public bool Execute(ref GREXModel model, string fileName)
        {
            try
            {
                switch (_format)
                {
                    case ImportExportFormat.kSDNF:
                    case ImportExportFormat.kSDNF2:
                    case ImportExportFormat.kSDNF3:
                        GREXFileReaders.ReadSDNF(model, fileName);
                        break;
                    case ImportExportFormat.kSMLX:
                        GREXFileReaders.ReadSMLX(model, fileName);
                        break;
                    case ImportExportFormat.kCIS2:
                        GREXFileReaders.ReadCIS2(model, fileName);
                        break;
                    case ImportExportFormat.kPSS:
                        GREXFileReaders.ReadPSS(model, fileName);
                        break;
                    default:
                        return false;
                }
                return true;
            }
            catch (GREXReadException ex)
            {
                if (_showMessages)
                    MessageBox.Show(ex.Message, BIMConnectResManager.GetString("R176"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }
    }
}
