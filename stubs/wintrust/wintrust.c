/*
 * STAND-IN for Windows' trust check (wintrust.dll), built by the installer's build into
 * libwintrust.so beside SimpleTapInstaller.exe, where mono finds it. It checks no signature:
 * WinVerifyTrust reads the file path out of the WINTRUST_DATA it is given and answers 0 when that
 * file can be opened and read, TRUST_E_NOSIGNATURE otherwise.
 */
#include <stdint.h>
#include <stdio.h>

#define TRUST_E_NOSIGNATURE ((int32_t)0x800B0100)
#define WTD_CHOICE_FILE 1

typedef struct {
    uint32_t cbStruct;
    const uint16_t *pcwszFilePath; /* UTF-16, as the caller marshals it */
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

/* The leading fields of WINTRUST_DATA, up to the file-info part; the rest is not read. */
typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

/* Converts a UTF-16 path to UTF-8; 0 when it does not fit. */
static int to_utf8(const uint16_t *in, char *out, size_t size)
{
    size_t n = 0;
    while (*in) {
        uint32_t c = *in++;
        if (c >= 0xD800 && c < 0xDC00 && *in >= 0xDC00 && *in < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*in++ - 0xDC00);
        if (n + 5 > size)
            return 0;
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = 0;
    return 1;
}

int32_t WinVerifyTrust(void *hwnd, const void *actionId, const WINTRUST_DATA *data)
{
    char path[4096];
    char buffer[8192];
    FILE *file;
    int failed;

    (void)hwnd;
    (void)actionId;
    if (!data || data->dwUnionChoice != WTD_CHOICE_FILE || !data->pFile || !data->pFile->pcwszFilePath
        || !to_utf8(data->pFile->pcwszFilePath, path, sizeof path))
        return TRUST_E_NOSIGNATURE;
    file = fopen(path, "rb");
    if (!file)
        return TRUST_E_NOSIGNATURE;
    while (fread(buffer, 1, sizeof buffer, file) == sizeof buffer)
        ;
    failed = ferror(file);
    fclose(file);
    return failed ? TRUST_E_NOSIGNATURE : 0;
}
