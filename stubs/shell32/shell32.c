/* Stands in for the three functions of Windows' shell32.dll that ShellInterop.cs imports, so the
 * icon refresh and folder customisation calls return here instead of throwing
 * DllNotFoundException. There is no Explorer to notify, so each call is written to the file named
 * by $SHELL32_TRACE (if set). The ID list of this stand-in is a copy of the UTF-16 path.
 * Build: gcc -shared -fPIC -o libshell32.so shell32.c && ln -sf libshell32.so libShell32.so */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>

#define E_NOTIMPL 0x80004001u
#define E_FILE_NOT_FOUND 0x80070002u  /* HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND) */

static void utf8(const uint16_t *s, char *out, size_t n)
{
    size_t o = 0;
    for (; s && *s && o + 5 < n; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) out[o++] = c;
        else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 0x3F); out[o++] = 0x80 | (c >> 6 & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
}

static void trace(const char *fn, unsigned a, unsigned b, const char *path)
{
    const char *file = getenv("SHELL32_TRACE");
    FILE *f = file ? fopen(file, "a") : NULL;
    if (!f) return;
    fprintf(f, "%s 0x%x 0x%x %s\n", fn, a, b, path ? path : "");
    fclose(f);
}

/* Takes the path in UTF-8 (CharSet.Auto is ANSI under Mono). Customising the folder is left to
 * the caller, which writes desktop.ini itself when the shell did not. */
uint32_t SHGetSetFolderCustomSettings(void *pfcs, const char *path, uint32_t readWrite)
{
    trace("SHGetSetFolderCustomSettings", readWrite, 0, path);
    return E_NOTIMPL;
}

int32_t SHParseDisplayName(const uint16_t *name, void *pbc, void **ppidl, uint32_t sfgaoIn, uint32_t *psfgaoOut)
{
    char path[4096];
    struct stat st;
    size_t len = 0;
    utf8(name, path, sizeof path);
    *ppidl = NULL;
    *psfgaoOut = 0;
    if (stat(path, &st) != 0)
        return (int32_t)E_FILE_NOT_FOUND;
    while (name[len]) len++;
    *ppidl = malloc((len + 1) * 2);   /* freed by the caller with CoTaskMemFree (free under Mono) */
    memcpy(*ppidl, name, (len + 1) * 2);
    return 0;
}

void SHChangeNotify(int32_t eventId, uint32_t flags, const void *item1, const void *item2)
{
    char path[4096];
    utf8(item1, path, sizeof path);   /* SHCNF_PATHW or this stand-in's ID list: both UTF-16 */
    trace("SHChangeNotify", (unsigned)eventId, flags, path);
}
