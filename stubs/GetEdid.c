/*
 * Stand-in for the maker's GetEdid.exe, the monitor's EDID reader. It reads the 128-byte EDID
 * from edid.bin in the working directory, decodes the first detailed timing descriptor and
 * writes key EDIDResult (string values hor, ver, hz; "0" for a missing or bad EDID) and key
 * EDIDContent (the bytes as hex text) under HKCU\Software\AlririoUtil\SetResolution, in Mono's
 * registry files.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define KEY_DIR "/.mono/registry/CurrentUser/software/alririoutil/setresolution/"

static const unsigned char header[8] = { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 };

static FILE *openValues(const char *home, const char *key)
{
    char path[1024], *p;
    snprintf(path, sizeof path, "%s" KEY_DIR "%s/", home, key);
    for (p = path + 1; *p; p++)
        if (*p == '/')
        {
            *p = '\0';
            mkdir(path, 0755);
            *p = '/';
        }
    strcat(path, "values.xml");
    return fopen(path, "w");
}

int main(void)
{
    unsigned char edid[128];
    unsigned char sum = 0;
    int hor = 0, ver = 0, hz = 0, valid = 0, i;
    const char *home = getenv("HOME");
    FILE *f = fopen("edid.bin", "rb");

    if (f != NULL)
    {
        valid = fread(edid, 1, sizeof edid, f) == sizeof edid && memcmp(edid, header, 8) == 0;
        fclose(f);
    }
    for (i = 0; valid && i < 128; i++)
        sum += edid[i];
    valid = valid && sum == 0;
    if (valid)
    {
        const unsigned char *d = edid + 54;
        long clock = (d[0] | d[1] << 8) * 10000L;
        int hBlank = d[3] | (d[4] & 0x0F) << 8, vBlank = d[6] | (d[7] & 0x0F) << 8;
        long total;
        hor = d[2] | (d[4] & 0xF0) << 4;
        ver = d[5] | (d[7] & 0xF0) << 4;
        total = (long)(hor + hBlank) * (ver + vBlank);
        if (total > 0)
            hz = (int)((clock + total / 2) / total);
    }

    f = openValues(home, "edidresult");
    if (f == NULL)
        return 1;
    fprintf(f, "<values><value name=\"hor\" type=\"string\">%d</value>"
        "<value name=\"ver\" type=\"string\">%d</value>"
        "<value name=\"hz\" type=\"string\">%d</value></values>\n", hor, ver, hz);
    fclose(f);

    f = openValues(home, "edidcontent");
    if (f == NULL)
        return 1;
    fprintf(f, "<values><value name=\"EDID\" type=\"string\">");
    for (i = 0; valid && i < 128; i++)
        fprintf(f, "%02X", edid[i]);
    fprintf(f, "</value></values>\n");
    fclose(f);
    return 0;
}
