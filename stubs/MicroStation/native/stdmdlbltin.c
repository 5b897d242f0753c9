/* Part of the MicroStation stand-in: libstdmdlbltin.so, the native entry point that the add-in imports as
   stdmdlbltin.dll. The clip goes to the managed stand-in (Host.cs), which registers its handler when it
   starts and when it loads an add-in from the folder holding this library. */

typedef int (*stdmdlbltin_clip_handler)(void *modelRef, const double *points, int count);

static stdmdlbltin_clip_handler clipHandler;

void stdmdlbltin_setClipHandler(stdmdlbltin_clip_handler handler)
{
    clipHandler = handler;
}

/* points: count DPoint2d (x,y pairs). Returns 0 when the clip was set. */
int mdlRefFile_setClip(void *modelRef, double *points, int count)
{
    return clipHandler ? clipHandler(modelRef, points, count) : 1;
}
