/*
 * Stand-in for the native half (Module1) of the live-update RPC client in 045_vc: on Windows it
 * talks to the vendor's live-update service, which is not available here. Built by
 * 045_vc/FensaBex.csproj into libAluRpcClient.so.
 *
 * Trace output is appended, as UTF-8 lines, to the file named by ALU_TRACE_LOG or else
 * $HOME/.local/share/AluRpcClient/trace.log. The update service is answered with plain fixed
 * states: versions 3.0.0, CDN and auto-install on, and a scan that finds no update (there is no
 * update catalogue here); an install of nothing ends INSTALLED, and no reboot is ever needed.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define PACK_VERSION(a, b, c) ((uint32_t)(a) << 24 | (uint32_t)(b) << 16 | (uint32_t)(c))

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* ---------- trace output ---------- */

static void log_path(char *out, size_t cap)
{
    const char *p = getenv("ALU_TRACE_LOG"), *home = getenv("HOME");
    if (p && *p) { snprintf(out, cap, "%s", p); return; }
    snprintf(out, cap, "%s/.local/share", home && *home ? home : "/tmp");
    mkdir(out, 0755);
    size_t n = strlen(out);
    snprintf(out + n, cap - n, "/AluRpcClient");
    mkdir(out, 0755);
    n = strlen(out);
    snprintf(out + n, cap - n, "/trace.log");
}

