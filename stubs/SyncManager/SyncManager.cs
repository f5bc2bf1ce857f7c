// Stand-in for the synchronisation manager COM library (AdvanceSyncGTCLib16): a plain stand-in of an outside program
// with a dialog of its own. It keeps what the add-in gives it (the file path, the names, the type descriptions with
// their attribute descriptions, the host application's link and the host model the link gives) and opens no dialog:
// comparing the models and accepting changes is not rebuilt here.
using System.Collections.Generic;

namespace AdvanceSyncGTCLib16
{
    /// <summary>The kind of a change between the host model and the file's; the link compares a modification with
    /// the literal 0.</summary>
    public enum ChangeType
    {
        ctModification = 0,
        ctCreation = 1,
        ctRemoval = 2
    }

    /// <summary>Which of an attribute's pictures the dialog asks for.</summary>
    public enum AttBitmapType
    {
        abtHostApp,
        abtFile,
        abtIdent,
        abtModified,
        abtIncompatible,
        abtUnsupported,
        abtUnsupportedHostApp,
        abtUnsupportedFile
    }

    /// <summary>How the dialog shows an attribute's value: a picture or text.</summary>
    public enum AttDisplayType
    {
        adtBMP,
        adtString
    }

    /// <summary>What an attribute's value is formatted for; the link only compares it with 0.</summary>
    public enum FormatFor
    {
    }

    /// <summary>A method the manager evaluates an attribute with.</summary>
    public class GRTCSyncGTCMethodDesc
    {
        public string MethodName { get; set; }
    }

    public interface IGRTCSyncGTCAttDesc
    {
        string InternalAttName { get; }
    }

    /// <summary>An attribute of a type: the name shown, the internal name and whether the host application evaluates
    /// it, with its methods.</summary>
    public class GRTCSyncGTCAttDesc : IGRTCSyncGTCAttDesc
    {
        private readonly List<GRTCSyncGTCMethodDesc> _methods = new List<GRTCSyncGTCMethodDesc>();

        public string AttName { get; set; }
        public string InternalAttName { get; set; }
        public bool EvaluatedByHostApp { get; set; }
        public IList<GRTCSyncGTCMethodDesc> Methods => _methods.AsReadOnly();

        public void addMethodDesc(GRTCSyncGTCMethodDesc methodDesc)
        {
            _methods.Add(methodDesc);
        }
    }

    /// <summary>A type of the exchange model the manager synchronises: its exchange model name, the name shown and
    /// its attributes in the order they were added.</summary>
    public class GRTCSyncGTCGREXTypeDesc
    {
        private readonly List<GRTCSyncGTCAttDesc> _attributes = new List<GRTCSyncGTCAttDesc>();

        public string GREXTypeName { get; set; }
        public string UserTypeName { get; set; }
        public IList<GRTCSyncGTCAttDesc> Attributes => _attributes.AsReadOnly();

        public void addAttDesc(GRTCSyncGTCAttDesc attDesc)
        {
            _attributes.Add(attDesc);
        }
    }

    /// <summary>The host application's link, which the manager asks for the host model and tells when its dialog
    /// closes. The link's other methods (attribute values, pictures, applying changes) are called by the dialog,
    /// which the stand-in does not have.</summary>
    public interface IGRTCHostAppToSyncGTCLink
    {
        object getHostAppModel();
        void notifyDlgBarWillClose();
        void notifyDlgBarClosed();
    }

    public interface IGRTCHostAppToSyncGTCLink2
    {
    }

    public interface IGRTCHostAppToSyncGTCLink4
    {
    }

    public interface IGRTCHostAppToSyncGTCLink5
    {
    }

    /// <summary>The filter the manager reads the file's objects through.</summary>
    public interface IGTCSyncFilter
    {
    }

    public interface IGRTCSyncGTCManager
    {
        void setGTCFilePath(string path);
        void setAttElementTypeName(string name);
        void setAttEffortsName(string name);
        void setAttTorsorFxName(string name);
        void setAttTorsorFyName(string name);
        void setAttTorsorFzName(string name);
        void setAttTorsorMxName(string name);
        void setAttTorsorMyName(string name);
        void setAttTorsorMzName(string name);
        void setAttLevelStoreyName(string name);
        void setDialogBarModal(bool modal);
        void setIsUsedFromRevit(bool usedFromRevit);
        void setHostAppName(string name);
        void setHostAppModelName(string name);
        void setHostAppFilePath(string path);
        void setLanguage(int language);
        void setHostAppLink(object link);
        void addGREXTypeDesc(GRTCSyncGTCGREXTypeDesc typeDesc);
        void initSynchronisation(long parentWindow);
        void Update();
        void Close();
    }

