/*
 * Stand-in for ASHWTestWin32.dll, the client of the vendor's Windows hardware-diagnosis service
 * (not available here). Built by 039_MelleTro/MelleTro.csproj into libASHWTestWin32.so, which
 * Mono finds for [DllImport("ASHWTestWin32.dll")].
 *
 * Measures this machine where Linux shows it (power supplies, memory, block devices and mounts,
 * processes, PCI drivers, network and Bluetooth interfaces, fans, cron jobs, ICMP echo) and answers
 * plain fixed states elsewhere (service version, defrag/volume checks, window openers).
 * Strings are UTF-16 (the managed side marshals LPWStr / ByValTStr with CharSet.Unicode).
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <netinet/ip_icmp.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t wchar16;
#define EXPORT __attribute__((visibility("default")))
#define OK_CODE "HW_N_01"
#define SERVICE_VERSION "2.0.30"

/* ---------- helpers ---------- */

static void wput(wchar16 *dst, int cap, const char *src)
{
    int i = 0;
    if (!dst || cap <= 0) return;
    for (; src && src[i] && i < cap - 1; i++) dst[i] = (unsigned char)src[i];
    dst[i] = 0;
}

static void wget(const wchar16 *src, char *dst, int cap)
{
    int i = 0;
    for (; src && src[i] && i < cap - 1; i++) dst[i] = src[i] < 128 ? (char)src[i] : '?';
    dst[i] = 0;
}

static int read_text(const char *path, char *buf, int cap)
{
    FILE *f = fopen(path, "r");
    if (!f) return -1;
    int n = (int)fread(buf, 1, cap - 1, f);
    fclose(f);
    if (n < 0) n = 0;
    buf[n] = 0;
    while (n > 0 && (buf[n - 1] == '\n' || buf[n - 1] == ' ')) buf[--n] = 0;
    return n;
}

static long long read_num(const char *dir, const char *name, long long dflt)
{
    char path[512], buf[64];
    snprintf(path, sizeof path, "%s/%s", dir, name);
    return read_text(path, buf, sizeof buf) > 0 ? atoll(buf) : dflt;
}

static int exists(const char *path) { struct stat st; return stat(path, &st) == 0; }

static int count_entries(const char *dir, const char *prefix)
{
    DIR *d = opendir(dir);
    int n = 0;
    struct dirent *e;
    if (!d) return 0;
    while ((e = readdir(d)))
        if (e->d_name[0] != '.' && (!prefix || strncmp(e->d_name, prefix, strlen(prefix)) == 0)) n++;
    closedir(d);
    return n;
}

static double now_s(void) { struct timeval tv; gettimeofday(&tv, NULL); return tv.tv_sec + tv.tv_usec / 1e6; }

/* ---------- service, machine ---------- */

EXPORT int ClientRPCInit(void) { return 1; }
EXPORT void ClientRPCUnInit(void) {}
EXPORT void ClientServiceVersionGet(wchar16 *v) { wput(v, 16, SERVICE_VERSION); }
EXPORT void ClientServiceVersionGet2(wchar16 *v) { wput(v, 16, SERVICE_VERSION); }
EXPORT int ClientIsMotherBoard(void) { return 0; }
/* SMBIOS chassis type (3 = desktop, 9/10 = notebook), 3 when unknown. */
EXPORT int ClientGetPCType2(void) { long long t = read_num("/sys/class/dmi/id", "chassis_type", 3); return (int)t; }
EXPORT int ClientGetOemStringTwo2(wchar16 *s) { wput(s, 128, ""); return 0; }
EXPORT int ClientGetProductName2(wchar16 *s)
{
    char buf[128];
    if (read_text("/sys/class/dmi/id/product_name", buf, sizeof buf) < 0) buf[0] = 0;
    wput(s, 128, buf);
    return 0;
}
EXPORT void ClientMyBriveriaLog(const wchar16 *s) { (void)s; }
EXPORT int ClientSaveEcLogStartAsync(void) { return 0; }
EXPORT void ClientOpenTaskmgrWindow(void) {}
EXPORT void ClientOpenTaskschdWindow(void) {}
EXPORT void ClientOpenGfrguiWindow(void) {}
EXPORT void ClientOpenNetworkDiagWindow2(void) {}
EXPORT void ClientOpenAPSetPage2(void) {}
EXPORT void ClientOpenSystemresetWindow2(void) {}
EXPORT void ClientOpenRecoveryDriveWindow2(void) {}

/* ---------- service occupancy: one client process at a time, cross-process lock file ---------- */

#define OCCUPANCY_FILE "/tmp/ASHWTestWin32.occupied"
#define OCCUPANCY_SECONDS 5

static int occupy(int extend_only)
{
    int fd = open(OCCUPANCY_FILE, O_RDWR | O_CREAT, 0666);
    char buf[64] = {0};
    long pid = 0, until = 0, me = getpid(), now = time(NULL);
    int rc = 1;
    if (fd < 0) return -1;
    flock(fd, LOCK_EX);
    if (read(fd, buf, sizeof buf - 1) > 0) sscanf(buf, "%ld %ld", &pid, &until);
    int held_by_other = pid != 0 && pid != me && until > now && kill((pid_t)pid, 0) == 0;
    if (!held_by_other && (!extend_only || pid == me)) {
        snprintf(buf, sizeof buf, "%ld %ld\n", me, now + OCCUPANCY_SECONDS);
        if (ftruncate(fd, 0) == 0 && pwrite(fd, buf, strlen(buf), 0) > 0) rc = 0;
    }
    flock(fd, LOCK_UN);
    close(fd);
    return rc;
}
EXPORT int ClientTrySetServiceOccupied(void) { return occupy(0); }
EXPORT int ClientExtendServiceOccupied(void) { return occupy(1); }

/* ---------- battery and AC adapter (/sys/class/power_supply) ---------- */

typedef struct { uint32_t Designed, Full, Remain; int32_t Voltage; uint32_t Cycle; wchar16 Symptom[16]; int32_t ErrorCode; } BatteryInfo;
typedef struct { uint32_t InitializeWinIo, HealthyTableVersion; wchar16 Manufacture[256], Device[256]; uint32_t Serial, GaugeIC, ECChipID;
                 wchar16 ECChipName[256]; uint32_t DesignVoltage, CellCount, EstimatedChargeRemaining, Cell1, Cell2, Cell3, Cell4, ACStatus,
                 Current, Rsoc, Temperature, SafetyStatus, PFStatus, Designed, Full, Remain, Voltage, Cycle; wchar16 Symptom[16]; int32_t ErrorCode; } BatteryInfo2;
typedef struct { int32_t IsCharging, IsDisCharging, IsPowerOnline; wchar16 Symptom[16]; int32_t ErrorCode; } BatteryStatus;
typedef struct { int32_t RetentionRate; wchar16 Symptom[16]; int32_t ErrorCode; } BatteryTest;
typedef struct { wchar16 Symptom[16]; int32_t ErrorCode; } AdapterTest2;

#define NO_BATTERY 0x6001
#define PS_DIR "/sys/class/power_supply"

