/*
 * Stand-in for shell32.dll's SHGetKnownFolderPath (Windows only). Built by
 * 035_Migration/CalvaDex.csproj into libshell32.so, which Mono finds for [DllImport("shell32.dll")].
 *
 * Answers the Downloads folder (FOLDERID_Downloads) of the user running the process from this
 * machine: $XDG_DOWNLOAD_DIR, else $HOME/Downloads. Any other folder id: E_FAIL (0x80004005).
 * The path is returned as a malloc'ed UTF-16 string (the managed side marshals an LPWStr out
 * parameter and frees it).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef struct { uint32_t a; uint16_t b; uint16_t c; uint8_t d[8]; } GUID;

static const GUID FolderIdDownloads = { 0x374DE290, 0x123F, 0x4565, { 0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B } };

int32_t SHGetKnownFolderPath(const GUID *folderId, uint32_t flags, void *token, uint16_t **path)
{
    char buffer[4096];
    const char *folder = getenv("XDG_DOWNLOAD_DIR");
    size_t i, length;

    *path = NULL;
    if (folderId == NULL || memcmp(folderId, &FolderIdDownloads, sizeof(GUID)) != 0)
        return (int32_t)0x80004005;
    if (folder == NULL || folder[0] == '\0') {
        const char *home = getenv("HOME");
        if (home == NULL)
            return (int32_t)0x80004005;
        strncpy(buffer, home, sizeof(buffer) - 11);
        buffer[sizeof(buffer) - 11] = '\0';
        strcat(buffer, "/Downloads");
        folder = buffer;
    }

    length = strlen(folder);
    *path = malloc((length + 1) * sizeof(uint16_t));
    if (*path == NULL)
        return (int32_t)0x8007000E;
    for (i = 0; i <= length; i++)
        (*path)[i] = (unsigned char)folder[i];
    return 0;
}