/* msg: UTF-16LE bytes. */
EXPORT void RPCClientTraceOutput(int level, const unsigned char *msg, int length)
{
    char path[1024], stamp[32];
    time_t now = time(NULL);
    struct tm tm;
    if (!msg || length <= 0) return;
    log_path(path, sizeof path);
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime_r(&now, &tm));
    pthread_mutex_lock(&lock);
    FILE *f = fopen(path, "a");
    if (f) {
        fprintf(f, "%s [%d] ", stamp, level);
        for (int i = 0; i + 1 < length; i += 2) {
            uint32_t c = msg[i] | msg[i + 1] << 8;
            if (c >= 0xD800 && c < 0xDC00 && i + 3 < length) {
                uint32_t lo = msg[i + 2] | msg[i + 3] << 8;
                c = 0x10000 + ((c - 0xD800) << 10) + (lo - 0xDC00);
                i += 2;
            }
            if (c < 0x80) fputc((int)c, f);
            else if (c < 0x800) { fputc(0xC0 | c >> 6, f); fputc(0x80 | (c & 0x3F), f); }
            else if (c < 0x10000) { fputc(0xE0 | c >> 12, f); fputc(0x80 | (c >> 6 & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
            else { fputc(0xF0 | c >> 18, f); fputc(0x80 | (c >> 12 & 0x3F), f); fputc(0x80 | (c >> 6 & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
        }
        fputc('\n', f);
        fclose(f);
    }
    pthread_mutex_unlock(&lock);
}

/* ---------- update service state ---------- */

enum { SCAN_NONE = 0, SCAN_RUNNING = 1, SCAN_COMPLETE = 2 };
enum { RESULT_WAITING = 0, RESULT_UPDATING = 1, RESULT_INSTALLED = 2, RESULT_FAILED = 3, RESULT_REBOOT = 4 };
enum { CMD_IS_CDN_ENABLE = 1, CMD_GET_AUTO_INSTALL, CMD_GET_SERVICE_VERSION, CMD_GET_ASCI_VERSION, CMD_GET_SCAN_STATE,
       CMD_GET_UPDATE_COUNT, CMD_GET_INSTALL_STATE, CMD_START_SCAN };
#define DEF_SUCCESS 0x1
#define DEF_NO_MORE_UPDATE 0x10

static int scan_state = SCAN_NONE, update_count, installing, install_state = RESULT_WAITING;
static uint32_t last_check;

static void *scan_worker(void *arg)
{
    (void)arg;
    usleep(500000); /* the catalogue lookup */
    pthread_mutex_lock(&lock);
    update_count = 0;
    last_check = (uint32_t)time(NULL);
    scan_state = SCAN_COMPLETE;
    pthread_mutex_unlock(&lock);
    return NULL;
}

static int start_scan(void)
{
    pthread_t t;
    pthread_mutex_lock(&lock);
    if (scan_state == SCAN_RUNNING || installing) { pthread_mutex_unlock(&lock); return 1; }
    scan_state = SCAN_RUNNING;
    pthread_mutex_unlock(&lock);
    if (pthread_create(&t, NULL, scan_worker, NULL) != 0) { scan_state = SCAN_NONE; return 1; }
    pthread_detach(t);
    return 0;
}

/* Returns 0 when the command was served, with its answer in *out. */
EXPORT int64_t RPCClientCmdRequest(int64_t ticket, int64_t cmd, uint32_t *out, const unsigned char *command, int commandLength,
                                   const unsigned char *parameter, int parameterLength)
{
    (void)ticket; (void)command; (void)commandLength; (void)parameter; (void)parameterLength;
    int64_t rc = 0;
    pthread_mutex_lock(&lock);
    switch (cmd) {
    case CMD_IS_CDN_ENABLE: *out = 1; break;
    case CMD_GET_AUTO_INSTALL: *out = 1; break;
    case CMD_GET_SERVICE_VERSION: *out = PACK_VERSION(3, 0, 0); break;
    case CMD_GET_ASCI_VERSION: *out = PACK_VERSION(3, 0, 0); break;
    case CMD_GET_SCAN_STATE: *out = (uint32_t)scan_state; break;
    case CMD_GET_UPDATE_COUNT: *out = (uint32_t)update_count; break;
    case CMD_GET_INSTALL_STATE: *out = (uint32_t)install_state; break;
    case CMD_START_SCAN: pthread_mutex_unlock(&lock); rc = start_scan(); *out = 0; return rc;
    default: rc = EINVAL; break;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

EXPORT void RPCClientInit(void) {}
EXPORT void RPCClientUnInit(void) {}
EXPORT void RPCClientFree(void *p) { free(p); }
EXPORT uint8_t RPCClientIsUpdating(void) { return (uint8_t)installing; }
EXPORT uint8_t RPCClientIsUpdatingWU(void) { return 0; }
EXPORT uint32_t RPCClientGetLogCount(void) { return 0; }
EXPORT void RPCClientClearLogs(void) {}
EXPORT uint8_t RPCClientCheckIfSecialItemsExist(void) { return 0; }
EXPORT uint32_t RPCClientClearUpdateResultList(void) { pthread_mutex_lock(&lock); install_state = RESULT_WAITING; pthread_mutex_unlock(&lock); return DEF_SUCCESS; }
/* Installs the found updates: with none found the install ends at once. */
EXPORT uint32_t RPCClientKeepUpdate(void)
{
    uint32_t rc;
    pthread_mutex_lock(&lock);
    if (scan_state != SCAN_COMPLETE || installing) rc = 0;
    else { install_state = RESULT_INSTALLED; rc = update_count == 0 ? (DEF_SUCCESS | DEF_NO_MORE_UPDATE) : DEF_SUCCESS; }
    pthread_mutex_unlock(&lock);
    return rc;
}
EXPORT uint32_t RPCClientKeepQueueUpdate(void) { return RPCClientKeepUpdate(); }
EXPORT void RPCClientCancelUpdate(void) {}
EXPORT void RPCClientCancelUpdateWu(void) {}
EXPORT void RPCClientDoNothingWhenExiting(void) {}
EXPORT void RPCClientAluClean(void) {}
EXPORT void RPCClientAluDelete(void) {}
/* The stand-in never restarts or shuts down the machine. */
EXPORT void RPCClientRebootSystem(void) {}
EXPORT void RPCClientShutdownSystem(void) {}
EXPORT uint8_t RPCClientUpdateBIOSInUEFI(void) { return 0; }
EXPORT uint32_t RPCClientGetLastCheckTime(void) { return last_check; }
EXPORT uint8_t RPCClientGetRunningMode(void) { return 0; }
EXPORT uint8_t RPCClientCheckIfShutdownFileExist(void) { return 0; }
EXPORT uint8_t RPCClientCheckIfRebootFileExist(void) { return 0; }
EXPORT uint8_t RPCClientCheckIfBIOSFileExist(void) { return 0; }
EXPORT uint8_t RPCClientCheckIfSpecialFileExist(void) { return 0; }
EXPORT uint8_t RPCClientIsBatteryLow(void) { return 0; }
EXPORT void RPCClientCallbackTest(void) {}
EXPORT uint8_t RPCClientSwitchToALUPage(void) { return 0; }
EXPORT void RPCClientRunUpdateChecker(void) { start_scan(); }
EXPORT void RPCClientCheckToRunUpdateChecker(void) { pthread_mutex_lock(&lock); int none = scan_state == SCAN_NONE; pthread_mutex_unlock(&lock); if (none) start_scan(); }
/* std::exception_ptr slots (16 bytes): copy and clear. */
EXPORT void __ExceptionPtrCopy(void *target, const void *source) { if (target) { if (source) memcpy(target, source, 16); else memset(target, 0, 16); } }
EXPORT void __ExceptionPtrDestroy(void *p) { if (p) memset(p, 0, 16); }