/* Finds the first supply of the given type ("Battery" or "Mains"); fills dir. */
static int find_supply(const char *type, char *dir, int cap)
{
    DIR *d = opendir(PS_DIR);
    struct dirent *e;
    char path[512], t[32];
    if (!d) return 0;
    while ((e = readdir(d))) {
        if (e->d_name[0] == '.') continue;
        snprintf(path, sizeof path, PS_DIR "/%s/type", e->d_name);
        if (read_text(path, t, sizeof t) > 0 && strcmp(t, type) == 0) {
            snprintf(dir, cap, PS_DIR "/%s", e->d_name);
            closedir(d);
            return 1;
        }
    }
    closedir(d);
    return 0;
}

typedef struct { int present; long long design, full, now, voltage_mv, cycles; int charging, discharging, online; } Battery;

static Battery read_battery(void)
{
    Battery b = {0};
    char dir[512], st[32], ac[512];
    if (find_supply("Battery", dir, sizeof dir) && read_num(dir, "present", 1) == 1) {
        b.present = 1;
        b.design = read_num(dir, "energy_full_design", read_num(dir, "charge_full_design", 0)) / 1000;
        b.full = read_num(dir, "energy_full", read_num(dir, "charge_full", 0)) / 1000;
        b.now = read_num(dir, "energy_now", read_num(dir, "charge_now", 0)) / 1000;
        b.voltage_mv = read_num(dir, "voltage_now", 0) / 1000;
        b.cycles = read_num(dir, "cycle_count", 0);
        char path[600];
        snprintf(path, sizeof path, "%s/status", dir);
        if (read_text(path, st, sizeof st) > 0) {
            b.charging = strcmp(st, "Charging") == 0;
            b.discharging = strcmp(st, "Discharging") == 0;
        }
    }
    b.online = find_supply("Mains", ac, sizeof ac) ? (int)read_num(ac, "online", 0) : !b.present;
    return b;
}

static int retention(const Battery *b) { return b->design > 0 ? (int)(b->full * 100 / b->design) : 0; }
/* Worn below 60 % of the design capacity counts as a bad battery. */
static const char *battery_symptom(const Battery *b) { return !b->present ? "HW_BAT_08" : retention(b) < 60 ? "HW_BAT_11" : OK_CODE; }

EXPORT void ClientBatteryInfoGet(BatteryInfo *p)
{
    Battery b = read_battery();
    memset(p, 0, sizeof *p);
    p->Designed = (uint32_t)b.design; p->Full = (uint32_t)b.full; p->Remain = (uint32_t)b.now;
    p->Voltage = (int32_t)b.voltage_mv; p->Cycle = (uint32_t)b.cycles;
    wput(p->Symptom, 16, battery_symptom(&b));
    p->ErrorCode = b.present ? 0 : NO_BATTERY;
}

EXPORT void ClientBatteryInfoGet2(BatteryInfo2 *p)
{
    Battery b = read_battery();
    char dir[512], buf[256], path[600];
    memset(p, 0, sizeof *p);
    if (find_supply("Battery", dir, sizeof dir)) {
        snprintf(path, sizeof path, "%s/manufacturer", dir);
        if (read_text(path, buf, sizeof buf) >= 0) wput(p->Manufacture, 256, buf);
        snprintf(path, sizeof path, "%s/model_name", dir);
        if (read_text(path, buf, sizeof buf) >= 0) wput(p->Device, 256, buf);
        p->Rsoc = (uint32_t)read_num(dir, "capacity", 0);
    }
    p->ACStatus = (uint32_t)b.online;
    p->Designed = (uint32_t)b.design; p->Full = (uint32_t)b.full; p->Remain = (uint32_t)b.now;
    p->Voltage = (uint32_t)b.voltage_mv; p->Cycle = (uint32_t)b.cycles;
    wput(p->Symptom, 16, battery_symptom(&b));
    p->ErrorCode = b.present ? 0 : NO_BATTERY;
}

EXPORT void ClientBattertStatusGet(BatteryStatus *p)
{
    Battery b = read_battery();
    memset(p, 0, sizeof *p);
    p->IsCharging = b.charging; p->IsDisCharging = b.discharging; p->IsPowerOnline = b.online;
    wput(p->Symptom, 16, b.present ? OK_CODE : "HW_BAT_08");
    p->ErrorCode = b.present ? 0 : NO_BATTERY;
}

static void battery_test(BatteryTest *p)
{
    Battery b = read_battery();
    memset(p, 0, sizeof *p);
    p->RetentionRate = retention(&b);
    wput(p->Symptom, 16, battery_symptom(&b));
    p->ErrorCode = b.present ? 0 : NO_BATTERY;
}
EXPORT void ClientBatteryTestStart(BatteryTest *p) { battery_test(p); }
EXPORT void ClientBatteryTestStart2(BatteryTest *p) { battery_test(p); }
EXPORT int ClientGetBatteryTimeoutStatus2(void) { return 0; }

EXPORT void ClientAdapterTestStart2(AdapterTest2 *p)
{
    Battery b = read_battery();
    memset(p, 0, sizeof *p);
    wput(p->Symptom, 16, b.online ? OK_CODE : "HW_AC_01");
}

/* ---------- memory: a real pattern test over a buffer, run on a thread ---------- */

typedef struct { int32_t State, Progress, BadBlockCount, ErrorCode; wchar16 Symptom[16]; } MemoryTest;

#define MEM_TEST_BYTES (64u << 20)
static pthread_mutex_t mem_lock = PTHREAD_MUTEX_INITIALIZER;
static MemoryTest mem_state;
static volatile int mem_stop;

static void *mem_worker(void *arg)
{
    (void)arg;
    const size_t words = MEM_TEST_BYTES / sizeof(uint64_t), block = 4096 / sizeof(uint64_t);
    static const uint64_t patterns[] = { 0x5555555555555555ull, 0xAAAAAAAAAAAAAAAAull, 0, ~0ull };
    uint64_t *buf = malloc(MEM_TEST_BYTES);
    int bad = 0, steps = 4 * 2, step = 0;
    if (buf) {
        for (int p = 0; p < 4 && !mem_stop; p++) {
            for (size_t i = 0; i < words; i++) buf[i] = patterns[p] ^ i;
            pthread_mutex_lock(&mem_lock); mem_state.Progress = ++step * 100 / steps; pthread_mutex_unlock(&mem_lock);
            for (size_t blk = 0; blk < words / block && !mem_stop; blk++) {
                for (size_t i = blk * block; i < (blk + 1) * block; i++)
                    if (buf[i] != (patterns[p] ^ i)) { bad++; break; }
            }
            pthread_mutex_lock(&mem_lock); mem_state.Progress = ++step * 100 / steps; pthread_mutex_unlock(&mem_lock);
            usleep(100000);
        }
        free(buf);
    }
    pthread_mutex_lock(&mem_lock);
    mem_state.State = 2;
    mem_state.BadBlockCount = bad;
    mem_state.ErrorCode = buf ? 0 : ENOMEM;
    wput(mem_state.Symptom, 16, !buf ? "SW_MEM_01" : bad ? "HW_MEM_01" : OK_CODE);
    pthread_mutex_unlock(&mem_lock);
    return NULL;
}

