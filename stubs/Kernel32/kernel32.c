/*
 * Stand-in for kernel32.dll's WTSGetActiveConsoleSessionId (Windows only). Built by
 * 033_TorritixServicesSupportAssistSup/SupportAssistAgent.csproj into libkernel32.so; the agent's
 * App.config maps that entry point of kernel32.dll to it (Mono's own config sends kernel32.dll
 * to __Internal, where the entry point is missing).
 *
 * Answers the console session of this machine as the process sees it: the login session the
 * kernel keeps for the process (/proc/self/sessionid, set at login), else the process's own
 * session (getsid). 0xFFFFFFFF where there is none.
 */
#include <stdint.h>
#include <stdio.h>
#include <unistd.h>

uint32_t WTSGetActiveConsoleSessionId(void)
{
    unsigned long id;
    pid_t session;
    FILE *file = fopen("/proc/self/sessionid", "r");

    if (file != NULL) {
        int count = fscanf(file, "%lu", &id);
        fclose(file);
        /* 4294967295: the kernel keeps no login session for the process */
        if (count == 1 && id != 0xFFFFFFFFUL)
            return (uint32_t)id;
    }
    session = getsid(0);
    return session < 0 ? 0xFFFFFFFFu : (uint32_t)session;
}
