/* Plain stand-in for the native libraries the add-in calls: the profile library AdvanceGTCProfiles16_64
   (a database of profile shapes, not rebuilt here), the synchronisation dialog's resource library
   BIMConnectSyncRes and USER32's SetForegroundWindow. The profile library knows no profile: each call answers
   "not found" (0) and leaves the outputs at zero. BIMConnect.dll.config and BIMConnectSync.dll.config map the
   libraries' names onto this file. */

int GetProfileInformation(const void *profile, double *deltaX, double *deltaY, double *height, double *width)
{
    *deltaX = *deltaY = *height = *width = 0.0;
    return 0;
}

int getRefOffsets(const void *profile, int refAxis, double *offsetX, double *offsetY)
{
    *offsetX = *offsetY = 0.0;
    return 0;
}

/* Plain stand-in for the sync dialog's resource library BIMConnectSyncRes: its pictures are kept under the ids the
   add-in asks for, so an id translates to itself, and the module handle is the address this library is loaded at.
   BIMConnectSync.dll.config maps the library's name onto this file. */

#define _GNU_SOURCE
#include <dlfcn.h>

int TranslateResourceId(int resource)
{
    return resource;
}

void *GetResourceModuleHandle(void)
{
    Dl_info info;
    return dladdr((void *)&GetResourceModuleHandle, &info) ? info.dli_fbase : 0;
}

/* Plain stand-in for USER32's SetForegroundWindow: there is no window manager to ask, so no window is brought
   forward; the answer is whether a window was named (a non-zero handle). BIMConnectSync.dll.config maps USER32.DLL
   onto this file. */
int SetForegroundWindow(void *window)
{
    return window != 0;
}