EXPORT int ClientMemoryTestStartAsync(void)
{
    pthread_t t;
    pthread_mutex_lock(&mem_lock);
    if (mem_state.State == 1) { pthread_mutex_unlock(&mem_lock); return 2; }
    memset(&mem_state, 0, sizeof mem_state);
    mem_state.State = 1;
    mem_stop = 0;
    pthread_mutex_unlock(&mem_lock);
    if (pthread_create(&t, NULL, mem_worker, NULL) != 0) return 1;
    pthread_detach(t);
    return 0;
}
EXPORT int ClientMemoryTestResultGet(MemoryTest *p) { pthread_mutex_lock(&mem_lock); *p = mem_state; pthread_mutex_unlock(&mem_lock); return 0; }
EXPORT int ClientMemoryTestStop(void) { mem_stop = 1; return 0; }

typedef struct { int32_t MemoryUsage, ProcessorUsage; wchar16 MemSymptom[16], CPUSymptom[16]; } SystemPerf;

static int memory_usage(void)
{
    char line[256];
    long long total = 0, avail = 0;
    FILE *f = fopen("/proc/meminfo", "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        sscanf(line, "MemTotal: %lld", &total);
        sscanf(line, "MemAvailable: %lld", &avail);
    }
    fclose(f);
    return total > 0 ? (int)((total - avail) * 100 / total) : 0;
}

static void cpu_times(long long *busy, long long *all)
{
    long long v[10] = {0};
    FILE *f = fopen("/proc/stat", "r");
    *busy = *all = 0;
    if (!f) return;
    if (fscanf(f, "cpu %lld %lld %lld %lld %lld %lld %lld %lld", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &v[6], &v[7]) == 8) {
        for (int i = 0; i < 8; i++) *all += v[i];
        *busy = *all - v[3] - v[4];
    }
    fclose(f);
}

EXPORT int ClientSystemPerfGet(SystemPerf *p)
{
    long long b1, a1, b2, a2;
    cpu_times(&b1, &a1); usleep(200000); cpu_times(&b2, &a2);
    memset(p, 0, sizeof *p);
    p->MemoryUsage = memory_usage();
    p->ProcessorUsage = a2 > a1 ? (int)((b2 - b1) * 100 / (a2 - a1)) : 0;
    wput(p->MemSymptom, 16, p->MemoryUsage > 85 ? "SW_MEM_01" : OK_CODE);
    wput(p->CPUSymptom, 16, p->ProcessorUsage > 85 ? "SW_CPU_01" : OK_CODE);
    return 0;
}

EXPORT int ClientGetCPUUsage(void) { SystemPerf p; ClientSystemPerfGet(&p); return p.ProcessorUsage; }

/* Boot time in ms: how long the kernel took until init (PID 1) started. */
EXPORT int ClientOSBootTimeGet(void)
{
    char buf[1024];
    if (read_text("/proc/1/stat", buf, sizeof buf) <= 0) return -1;
    char *p = strrchr(buf, ')');
    unsigned long long start = 0;
    if (!p) return -1;
    /* field 22 (starttime); after ") " comes field 3 */
    for (int field = 3; p && field < 22; field++) p = strchr(p + 1, ' ');
    if (!p || sscanf(p + 1, "%llu", &start) != 1) return -1;
    return (int)(start * 1000 / sysconf(_SC_CLK_TCK));
}

/* ---------- processes (/proc) ---------- */

typedef struct { wchar16 Instance[128], Name[128], User[128], Description[128]; uint32_t Pid, CPUUsage, MemoryUse, IOData; } ProcessPerf;

#define MAX_PROCS 4096
typedef struct { int pid; unsigned long long ticks; } ProcTicks;
static ProcTicks proc_start[MAX_PROCS];
static int proc_start_count;
static double proc_start_time;
static long long cpu_all_start;
static pthread_mutex_t proc_lock = PTHREAD_MUTEX_INITIALIZER;

static int proc_stat(int pid, char *name, int namecap, unsigned long long *ticks, unsigned long long *rss_kb)
{
    char path[64], buf[1024];
    snprintf(path, sizeof path, "/proc/%d/stat", pid);
    if (read_text(path, buf, sizeof buf) <= 0) return 0;
    char *l = strchr(buf, '('), *r = strrchr(buf, ')');
    if (!l || !r) return 0;
    int n = (int)(r - l - 1) < namecap - 1 ? (int)(r - l - 1) : namecap - 1;
    memcpy(name, l + 1, n); name[n] = 0;
    unsigned long long ut = 0, st = 0, rss = 0;
    char *p = r + 2;
    /* fields from 3: state ppid pgrp session tty tpgid flags minflt cminflt majflt cmajflt utime stime ... rss(24) */
    char state;
    long dummy;
    if (sscanf(p, "%c %ld %ld %ld %ld %ld %ld %ld %ld %ld %ld %llu %llu %ld %ld %ld %ld %ld %ld %ld %ld %llu",
               &state, &dummy, &dummy, &dummy, &dummy, &dummy, &dummy, &dummy, &dummy, &dummy, &dummy, &ut, &st,
               &dummy, &dummy, &dummy, &dummy, &dummy, &dummy, &dummy, &dummy, &rss) < 13) return 0;
    *ticks = ut + st;
    *rss_kb = rss * (unsigned long long)(sysconf(_SC_PAGESIZE) / 1024);
    return 1;
}

static int list_pids(int *pids, int cap)
{
    DIR *d = opendir("/proc");
    struct dirent *e;
    int n = 0;
    if (!d) return 0;
    while ((e = readdir(d)) && n < cap)
        if (e->d_name[0] >= '1' && e->d_name[0] <= '9') pids[n++] = atoi(e->d_name);
    closedir(d);
    return n;
}

EXPORT int ClientProcessPerfCollectStartAsync(void)
{
    int pids[MAX_PROCS];
    char name[128];
    unsigned long long t, rss;
    long long busy;
    pthread_mutex_lock(&proc_lock);
    int n = list_pids(pids, MAX_PROCS);
    proc_start_count = 0;
    for (int i = 0; i < n; i++)
        if (proc_stat(pids[i], name, sizeof name, &t, &rss)) { proc_start[proc_start_count].pid = pids[i]; proc_start[proc_start_count++].ticks = t; }
    proc_start_time = now_s();
    cpu_times(&busy, &cpu_all_start);
    pthread_mutex_unlock(&proc_lock);
    return 0;
}
EXPORT void ClientProcessPerfCollectStop(void) { pthread_mutex_lock(&proc_lock); proc_start_time = 0; pthread_mutex_unlock(&proc_lock); }

