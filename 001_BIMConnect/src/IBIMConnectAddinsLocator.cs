/*
 * COM-visible interface with a fixed GUID; its single method takes a list of path strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace BIMConnect
{
    [ComVisible(true)]
    [Guid("7865788F-FF4D-40C0-AFBD-E30D583FBDC6")]
    public interface IBIMConnectAddinsLocator
    {
        void InstallLocator(List<string> paths);
    }
}
