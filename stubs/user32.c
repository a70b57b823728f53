/*
 * Stand-in for the video card and its driver (user32/kernel32 display calls), built as
 * libuser32.so. The modes of \\.\DISPLAY1 are the lines of display-modes.txt in the working
 * directory, "WIDTHxHEIGHT@HZ", 32-bit colour, the current one followed by " *"; those of another
 * display, such as \\.\DISPLAY2, are in display-modes-DISPLAY2.txt.
 * No file means a display that is not ready.
 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define MODES_FILE "display-modes.txt"
#define MAX_MODES 256
#define ENUM_CURRENT_SETTINGS -1
#define CDS_TEST 2
#define DISP_CHANGE_FAILED -1
#define DISP_CHANGE_BADMODE -2
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_NO_MORE_FILES 18
#define ERROR_INVALID_PARAMETER 87
#define DEVMODE_SIZE 156

typedef struct { int w, h, hz, current; } Mode;

static int lastError = 0;

/* No name, or \\.\DISPLAY1, is the primary display. */
static const char *modesFile(const char *deviceName, char *file, size_t size)
{
    const char *name = deviceName == NULL ? NULL : strrchr(deviceName, '\\');
    if (name == NULL || strcmp(name + 1, "DISPLAY1") == 0)
        return MODES_FILE;
    snprintf(file, size, "display-modes-%s.txt", name + 1);
    return file;
}

static int readModes(const char *file, Mode *modes)
{
    FILE *f = fopen(file, "r");
    char line[128];
    int n = 0;
    if (f == NULL)
    {
        lastError = ERROR_FILE_NOT_FOUND;
        return -1;
    }
    while (n < MAX_MODES && fgets(line, sizeof line, f) != NULL)
    {
        Mode *m = &modes[n];
        if (sscanf(line, "%dx%d@%d", &m->w, &m->h, &m->hz) != 3)
            continue;
        m->current = strchr(line, '*') != NULL;
        n++;
    }
    fclose(f);
    return n;
}

/* DEVMODE offsets of the ANSI layout: dmSize 36, and dmBitsPerPel, dmPelsWidth, dmPelsHeight,
   dmDisplayFrequency. */
static void fillMode(char *devMode, const Mode *m)
{
    short bits = 32;
    memcpy(devMode + 104, &bits, sizeof bits);
    memcpy(devMode + 108, &m->w, sizeof m->w);
    memcpy(devMode + 112, &m->h, sizeof m->h);
    memcpy(devMode + 120, &m->hz, sizeof m->hz);
}

int EnumDisplaySettings(const char *deviceName, int modeNum, char *devMode)
{
    Mode modes[MAX_MODES];
    char file[64];
    short size;
    int n = readModes(modesFile(deviceName, file, sizeof file), modes), i;
    if (n < 0)
        return 0;
    memcpy(&size, devMode + 36, sizeof size);
    if (size != DEVMODE_SIZE)
    {
        lastError = ERROR_INVALID_PARAMETER;
        return 0;
    }
    for (i = 0; i < n; i++)
        if (modeNum == ENUM_CURRENT_SETTINGS ? modes[i].current : i == modeNum)
        {
            fillMode(devMode, &modes[i]);
            return 1;
        }
    lastError = ERROR_NO_MORE_FILES;
    return 0;
}

static int changeMode(const char *file, const char *devMode, int flags)
{
    Mode modes[MAX_MODES];
    int n = readModes(file, modes), i, found = -1, w, h, hz;
    FILE *f;
    memcpy(&w, devMode + 108, sizeof w);
    memcpy(&h, devMode + 112, sizeof h);
    memcpy(&hz, devMode + 120, sizeof hz);
    for (i = 0; i < n; i++)
        if (modes[i].w == w && modes[i].h == h && modes[i].hz == hz)
            found = i;
    if (found < 0)
        return DISP_CHANGE_BADMODE;
    if (flags & CDS_TEST)
        return 0;
    f = fopen(file, "w");
    if (f == NULL)
        return DISP_CHANGE_FAILED;
    for (i = 0; i < n; i++)
        fprintf(f, "%dx%d@%d%s\n", modes[i].w, modes[i].h, modes[i].hz, i == found ? " *" : "");
    fclose(f);
    return 0;
}

int ChangeDisplaySettings(const char *devMode, int flags)
{
    return changeMode(MODES_FILE, devMode, flags);
}

int ChangeDisplaySettingsEx(const char *deviceName, const char *devMode, const char *hwnd,
    int flags, const char *param)
{
    char file[64];
    return changeMode(modesFile(deviceName, file, sizeof file), devMode, flags);
}

int GetLastError(void)
{
    return lastError;
}

/* Linux has no 8.3 names: an existing path is its own short name. */
int GetShortPathName(const char *longPath, char *shortPath, int size)
{
    int len = (int)strlen(longPath);
    if (access(longPath, F_OK) != 0)
    {
        lastError = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    if (len < size)
        memcpy(shortPath, longPath, len + 1);
    return len;
}
