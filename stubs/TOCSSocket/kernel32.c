/* Stand-in for kernel32's SetLocalTime (DllImport "Kernel32.dll" in src/Send_ParkingInfoPlatformMessage.cs):
 * keeps the time it was given in a file and leaves the clock alone.
 *   KERNEL32_LOCALTIME_FILE  where each call's time is appended as "yyyy-MM-dd HH:mm:ss.fff dayOfWeek"
 *                            (default: localtime.txt beside this .so)
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct {
    unsigned short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

/* Win32 BOOL: 4 bytes, nonzero = TRUE */
int SetLocalTime(const SYSTEMTIME *t)
{
    char path[4096], so[4096] = ".";
    const char *v = getenv("KERNEL32_LOCALTIME_FILE");
    Dl_info info;
    if (v && *v)
        snprintf(path, sizeof path, "%s", v);
    else {
        if (dladdr((void *)SetLocalTime, &info) && info.dli_fname)
            snprintf(so, sizeof so, "%s", info.dli_fname);
        snprintf(path, sizeof path, "%s/localtime.txt", dirname(so));
    }
    FILE *f = fopen(path, "a");
    if (!f)
        return 0;
    fprintf(f, "%04u-%02u-%02u %02u:%02u:%02u.%03u %u\n", t->wYear, t->wMonth, t->wDay, t->wHour, t->wMinute,
            t->wSecond, t->wMilliseconds, t->wDayOfWeek);
    fclose(f);
    return 1;
}