/* -2 while still collecting (under 2 s since start), -3 once the figures are ready (then filled). */
EXPORT int ClientProcessPerfEnum(int arraySize, ProcessPerf *arr, wchar16 *symptom)
{
    int pids[MAX_PROCS], filled = 0;
    char name[128], path[64], buf[256];
    unsigned long long t, rss;
    long long busy, all;
    if (arraySize > 16) arraySize = 16;
    pthread_mutex_lock(&proc_lock);
    if (proc_start_time == 0 || now_s() - proc_start_time < 2) { pthread_mutex_unlock(&proc_lock); return -2; }
    cpu_times(&busy, &all);
    long long span = all - cpu_all_start > 0 ? all - cpu_all_start : 1;
    int n = list_pids(pids, MAX_PROCS);
    /* keep the arraySize busiest processes */
    for (int i = 0; i < n; i++) {
        if (!proc_stat(pids[i], name, sizeof name, &t, &rss)) continue;
        unsigned long long before = t;
        for (int k = 0; k < proc_start_count; k++) if (proc_start[k].pid == pids[i]) { before = proc_start[k].ticks; break; }
        uint32_t cpu = (uint32_t)((t - before) * 100 / span);
        int slot = filled < arraySize ? filled++ : -1;
        if (slot < 0) {
            int low = 0;
            for (int k = 1; k < arraySize; k++) if (arr[k].CPUUsage < arr[low].CPUUsage || (arr[k].CPUUsage == arr[low].CPUUsage && arr[k].MemoryUse < arr[low].MemoryUse)) low = k;
            if (arr[low].CPUUsage > cpu || (arr[low].CPUUsage == cpu && arr[low].MemoryUse >= rss)) continue;
            slot = low;
        }
        memset(&arr[slot], 0, sizeof arr[slot]);
        wput(arr[slot].Instance, 128, name);
        wput(arr[slot].Name, 128, name);
        snprintf(path, sizeof path, "/proc/%d/cmdline", pids[i]);
        if (read_text(path, buf, sizeof buf) > 0) wput(arr[slot].Description, 128, buf);
        arr[slot].Pid = (uint32_t)pids[i];
        arr[slot].CPUUsage = cpu;
        arr[slot].MemoryUse = (uint32_t)rss;
    }
    pthread_mutex_unlock(&proc_lock);
    wput(symptom, 16, OK_CODE);
    return -3;
}

/* ---------- scheduled tasks: cron jobs ---------- */

typedef struct { wchar16 Name[256], Folder[256]; int32_t State; } TaskScheduler;

EXPORT int ClientTaskSchedulerEnum(int arraySize, TaskScheduler *arr, wchar16 *symptom)
{
    static const char *dirs[] = { "/etc/cron.d", "/etc/cron.hourly", "/etc/cron.daily", "/etc/cron.weekly", "/etc/cron.monthly" };
    int total = 0;
    if (arraySize > 16) arraySize = 16;
    for (unsigned i = 0; i < sizeof dirs / sizeof *dirs; i++) {
        DIR *d = opendir(dirs[i]);
        struct dirent *e;
        if (!d) continue;
        while ((e = readdir(d))) {
            if (e->d_name[0] == '.') continue;
            if (total < arraySize) {
                memset(&arr[total], 0, sizeof arr[total]);
                wput(arr[total].Name, 256, e->d_name);
                wput(arr[total].Folder, 256, dirs[i]);
                arr[total].State = 3; /* ready */
            }
            total++;
        }
        closedir(d);
    }
    wput(symptom, 16, total > 0 ? "SW_Apps_02" : OK_CODE);
    return total < arraySize ? total : arraySize;
}

/* ---------- problem devices: PCI functions without a bound driver ---------- */

typedef struct { wchar16 Name[128], HWID[128]; uint32_t ProblemCode; } ProblemDevice;
#define PCI_DIR "/sys/bus/pci/devices"
#define CM_PROB_FAILED_INSTALL 28

static int problem_devices(ProblemDevice *arr, int cap)
{
    DIR *d = opendir(PCI_DIR);
    struct dirent *e;
    char path[512], cls[32], ven[32], dev[32], id[128];
    int n = 0;
    if (!d) return 0;
    while ((e = readdir(d))) {
        if (e->d_name[0] == '.') continue;
        snprintf(path, sizeof path, PCI_DIR "/%s/driver", e->d_name);
        if (exists(path)) continue;
        snprintf(path, sizeof path, PCI_DIR "/%s/class", e->d_name);
        if (read_text(path, cls, sizeof cls) <= 0 || strncmp(cls, "0x0604", 6) == 0 || strncmp(cls, "0x0600", 6) == 0) continue; /* bridges need none */
        if (arr && n < cap) {
            snprintf(path, sizeof path, PCI_DIR "/%s/vendor", e->d_name); read_text(path, ven, sizeof ven);
            snprintf(path, sizeof path, PCI_DIR "/%s/device", e->d_name); read_text(path, dev, sizeof dev);
            snprintf(id, sizeof id, "PCI\\VEN_%s&DEV_%s", ven + 2, dev + 2);
            memset(&arr[n], 0, sizeof arr[n]);
            wput(arr[n].Name, 128, e->d_name);
            wput(arr[n].HWID, 128, id);
            arr[n].ProblemCode = CM_PROB_FAILED_INSTALL;
        }
        n++;
    }
    closedir(d);
    return n;
}

EXPORT int ClientDeviceDriverCheck(int arraySize, ProblemDevice *arr, wchar16 *symptom)
{
    int n = problem_devices(arr, arraySize > 16 ? 16 : arraySize);
    wput(symptom, 16, n ? "SW_DRIVER_01" : OK_CODE);
    return n;
}
/* Nothing can be installed here: reports how many devices still have a problem. */
EXPORT int ClientDeviceDriverFix(void) { return problem_devices(NULL, 0); }

/* ---------- disks (/sys/block, /proc/mounts) ---------- */

typedef struct { wchar16 Name[4]; uint32_t TotalSize, FreeSize; } LogicalDiskInfo;
typedef struct { wchar16 Model[256], PNP[256], DiskID[32]; int32_t Type; uint32_t TotalSize; int32_t LogicalDiskCount; LogicalDiskInfo Logical[16]; } LocalDiskInfo;
enum { DISK_UNKNOWN, DISK_HDD, DISK_SATA_SSD, DISK_EMMC, DISK_RAID, DISK_NVME_SSD };

static int is_physical(const char *name)
{
    char path[512];
    if (!strncmp(name, "loop", 4) || !strncmp(name, "ram", 3) || !strncmp(name, "zram", 4) || !strncmp(name, "dm-", 3) || !strncmp(name, "md", 2)) return 0;
    snprintf(path, sizeof path, "/sys/block/%s/size", name);
    return exists(path);
}

