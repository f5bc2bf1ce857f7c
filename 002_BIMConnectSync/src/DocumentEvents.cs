using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using BIMConnect.Utils;

namespace BIMConnectSync
{
    /// <summary>
    /// Tells the session when another document becomes active than the one it was started on: one opened or switched
    /// to, or the active one closed. The host is asked when it idles, which is where queued requests are applied, so
    /// the session is closed before any of them reaches the other document; the session's own transactions change
    /// nothing here.
    /// </summary>
    public static class DocumentEvents
    {
        private static UIApplication _app;
        private static Document _document;
        private static EventHandler _handlers;

        /// <summary>
        /// Calls the handler once when another document becomes active than the one active now. The application is
        /// the one the command started with (RevitLinkUtils.App).
        /// </summary>
        public static void Subscribe(EventHandler handler)
        {
            if (_app == null)
            {
                _app = RevitLinkUtils.App;
                _document = RevitLinkUtils.getActiveDocument(_app);
                _app.Idling += OnIdling;
            }
            _handlers += handler;
        }

        /// <summary>Forgets every handler and stops watching the host.</summary>
        public static void Clear()
        {
            if (_app != null)
                _app.Idling -= OnIdling;
            _app = null;
            _document = null;
            _handlers = null;
        }

        private static void OnIdling(object sender, IdlingEventArgs e)
        {
            if (_app == null || RevitLinkUtils.getActiveDocument(_app) == _document)
                return;
            EventHandler handlers = _handlers;
            Clear();
            handlers?.Invoke(sender, EventArgs.Empty);
        }
    }
}