    /// <summary>The manager: it keeps its settings and the link, and takes the host model from the link when the link
    /// is set, when synchronisation starts and on each update. The dialog counts as open from initSynchronisation until
    /// Close, which tells the link that it closes.</summary>
    public class GRTCSyncGTCManager : IGRTCSyncGTCManager
    {
        private readonly List<GRTCSyncGTCGREXTypeDesc> _typeDescs = new List<GRTCSyncGTCGREXTypeDesc>();

        public string GTCFilePath { get; private set; }
        public string HostAppName { get; private set; }
        public string HostAppModelName { get; private set; }
        public string HostAppFilePath { get; private set; }
        public bool DialogBarModal { get; private set; }
        public bool IsUsedFromRevit { get; private set; }
        public int Language { get; private set; }
        public object HostAppLink { get; private set; }
        public object HostAppModel { get; private set; }
        public long ParentWindow { get; private set; }
        public bool IsDialogOpen { get; private set; }
        public IList<GRTCSyncGTCGREXTypeDesc> TypeDescs => _typeDescs.AsReadOnly();

        /// <summary>The names of the attributes the manager treats apart: the element type, the efforts, the torsor's
        /// components and the storey of a level.</summary>
        public string AttElementTypeName { get; private set; }
        public string AttEffortsName { get; private set; }
        public string AttTorsorFxName { get; private set; }
        public string AttTorsorFyName { get; private set; }
        public string AttTorsorFzName { get; private set; }
        public string AttTorsorMxName { get; private set; }
        public string AttTorsorMyName { get; private set; }
        public string AttTorsorMzName { get; private set; }
        public string AttLevelStoreyName { get; private set; }

        public void setGTCFilePath(string path) { GTCFilePath = path; }
        public void setAttElementTypeName(string name) { AttElementTypeName = name; }
        public void setAttEffortsName(string name) { AttEffortsName = name; }
        public void setAttTorsorFxName(string name) { AttTorsorFxName = name; }
        public void setAttTorsorFyName(string name) { AttTorsorFyName = name; }
        public void setAttTorsorFzName(string name) { AttTorsorFzName = name; }
        public void setAttTorsorMxName(string name) { AttTorsorMxName = name; }
        public void setAttTorsorMyName(string name) { AttTorsorMyName = name; }
        public void setAttTorsorMzName(string name) { AttTorsorMzName = name; }
        public void setAttLevelStoreyName(string name) { AttLevelStoreyName = name; }
        public void setDialogBarModal(bool modal) { DialogBarModal = modal; }
        public void setIsUsedFromRevit(bool usedFromRevit) { IsUsedFromRevit = usedFromRevit; }
        public void setHostAppName(string name) { HostAppName = name; }
        public void setHostAppModelName(string name) { HostAppModelName = name; }
        public void setHostAppFilePath(string path) { HostAppFilePath = path; }
        public void setLanguage(int language) { Language = language; }

        public void setHostAppLink(object link)
        {
            HostAppLink = link;
            HostAppModel = (link as IGRTCHostAppToSyncGTCLink)?.getHostAppModel();
        }

        public void addGREXTypeDesc(GRTCSyncGTCGREXTypeDesc typeDesc)
        {
            _typeDescs.Add(typeDesc);
        }

        public void initSynchronisation(long parentWindow)
        {
            ParentWindow = parentWindow;
            HostAppModel = (HostAppLink as IGRTCHostAppToSyncGTCLink)?.getHostAppModel();
            IsDialogOpen = true;
        }

        /// <summary>The host model changed: the manager takes it again from the link.</summary>
        public void Update()
        {
            HostAppModel = (HostAppLink as IGRTCHostAppToSyncGTCLink)?.getHostAppModel();
        }

        public void Close()
        {
            if (!IsDialogOpen)
                return;
            IsDialogOpen = false;
            var link = HostAppLink as IGRTCHostAppToSyncGTCLink;
            if (link != null)
            {
                link.notifyDlgBarWillClose();
                link.notifyDlgBarClosed();
            }
        }
    }
}
