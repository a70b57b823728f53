/*
 * Stand-in for the video card and its driver (user32/kernel32 display calls), built as
 * libuser32.so. One display; its modes are the lines of display-modes.txt in the working
 * directory, "WIDTHxHEIGHT@HZ", 32-bit colour, the current one followed by " *".
 * No file means a card that is not ready.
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

typedef struct { int w, h, hz, current; } Mode;

static int lastError = 0;

static int readModes(Mode *modes)
{
    FILE *f = fopen(MODES_FILE, "r");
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

/* DEVMODE offsets of the ANSI layout: dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFrequency. */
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
    int n = readModes(modes), i;
    if (n < 0)
        return 0;
    for (i = 0; i < n; i++)
        if (modeNum == ENUM_CURRENT_SETTINGS ? modes[i].current : i == modeNum)
        {
            fillMode(devMode, &modes[i]);
            return 1;
        }
    lastError = ERROR_NO_MORE_FILES;
    return 0;
}

int ChangeDisplaySettings(const char *devMode, int flags)
{
    Mode modes[MAX_MODES];
    int n = readModes(modes), i, found = -1, w, h, hz;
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
    f = fopen(MODES_FILE, "w");
    if (f == NULL)
        return DISP_CHANGE_FAILED;
    for (i = 0; i < n; i++)
        fprintf(f, "%dx%d@%d%s\n", modes[i].w, modes[i].h, modes[i].hz, i == found ? " *" : "");
    fclose(f);
    return 0;
}

int ChangeDisplaySettingsEx(const char *deviceName, const char *devMode, const char *hwnd,
    int flags, const char *param)
{
    return ChangeDisplaySettings(devMode, flags);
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
