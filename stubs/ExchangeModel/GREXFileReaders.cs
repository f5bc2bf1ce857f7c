// Small working replacement for the exchange model COM library (ADVANCEEXCHANGEMODELLib16): the readers of the
// exchange file formats, which fill an exchange model from a file. SDNF (the Steel Detailing Neutral Format,
// 2.0 and 3.x) and SMLX (the XML form of the exchange model) are read; CIS/2 and PSS cannot be read here.
using System;

namespace ADVANCEEXCHANGEMODELLib16
{
    /// <summary>A file that cannot be read: the message says why, in plain words.</summary>
    public class GREXReadException : Exception
    {
        public GREXReadException(string message) : base(message)
        {
        }

        public GREXReadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Reads exchange files into a model. Objects get their ids from the model (GenerateNextID); lengths reach
    /// the model in metres and angles in radians. A file that cannot be read throws GREXReadException.
    /// </summary>
    public static class GREXFileReaders
    {
        /// <summary>The SDNF version ("2.0", "3.0", ...) of the last SDNF file read.</summary>
        public static string LastSDNFVersion { get; private set; } = string.Empty;

        /// <summary>SDNF 2.0 or 3.x: title, linear members, plates and holes in plates.</summary>
        public static void ReadSDNF(GREXModel model, string fileName)
        {
            LastSDNFVersion = new SdnfReader(model, fileName).Read();
        }

        /// <summary>SMLX: the XML form of the exchange model (an element per object).</summary>
        public static void ReadSMLX(GREXModel model, string fileName)
        {
            new SmlxReader(model, fileName).Read();
        }

        public static void ReadCIS2(GREXModel model, string fileName)
        {
            throw new GREXReadException("CIS/2 files cannot be read here: " + fileName);
        }

        public static void ReadPSS(GREXModel model, string fileName)
        {
            throw new GREXReadException("PSS files cannot be read here: " + fileName);
        }
    }
}
