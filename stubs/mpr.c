/*
 * Stand-in for Windows' network connection API (mpr.dll) on a machine without it.
 * Built as libmpr.so beside the assemblies, so that DllImport("mpr.dll") resolves under Mono.
 * Only the two functions that OptionManager calls. Strings are UTF-8 (CharSet.Auto off Windows).
 * Shares are plain folders here (MONO_IOMAP=all maps \\host\share to /host/share), so:
 * - WNetUseConnection has no connection to make: it reports the remote name as the access name
 *   and succeeds (ERROR_MORE_DATA with the size needed when the buffer is too small).
 * - WNetGetConnection: no drive letter is ever mapped, so every name is "not connected".
 */
#include <string.h>

#define NO_ERROR            0u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_MORE_DATA     234u
#define ERROR_NOT_CONNECTED 2250u

typedef unsigned int DWORD;

typedef struct
{
    DWORD dwScope;
    DWORD dwType;
    DWORD dwDisplayType;
    DWORD dwUsage;
    char *lpLocalName;
    char *lpRemoteName;
    char *lpComment;
    char *lpProvider;
} NETRESOURCE;

DWORD WNetUseConnection(void *hwndOwner, NETRESOURCE *lpNetResource, const char *lpPassword,
                        const char *lpUserId, DWORD dwFlags, char *lpAccessName,
                        DWORD *lpBufferSize, DWORD *lpResult)
{
    (void)hwndOwner; (void)lpPassword; (void)lpUserId; (void)dwFlags;
    if (lpNetResource == NULL || lpNetResource->lpRemoteName == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (lpResult != NULL)
    {
        *lpResult = 0;
    }
    if (lpAccessName != NULL && lpBufferSize != NULL)
    {
        DWORD needed = (DWORD)strlen(lpNetResource->lpRemoteName) + 1;
        if (*lpBufferSize < needed)
        {
            *lpBufferSize = needed;
            return ERROR_MORE_DATA;
        }
        memcpy(lpAccessName, lpNetResource->lpRemoteName, needed);
    }
    return NO_ERROR;
}

DWORD WNetGetConnection(const char *lpLocalName, char *lpRemoteName, DWORD *lpnLength)
{
    (void)lpLocalName; (void)lpRemoteName; (void)lpnLength;
    return ERROR_NOT_CONNECTED;
}