static void fill_logical(const char *disk, LocalDiskInfo *info)
{
    FILE *f = fopen("/proc/mounts", "r");
    char dev[256], mnt[256], line[1024];
    if (!f) return;
    while (fgets(line, sizeof line, f) && info->LogicalDiskCount < 16) {
        if (sscanf(line, "%255s %255s", dev, mnt) != 2 || strncmp(dev, "/dev/", 5) || strncmp(dev + 5, disk, strlen(disk))) continue;
        struct statvfs vfs;
        if (statvfs(mnt, &vfs) != 0) continue;
        LogicalDiskInfo *l = &info->Logical[info->LogicalDiskCount++];
        char shortname[4];
        snprintf(shortname, sizeof shortname, "%s", mnt);
        wput(l->Name, 4, shortname);
        l->TotalSize = (uint32_t)((unsigned long long)vfs.f_blocks * vfs.f_frsize >> 30);
        l->FreeSize = (uint32_t)((unsigned long long)vfs.f_bavail * vfs.f_frsize >> 30);
    }
    fclose(f);
}

EXPORT int ClientLocalDiskInfoEnum(int arraySize, LocalDiskInfo *arr, wchar16 *symptom)
{
    DIR *d = opendir("/sys/block");
    struct dirent *e;
    int n = 0;
    char dir[512], buf[256];
    if (arraySize > 4) arraySize = 4;
    if (!d) return 0;
    while ((e = readdir(d)) && n < arraySize) {
        if (e->d_name[0] == '.' || !is_physical(e->d_name)) continue;
        LocalDiskInfo *info = &arr[n++];
        memset(info, 0, sizeof *info);
        snprintf(dir, sizeof dir, "/sys/block/%s/device/model", e->d_name);
        wput(info->Model, 256, read_text(dir, buf, sizeof buf) > 0 ? buf : e->d_name);
        wput(info->PNP, 256, e->d_name);
        wput(info->DiskID, 32, e->d_name);
        snprintf(dir, sizeof dir, "/sys/block/%s", e->d_name);
        info->TotalSize = (uint32_t)(read_num(dir, "size", 0) * 512 >> 30);
        snprintf(dir, sizeof dir, "/sys/block/%s/queue", e->d_name);
        info->Type = !strncmp(e->d_name, "nvme", 4) ? DISK_NVME_SSD : !strncmp(e->d_name, "mmcblk", 6) ? DISK_EMMC
                   : read_num(dir, "rotational", 0) ? DISK_HDD : DISK_SATA_SSD;
        fill_logical(e->d_name, info);
    }
    closedir(d);
    wput(symptom, 16, OK_CODE);
    return n;
}

/* Disk read test: reads the first 64 MiB of the device on a thread. */
typedef struct { wchar16 DiskID[32]; int32_t State, ReadProgress, ErrorCode, IsStop; wchar16 Symptom[16]; } HDDTest;
typedef struct { wchar16 DiskID[32]; int32_t State, ReadProgress, ErrorCode; wchar16 Symptom[16]; int32_t IsStop; } SSDTest;

typedef struct { char id[32]; int state, progress, error, stop; } DiskRead;
static DiskRead disk_read;
static pthread_mutex_t disk_lock = PTHREAD_MUTEX_INITIALIZER;
#define DISK_READ_BYTES (64u << 20)

static void *disk_worker(void *arg)
{
    (void)arg;
    char path[64];
    static char buf[1 << 20];
    snprintf(path, sizeof path, "/dev/%s", disk_read.id);
    int fd = open(path, O_RDONLY), err = 0;
    if (fd < 0) err = errno;
    for (unsigned off = 0; fd >= 0 && off < DISK_READ_BYTES && !disk_read.stop; off += sizeof buf) {
        ssize_t r = pread(fd, buf, sizeof buf, off);
        if (r < 0) { err = errno; break; }
        if (r == 0) break;
        pthread_mutex_lock(&disk_lock); disk_read.progress = (int)((off + sizeof buf) * 100ull / DISK_READ_BYTES); pthread_mutex_unlock(&disk_lock);
    }
    if (fd >= 0) close(fd);
    pthread_mutex_lock(&disk_lock);
    disk_read.error = err;
    disk_read.progress = 100;
    disk_read.state = 2;
    pthread_mutex_unlock(&disk_lock);
    return NULL;
}

static int disk_start(const wchar16 *id)
{
    pthread_t t;
    pthread_mutex_lock(&disk_lock);
    if (disk_read.state == 1) { pthread_mutex_unlock(&disk_lock); return 2; }
    memset(&disk_read, 0, sizeof disk_read);
    wget(id, disk_read.id, sizeof disk_read.id);
    if (!disk_read.id[0] || strchr(disk_read.id, '/')) { pthread_mutex_unlock(&disk_lock); return 1; }
    disk_read.state = 1;
    pthread_mutex_unlock(&disk_lock);
    if (pthread_create(&t, NULL, disk_worker, NULL) != 0) return 1;
    pthread_detach(t);
    return 0;
}

static DiskRead disk_get(void) { DiskRead r; pthread_mutex_lock(&disk_lock); r = disk_read; pthread_mutex_unlock(&disk_lock); return r; }

EXPORT int ClientLocalDiskHDDTestStartAsync(const wchar16 *id) { return disk_start(id); }
EXPORT int ClientLocalDiskSSDTestStartAsync(const wchar16 *id) { return disk_start(id); }
EXPORT int ClientLocalDiskHDDTestStop(const wchar16 *id) { (void)id; disk_read.stop = 1; return 0; }
EXPORT int ClientLocalDiskSSDTestStop(const wchar16 *id) { (void)id; disk_read.stop = 1; return 0; }
EXPORT int ClientLocalDiskHDDTestResultGet(const wchar16 *id, HDDTest *p)
{
    DiskRead r = disk_get();
    memset(p, 0, sizeof *p);
    (void)id;
    wput(p->DiskID, 32, r.id);
    p->State = r.state; p->ReadProgress = r.progress; p->ErrorCode = r.error; p->IsStop = r.stop;
    wput(p->Symptom, 16, r.state != 2 ? "" : r.error ? "HW_HDD_04" : OK_CODE);
    return 0;
}
EXPORT int ClientLocalDiskSSDTestResultGet(const wchar16 *id, SSDTest *p)
{
    DiskRead r = disk_get();
    (void)id;
    memset(p, 0, sizeof *p);
    wput(p->DiskID, 32, r.id);
    p->State = r.state; p->ReadProgress = r.progress; p->ErrorCode = r.error; p->IsStop = r.stop;
    wput(p->Symptom, 16, r.state != 2 ? "" : r.error ? "HW_SSD_031" : OK_CODE);
    return 0;
}

/* Defragmentation and volume checks do not apply to Linux file systems: they end at once, clean. */
typedef struct { wchar16 Disk[4]; int32_t State, Progress, FragmentedSpace, IsStop; wchar16 Symptom[16]; } DefragAnalyse;
typedef struct { wchar16 Disk[4]; int32_t State, IsStop, Progress, Extra; wchar16 Symptom[16]; } VolumeCheck;

