/* Stand-in for wininet.dll: it keeps the process's proxy list, which the HtmlSnap2 stand-in reads back. */
#include <stdlib.h>
#include <string.h>

#define INTERNET_OPEN_TYPE_PROXY 3
#define INTERNET_OPTION_PROXY 38
#define INTERNET_OPTION_END_BROWSER_SESSION 42

typedef struct
{
    int dwAccessType;
    const char *lpszProxy;
    const char *lpszProxyBypass;
} INTERNET_PROXY_INFO;

static char *proxy = NULL;

/* A proxy block of INTERNET_OPEN_TYPE_PROXY sets the list; any other block, or none, means a direct connection. */
int InternetSetOption(void *hInternet, int dwOption, void *lpBuffer, int dwBufferLength)
{
    INTERNET_PROXY_INFO *info = lpBuffer;
    if (dwOption == INTERNET_OPTION_END_BROWSER_SESSION)
        return 1;
    if (dwOption != INTERNET_OPTION_PROXY)
        return 0;
    free(proxy);
    proxy = info != NULL && info->dwAccessType == INTERNET_OPEN_TYPE_PROXY ? strdup(info->lpszProxy) : NULL;
    return 1;
}

/* Fills an INTERNET_PROXY_INFO whose list stays owned by this library; FALSE when no proxy is set. */
int InternetQueryOption(void *hInternet, int dwOption, void *lpBuffer, int *lpdwBufferLength)
{
    INTERNET_PROXY_INFO *info = lpBuffer;
    if (dwOption != INTERNET_OPTION_PROXY || proxy == NULL || *lpdwBufferLength < (int)sizeof(INTERNET_PROXY_INFO))
        return 0;
    info->dwAccessType = INTERNET_OPEN_TYPE_PROXY;
    info->lpszProxy = proxy;
    info->lpszProxyBypass = "";
    *lpdwBufferLength = sizeof(INTERNET_PROXY_INFO);
    return 1;
}
