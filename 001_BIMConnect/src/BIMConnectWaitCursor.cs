using System;
using System.Windows.Forms;

namespace BIMConnect
{
    /// <summary>
    /// Shows the wait cursor from its creation until it is disposed.
    /// </summary>
    public class BIMConnectWaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public BIMConnectWaitCursor()
        {
            _previous = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = _previous;
        }
    }
}