EXPORT int ClientDiskDefragAnalyesStartAsync(const wchar16 *d) { (void)d; return 0; }
EXPORT int ClientDiskDefragAnalyesStop(const wchar16 *d) { (void)d; return 0; }
EXPORT int ClientDiskDefragAnalyesResultGet(const wchar16 *d, DefragAnalyse *p)
{
    char name[4];
    wget(d, name, sizeof name);
    memset(p, 0, sizeof *p);
    wput(p->Disk, 4, name);
    p->State = 2; p->Progress = 100;
    wput(p->Symptom, 16, OK_CODE);
    return 0;
}
static int volume_result(const wchar16 *d, VolumeCheck *p)
{
    char name[4];
    wget(d, name, sizeof name);
    memset(p, 0, sizeof *p);
    wput(p->Disk, 4, name);
    p->State = 2; p->Progress = 100;
    wput(p->Symptom, 16, OK_CODE);
    return 0;
}
EXPORT int ClientDiskDefragVolumeStartAsync(const wchar16 *d) { (void)d; return 0; }
EXPORT int ClientDiskDefragVolumeStop(const wchar16 *d) { (void)d; return 0; }
EXPORT int ClientDiskDefragVolumeResultGet(const wchar16 *d, VolumeCheck *p) { return volume_result(d, p); }
EXPORT int ClientDiskCheckVolumeStartAsync(const wchar16 *d) { (void)d; return 0; }
EXPORT int ClientDiskCheckVolumeStop(const wchar16 *d) { (void)d; return 0; }
EXPORT int ClientDiskCheckVolumeResultGet(const wchar16 *d, VolumeCheck *p) { return volume_result(d, p); }
EXPORT int ClientDiskFixVolumeStartAsync(const wchar16 *d) { (void)d; return 0; }
EXPORT int ClientDiskFixVolumeStop(const wchar16 *d) { (void)d; return 0; }
EXPORT int ClientDiskFixVolumeResultGet(const wchar16 *d, VolumeCheck *p) { return volume_result(d, p); }

/* ---------- Wi-Fi, Bluetooth, fans ---------- */

typedef struct { int32_t ErrorCode; wchar16 Symptom[16]; } CodeResult;
typedef struct { int32_t Value, ErrorCode; wchar16 Symptom[16]; } WifiValue;

static int wifi_interface(char *name, int cap)
{
    DIR *d = opendir("/sys/class/net");
    struct dirent *e;
    char path[512];
    if (!d) return 0;
    while ((e = readdir(d))) {
        snprintf(path, sizeof path, "/sys/class/net/%s/wireless", e->d_name);
        if (e->d_name[0] != '.' && exists(path)) { snprintf(name, cap, "%s", e->d_name); closedir(d); return 1; }
    }
    closedir(d);
    return 0;
}

EXPORT int ClientIsExistWlanDriver2(void) { char n[64]; return wifi_interface(n, sizeof n); }
EXPORT int ClientIsExistBTDriver2(void) { return count_entries("/sys/class/bluetooth", "hci") > 0; }
EXPORT int ClientInstallWIFIDriver2(void) { return 1; }
EXPORT int ClientInstallBTDriver2(void) { return 1; }

EXPORT void ClientWifiHWTestStart(CodeResult *p)
{
    char n[64];
    int has = wifi_interface(n, sizeof n);
    p->ErrorCode = has ? 0x3001 : 0x3000;
    wput(p->Symptom, 16, has ? OK_CODE : "HW_WIFI_01");
}

EXPORT void ClientBluetoothHWTestStart(CodeResult *p)
{
    int has = ClientIsExistBTDriver2();
    p->ErrorCode = has ? 0x4001 : 0x4000;
    wput(p->Symptom, 16, has ? OK_CODE : "HW_BT_01");
}

/* Sub-checks 2..7: exists, state, radio switch, airplane mode, AP connection, driver. */
EXPORT int ClientWifiHWTestStart2(int sub, CodeResult *p)
{
    char n[64], path[512], buf[64];
    const char *code = OK_CODE;
    if (!wifi_interface(n, sizeof n)) code = "HW_WIFI_01";
    else if (sub == 3 || sub == 6) {
        snprintf(path, sizeof path, "/sys/class/net/%s/operstate", n);
        if (read_text(path, buf, sizeof buf) <= 0 || strcmp(buf, "up")) code = sub == 3 ? "SW_WIFI_11" : "SW_WIFI_08";
    } else if (sub == 4 || sub == 5) {
        DIR *d = opendir("/sys/class/rfkill");
        struct dirent *e;
        while (d && (e = readdir(d))) {
            if (e->d_name[0] == '.') continue;
            snprintf(path, sizeof path, "/sys/class/rfkill/%s/type", e->d_name);
            if (read_text(path, buf, sizeof buf) <= 0 || strcmp(buf, "wlan")) continue;
            snprintf(path, sizeof path, "/sys/class/rfkill/%s", e->d_name);
            if (sub == 4 && read_num(path, "hard", 0)) code = "SW_WIFI_09";
            if (sub == 5 && read_num(path, "soft", 0)) code = "SW_WIFI_03";
        }
        if (d) closedir(d);
    } else if (sub == 7) {
        snprintf(path, sizeof path, "/sys/class/net/%s/device/driver", n);
        if (!exists(path)) code = "SW_WIFI_12";
    }
    p->ErrorCode = strcmp(code, OK_CODE) ? 1 : 0;
    wput(p->Symptom, 16, code);
    return p->ErrorCode;
}

/* Link quality from /proc/net/wireless (0..70 scale) as a percentage. */
EXPORT int ClientWifiOptimizationSignalQuality2(WifiValue *p)
{
    char line[256], n[64];
    float q = -1;
    FILE *f = fopen("/proc/net/wireless", "r");
    memset(p, 0, sizeof *p);
    if (f && wifi_interface(n, sizeof n))
        while (fgets(line, sizeof line, f)) {
            char *c = strchr(line, ':');
            if (c && strstr(line, n)) sscanf(c + 1, " %*x %f", &q);
        }
    if (f) fclose(f);
    p->Value = q < 0 ? 0 : (int)(q * 100 / 70);
    p->ErrorCode = q < 0;
    wput(p->Symptom, 16, q < 0 ? "SW_WIFI_02" : p->Value >= 70 ? "SW_WIFI_07" : p->Value >= 40 ? "SW_WIFI_06" : "SW_WIFI_02");
    return p->ErrorCode;
}
EXPORT int ClientWifiOptimizationStandardMatch2(WifiValue *p)
{
    char n[64];
    int has = wifi_interface(n, sizeof n);
    memset(p, 0, sizeof *p);
    p->Value = has; p->ErrorCode = !has;
    wput(p->Symptom, 16, has ? OK_CODE : "SW_WIFI_05");
    return p->ErrorCode;
}
EXPORT int ClientGetAP24GEnvirInterfereValue2(void) { return 0; }
EXPORT int ClientGetAP5GEnvirInterfereValue2(void) { return 0; }

/* ICMP echo to the host (the last word of the argument, so "-n 10 host" works too), on a thread. */
typedef struct { int32_t State, ErrorCode; wchar16 Symptom[16]; int32_t StopTest; wchar16 Host[64]; } PingTest2;
static PingTest2 ping_state;
static char ping_host[256];
static pthread_mutex_t ping_lock = PTHREAD_MUTEX_INITIALIZER;

