/* Plain stand-in for the native libraries the add-in calls: the profile library AdvanceGTCProfiles16_64
   (a database of profile shapes, not rebuilt here). It knows no profile: each call answers "not found" (0)
   and leaves the outputs at zero. BIMConnect.dll.config maps the library's name onto this file. */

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
