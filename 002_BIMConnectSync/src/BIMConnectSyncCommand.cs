/*
 * Starts a synchronisation session between the active Revit document and a GRTCSyncGTCManager,
 * then applies the edits that session asks for. Execute clears the cache, builds the host model
 * through a BIMConnectHostApplicationLink, registers the GREX type descriptions, configures the
 * manager and links it to that host link. It then opens the dialog when a main window exists and
 * hooks Idling. OnIdling applies requests queued on the host link's Manager, but only while no
 * Revit task is running. OnDocumentChanged closes the manager and drops the host link, which makes
 * the next OnIdling call unsubscribe itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using AdvanceSyncGTCLib16;
using BIMConnect;
using BIMConnect.ExtensibleStorage;
using BIMConnect.Utils;

namespace BIMConnectSync
{
    /// <summary>
    /// With manual transactions Revit opens none around Execute, so document edits have to open
    /// their own, as the SyncUpdate branch in OnIdling does with StartAndCommit.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class BIMConnectSyncCommand : IExternalCommand
    {
        /// <summary>
        /// Host model link. OnIdling drains its Manager queue, and OnDocumentChanged sets it to
        /// null to end the session.
        /// </summary>
        private BIMConnectHostApplicationLink _hostAppLink;
        private IGRTCSyncGTCManager _syncManager;
        /// <summary>
        /// Static, so it is shared by every instance of the command. It is set only after the
        /// dialog opens, and while it is true Execute returns at once instead of starting a second
        /// session.
        /// </summary>
        public static Boolean IsDialogOpen = false;

        public BIMConnectSyncCommand()
        {
            _hostAppLink = null;
            _syncManager = null;
        }
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData,
            ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            try
            {
                if (IsDialogOpen)
                {
                    return Result.Succeeded;
                }

                if (Result.Succeeded != uiApp.InitApplication(false))
                {
                    return Result.Failed;
                }

                // Cleared before the host model is built, the same order the SyncUpdate branch
                // uses when it rebuilds.
                RevitCache.ClearAll();
                _hostAppLink = new BIMConnectHostApplicationLink(uiApp);
                _hostAppLink.BuildAppHostModel();
                _syncManager = new GRTCSyncGTCManager();
                // Must follow the creation of _syncManager, since AddTypeDesc registers
                // descriptions on it.
                AddTypeDesc();


                // GetPath gives the document's file name without folder or extension, or the
                // Documents folder path for an unsaved document.
                _syncManager.setGTCFilePath(GetPath(uiApp));
				_syncManager.setAttElementTypeName(BIMConnectResManager.GetString("S114"));
				_syncManager.setAttEffortsName(BIMConnectResManager.GetString("S115"));
                // Torsor component names are fixed strings, while the element type and efforts
                // names above come from resources.
                _syncManager.setAttTorsorFxName("Fx");
                _syncManager.setAttTorsorFyName("Fy");
                _syncManager.setAttTorsorFzName("Fz");
                _syncManager.setAttTorsorMxName("Mx");
                _syncManager.setAttTorsorMyName("My");
                _syncManager.setAttTorsorMzName("Mz");
                _syncManager.setAttLevelStoreyName("StoreyName");
                _syncManager.setDialogBarModal(true);
                _syncManager.setIsUsedFromRevit(true);
				_syncManager.setHostAppName(BIMConnectResManager.GetString("S100"));
				_syncManager.setHostAppModelName(BIMConnectResManager.GetString("S100"));
                _syncManager.setHostAppFilePath(uiApp.getActiveDocument().PathName);
                // 1033 is the Windows locale ID for English (United States).
                _syncManager.setLanguage(1033);
                // The manager gets the same link whose Manager queue OnIdling drains.
                _syncManager.setHostAppLink(_hostAppLink);

                // Closing the session when another document becomes active keeps it from acting on
                // a document it was not built for.
                DocumentEvents.Subscribe(OnDocumentChanged);
                // Without a main window handle (under Mono there is none) the dialog is not opened;
                // the session is set up all the same and its requests are applied from Idling.
                if (MainProcessHandle != IntPtr.Zero)
                {
                    // The main window handle is passed as a long when the dialog is opened, and
                    // IsDialogOpen is set only on this path.
                    _syncManager.initSynchronisation((long)MainProcessHandle);
                    IsDialogOpen = true;
                }
                uiApp.Idling += new EventHandler<IdlingEventArgs>(OnIdling);
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as Failed. Steps already done, such as the
                // document subscription, are not undone.
                ExceptionDumper.DumpException(ex);
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        private void OnDocumentChanged(object sender, EventArgs e)
        {
            if(null != _syncManager)
                _syncManager.Close();
            // Requests still queued were made for the document the session was built for.
            _hostAppLink = null;
        }

        /// <summary>
        /// Zero when the process has no main window, which Execute treats as no dialog.
        /// </summary>
        private IntPtr MainProcessHandle
        {
            get
            {
                var process = Process.GetCurrentProcess();
                if (null == process || process.MainWindowHandle == IntPtr.Zero)
                    return IntPtr.Zero;
                return process.MainWindowHandle;
            }
        }

        /// <summary>
        /// For a document saved as Tower.rvt this returns Tower. An empty PathName, as for an
        /// unsaved document, gives the user's Documents folder path instead.
        /// </summary>
        private string GetPath(UIApplication app)
        {
            // default meta file name is host file name
            var path = "";
            var hostFilePath = app.getActiveDocument().PathName;
            if (!String.IsNullOrEmpty(hostFilePath))
                path = System.IO.Path.GetFileNameWithoutExtension(hostFilePath);
            else
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return path;
        }

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            // A session ended by a change of document stops listening.
            if (null == _syncManager || null == _hostAppLink)
            {
                (sender as UIApplication).Idling -= OnIdling;
                return;
            }
            Document doc = (sender as UIApplication).getActiveDocument();
            // Nothing is applied while Revit runs a task; the next Idling call tries again.
            if (doc.IsAnyTaskInProgress())
                return;
            try
            {
                SyncArguments args = null;
                // The task check is repeated before each pop, so a request that leaves a task
                // running stops the loop and later requests wait for a later Idling call. Pop
                // returns null while the queue is locked, which also ends the loop.
                while (!doc.IsAnyTaskInProgress() && null != (args = _hostAppLink.Manager.Pop()))
                    switch (args.Id)
                    {
                        case RequestId.Create:
                            _hostAppLink.applyObjectCreation(args.FileObject);
                            break;
                        case RequestId.Update:
                            _hostAppLink.applyObjectModifications(args.HostObject, args.FileObject, args.Attributes, false);
                            break;
                        case RequestId.Delete:
                            _hostAppLink.applyObjectRemoval(args.HostObject, false);
                            break;
                        case RequestId.Resolve:
                            _hostAppLink.ResolveUnknownSections(args.Elements);
                            break;
                        case RequestId.PrepareStorage:
                            StorageTableUtils.Create(doc, true);
                            break;
                        case RequestId.SaveStorage:
                            StorageTableUtils.Save();
                            break;
                        case RequestId.SyncUpdate:
                            // Clears the cache after all modifications and rebuilds the host
                            // model, then refreshes the dialog.
                            doc.StartAndCommit<bool>(
                                BIMConnectResManager.GetString("S125"),
                                () => {
                                    RevitCache.ClearAll();
                                    _hostAppLink.BuildAppHostModel();
                                    return true;
                                },
                                null
                            );
                            if(null != _syncManager)
                                _syncManager.Update();
                            break;
                    }
            }
            catch (Exception ex)
            {
                // The request that threw has already been popped and is not pushed back; the rest
                // stay queued for the next Idling call.
                ExceptionDumper.DumpException(ex);
            }
        }

        /// <summary>
        /// Names missing from SyncAttributeBuilder's map give null and are skipped; every name
        /// listed here is in that map.
        /// </summary>
        private void AddTypeDesc()
        {
            foreach(string grexName in new List<string>
            {
            "GREXWall",
            "GREXColumn",
            "GREXSlab",
            "GREXBeam",
            "GREXFootingI",
            "GREXFootingC",
            "GREXPlate",
            "GREXJoint",
            "GREXGrid"
            })
            {
                GRTCSyncGTCGREXTypeDesc desc = SyncAttributeBuilder.BuildSyncTypeDesc(grexName);
                if (null != desc)
                    _syncManager.addGREXTypeDesc(desc);
            }
        }
    }
}