static int icmp_echo(const char *host)
{
    struct addrinfo hints = {0}, *ai = NULL;
    hints.ai_family = AF_INET;
    if (getaddrinfo(host, NULL, &hints, &ai) != 0 || !ai) return 1;
    int fd = socket(AF_INET, SOCK_DGRAM, IPPROTO_ICMP), raw = 0;
    if (fd < 0) { fd = socket(AF_INET, SOCK_RAW, IPPROTO_ICMP); raw = 1; }
    if (fd < 0) { freeaddrinfo(ai); return 1; }
    struct timeval tv = { 2, 0 };
    setsockopt(fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    struct icmphdr req = {0};
    req.type = ICMP_ECHO; req.un.echo.id = htons((uint16_t)getpid()); req.un.echo.sequence = htons(1);
    uint32_t sum = 0; uint16_t *w = (uint16_t *)&req;
    for (unsigned i = 0; i < sizeof req / 2; i++) sum += w[i];
    sum = (sum >> 16) + (sum & 0xffff); sum += sum >> 16;
    req.checksum = (uint16_t)~sum;
    int rc = 1;
    if (sendto(fd, &req, sizeof req, 0, ai->ai_addr, ai->ai_addrlen) > 0) {
        unsigned char buf[256];
        for (int tries = 0; tries < 8; tries++) {
            ssize_t n = recv(fd, buf, sizeof buf, 0);
            if (n <= 0) break;
            struct icmphdr *rep = (struct icmphdr *)(raw ? buf + (buf[0] & 0x0f) * 4 : buf);
            if (rep->type == ICMP_ECHOREPLY) { rc = 0; break; }
        }
    }
    close(fd);
    freeaddrinfo(ai);
    return rc;
}

static void *ping_worker(void *arg)
{
    (void)arg;
    int rc = icmp_echo(ping_host);
    pthread_mutex_lock(&ping_lock);
    ping_state.State = 2;
    ping_state.ErrorCode = rc;
    wput(ping_state.Symptom, 16, rc ? "SW_WIFI_04" : OK_CODE);
    pthread_mutex_unlock(&ping_lock);
    return NULL;
}

EXPORT int ClientPingTestStartAsync2(const wchar16 *arg)
{
    char text[256];
    pthread_t t;
    wget(arg, text, sizeof text);
    char *host = strrchr(text, ' ');
    host = host ? host + 1 : text;
    pthread_mutex_lock(&ping_lock);
    if (ping_state.State == 1) { pthread_mutex_unlock(&ping_lock); return 2; }
    memset(&ping_state, 0, sizeof ping_state);
    snprintf(ping_host, sizeof ping_host, "%s", host);
    wput(ping_state.Host, 64, host);
    ping_state.State = 1;
    pthread_mutex_unlock(&ping_lock);
    if (pthread_create(&t, NULL, ping_worker, NULL) != 0) return 1;
    pthread_detach(t);
    return 0;
}
EXPORT int ClientPingTestResultGet2(PingTest2 *p) { pthread_mutex_lock(&ping_lock); *p = ping_state; pthread_mutex_unlock(&ping_lock); return 0; }
EXPORT int ClientPingTestStop2(void) { pthread_mutex_lock(&ping_lock); ping_state.StopTest = 1; pthread_mutex_unlock(&ping_lock); return 0; }

/* Fans: hwmon fan*_input sensors. */
typedef struct { int32_t State, ErrorCode; wchar16 Symptom[16]; int32_t IsStop, Progress, IsSuspend; } FanTest2;

static int fan_count(int *min_rpm)
{
    DIR *d = opendir("/sys/class/hwmon");
    struct dirent *e;
    int n = 0;
    char dir[512];
    *min_rpm = -1;
    while (d && (e = readdir(d))) {
        if (e->d_name[0] == '.') continue;
        for (int i = 1; i <= 8; i++) {
            char name[32];
            snprintf(dir, sizeof dir, "/sys/class/hwmon/%s", e->d_name);
            snprintf(name, sizeof name, "fan%d_input", i);
            long long rpm = read_num(dir, name, -1);
            if (rpm < 0) continue;
            n++;
            if (*min_rpm < 0 || rpm < *min_rpm) *min_rpm = (int)rpm;
        }
    }
    if (d) closedir(d);
    return n;
}
EXPORT int ClientGetFanCounts2(void) { int m; return fan_count(&m); }
EXPORT int ClientGetSystemFanIsSupport(void) { return ClientGetFanCounts2() > 0; }
EXPORT int ClientGetSystemFanSpeed(void) { int m; fan_count(&m); return m; }
EXPORT int ClientGetCPUFanSpeed2(void) { return ClientGetSystemFanSpeed(); }
EXPORT int ClientGetGPUFanSpeed2(void) { return 0; }
EXPORT int ClientFanTestStartAsync2(void) { return 0; }
EXPORT int ClientFanTestStop2(void) { return 0; }
EXPORT int ClientFanTestResultGet2(FanTest2 *p)
{
    int min_rpm, n = fan_count(&min_rpm);
    memset(p, 0, sizeof *p);
    p->State = 2; p->Progress = 100;
    wput(p->Symptom, 16, n == 0 ? "SW_FAN_06" : min_rpm == 0 ? "HW_FAN_03" : OK_CODE);
    p->ErrorCode = n == 0;
    return 0;
}

/* Antivirus: a known scanner installed on this machine. */
EXPORT int ClientAntiVirusAppsScan(wchar16 *symptom, wchar16 *names)
{
    static const char *known[][2] = { { "/usr/bin/clamscan", "ClamAV" }, { "/usr/sbin/clamd", "ClamAV" }, { "/opt/sophos-av", "Sophos" }, { "/opt/eset", "ESET" } };
    for (unsigned i = 0; i < sizeof known / sizeof *known; i++)
        if (exists(known[i][0])) { wput(names, 256, known[i][1]); wput(symptom, 16, OK_CODE); return 1; }
    wput(names, 256, "");
    wput(symptom, 16, "SW_AV_01");
    return 0;
}

/* ---------- verification of a web command's signature ---------- */

/* SHA-256 (FIPS 180-4). */
typedef struct { uint32_t h[8]; uint64_t len; unsigned char buf[64]; unsigned n; } Sha256;
static const uint32_t K[64] = {
    0x428a2f98,0x71374491,0xb5c0fbcf,0xe9b5dba5,0x3956c25b,0x59f111f1,0x923f82a4,0xab1c5ed5,0xd807aa98,0x12835b01,0x243185be,0x550c7dc3,
    0x72be5d74,0x80deb1fe,0x9bdc06a7,0xc19bf174,0xe49b69c1,0xefbe4786,0x0fc19dc6,0x240ca1cc,0x2de92c6f,0x4a7484aa,0x5cb0a9dc,0x76f988da,
    0x983e5152,0xa831c66d,0xb00327c8,0xbf597fc7,0xc6e00bf3,0xd5a79147,0x06ca6351,0x14292967,0x27b70a85,0x2e1b2138,0x4d2c6dfc,0x53380d13,
    0x650a7354,0x766a0abb,0x81c2c92e,0x92722c85,0xa2bfe8a1,0xa81a664b,0xc24b8b70,0xc76c51a3,0xd192e819,0xd6990624,0xf40e3585,0x106aa070,
    0x19a4c116,0x1e376c08,0x2748774c,0x34b0bcb5,0x391c0cb3,0x4ed8aa4a,0x5b9cca4f,0x682e6ff3,0x748f82ee,0x78a5636f,0x84c87814,0x8cc70208,
    0x90befffa,0xa4506ceb,0xbef9a3f7,0xc67178f2 };
#define ROR(x, n) (((x) >> (n)) | ((x) << (32 - (n))))
static void sha_block(Sha256 *s, const unsigned char *p)
{
    uint32_t w[64], a, b, c, d, e, f, g, h;
    for (int i = 0; i < 16; i++) w[i] = (uint32_t)p[4 * i] << 24 | p[4 * i + 1] << 16 | p[4 * i + 2] << 8 | p[4 * i + 3];
    for (int i = 16; i < 64; i++)
        w[i] = w[i - 16] + (ROR(w[i - 15], 7) ^ ROR(w[i - 15], 18) ^ (w[i - 15] >> 3)) + w[i - 7] + (ROR(w[i - 2], 17) ^ ROR(w[i - 2], 19) ^ (w[i - 2] >> 10));
    a = s->h[0]; b = s->h[1]; c = s->h[2]; d = s->h[3]; e = s->h[4]; f = s->h[5]; g = s->h[6]; h = s->h[7];
    for (int i = 0; i < 64; i++) {
        uint32_t t1 = h + (ROR(e, 6) ^ ROR(e, 11) ^ ROR(e, 25)) + ((e & f) ^ (~e & g)) + K[i] + w[i];
        uint32_t t2 = (ROR(a, 2) ^ ROR(a, 13) ^ ROR(a, 22)) + ((a & b) ^ (a & c) ^ (b & c));
        h = g; g = f; f = e; e = d + t1; d = c; c = b; b = a; a = t1 + t2;
    }
    s->h[0] += a; s->h[1] += b; s->h[2] += c; s->h[3] += d; s->h[4] += e; s->h[5] += f; s->h[6] += g; s->h[7] += h;
}
static void sha_init(Sha256 *s)
{
    static const uint32_t h0[8] = { 0x6a09e667,0xbb67ae85,0x3c6ef372,0xa54ff53a,0x510e527f,0x9b05688c,0x1f83d9ab,0x5be0cd19 };
    memcpy(s->h, h0, sizeof h0); s->len = 0; s->n = 0;
}
static void sha_update(Sha256 *s, const void *data, size_t len)
{
    const unsigned char *p = data;
    s->len += len;
    while (len--) { s->buf[s->n++] = *p++; if (s->n == 64) { sha_block(s, s->buf); s->n = 0; } }
}
static void sha_final(Sha256 *s, unsigned char out[32])
{
    uint64_t bits = s->len * 8;
    unsigned char pad = 0x80, zero = 0, lenbe[8];
    sha_update(s, &pad, 1);
    while (s->n != 56) sha_update(s, &zero, 1);
    for (int i = 0; i < 8; i++) lenbe[i] = (unsigned char)(bits >> (56 - 8 * i));
    sha_update(s, lenbe, 8);
    for (int i = 0; i < 32; i++) out[i] = (unsigned char)(s->h[i / 4] >> (24 - 8 * (i % 4)));
}
static void hmac_sha256(const unsigned char *key, size_t keylen, const char *msg, unsigned char out[32])
{
    unsigned char k[64] = {0}, ipad[64], opad[64], inner[32];
    Sha256 s;
    if (keylen > 64) { sha_init(&s); sha_update(&s, key, keylen); sha_final(&s, k); } else memcpy(k, key, keylen);
    for (int i = 0; i < 64; i++) { ipad[i] = k[i] ^ 0x36; opad[i] = k[i] ^ 0x5c; }
    sha_init(&s); sha_update(&s, ipad, 64); sha_update(&s, msg, strlen(msg)); sha_final(&s, inner);
    sha_init(&s); sha_update(&s, opad, 64); sha_update(&s, inner, 32); sha_final(&s, out);
}

/* Value of "name": "value" in the command JSON (flat object of strings). */
static int json_string(const char *json, const char *name, char *out, int cap)
{
    char pat[64];
    snprintf(pat, sizeof pat, "\"%s\"", name);
    const char *p = strstr(json, pat);
    if (!p) return 0;
    p = strchr(p + strlen(pat), ':');
    if (!p) return 0;
    p = strchr(p, '"');
    if (!p) return 0;
    const char *q = strchr(++p, '"');
    if (!q || q - p >= cap) return 0;
    memcpy(out, p, q - p); out[q - p] = 0;
    return 1;
}

/*
 * The command {systemCode, HashCode, command, expireTime, mode} passes when HashCode is the hex
 * HMAC-SHA256 of "systemCode|command|expireTime|mode" under this machine's verification key: the file
 * ASHWTestWin32.key beside this library. Without a key nothing passes. 0 = verified, 1 = not.
 */
EXPORT int ClientVerifyLocalServerCommand(int length, const char *buffer)
{
    char json[2048], sys[64], hash[80], cmd[64], exp[32], mode[8], keypath[1024], msg[256], hex[65];
    unsigned char key[256], mac[32];
    Dl_info info;
    int n = 0;
    if (!buffer || length <= 0) return 1;
    /* length may exceed the buffer; the JSON ends at its closing brace */
    while (n < length && n < (int)sizeof json - 1 && buffer[n]) { json[n] = buffer[n]; if (buffer[n++] == '}') break; }
    json[n] = 0;
    if (!json_string(json, "systemCode", sys, sizeof sys) || !json_string(json, "HashCode", hash, sizeof hash) ||
        !json_string(json, "command", cmd, sizeof cmd) || !json_string(json, "expireTime", exp, sizeof exp) ||
        !json_string(json, "mode", mode, sizeof mode)) return 1;
    if (!dladdr((void *)ClientVerifyLocalServerCommand, &info) || !info.dli_fname) return 1;
    snprintf(keypath, sizeof keypath, "%s", info.dli_fname);
    char *slash = strrchr(keypath, '/');
    snprintf(slash ? slash + 1 : keypath, sizeof keypath - (slash ? slash + 1 - keypath : 0), "ASHWTestWin32.key");
    FILE *f = fopen(keypath, "rb");
    if (!f) return 1;
    size_t keylen = fread(key, 1, sizeof key, f);
    fclose(f);
    while (keylen > 0 && (key[keylen - 1] == '\n' || key[keylen - 1] == '\r')) keylen--;
    if (keylen == 0) return 1;
    snprintf(msg, sizeof msg, "%s|%s|%s|%s", sys, cmd, exp, mode);
    hmac_sha256(key, keylen, msg, mac);
    for (int i = 0; i < 32; i++) sprintf(hex + 2 * i, "%02x", mac[i]);
    return strcasecmp(hex, hash) == 0 ? 0 : 1;
}
