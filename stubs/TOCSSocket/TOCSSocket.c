/* Stand-in for TOCSSocket.dll, the device SDK that src/TOCSSocket.cs and the comm_util callers import:
 * only the entry points src calls. Devices are plain stand-ins: discovery reads devices.txt, configure/reboot
 * calls are written to a calls file, and devices that connect to a TCP port raise the registered callbacks.
 *
 *   TOCSSOCKET_DEVICES  devices reported by FindDevice    (default: devices.txt beside this .so)
 *   TOCSSOCKET_CALLS    where configure/reboot/time calls are written, one tab-separated line per call
 *                       (default: tocs_calls.txt beside this .so)
 *   TOCSSOCKET_LISTEN   host:port devices connect to after RegisterFunctions (default 127.0.0.1:9400);
 *                       a device sends one line "DEVTYPE DEVID"
 *
 * ConfigDeviceEx, ConfigureDevice and RebootDeviceEx answer 0 for a MAC of the devices file and
 * CONST_ERROR_OFFLINE (8) for any other (no such device answers).
 * TOCS_Init and StartComm are written to the calls file too and answer 0 (all good).
 *
 * Strings cross as char* (Mono marshals the default ANSI strings as UTF-8); C# char crosses as one byte.
 */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dlfcn.h>
#include <libgen.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef void (*FoundDev)(const char *MAC, const char *DevIP, const char *HostIP, const char *Submask,
                         const char *Gateway, const char *pDNS, const char *bDNS, const char *SysKey,
                         const char *ProxyDevNo, const char *DevNo, const char *Serial, int DevType,
                         const char *Version);
typedef void (*FoundDevEx)(const char *MAC, const char *DevIP, int DevPort, const char *Submask,
                           const char *Gateway, const char *pDNS, const char *bDNS, char pType,
                           const char *pHostNo, const char *pHostIP, int pHostPort, char bType,
                           const char *bHostNo, const char *bHostIP, int bHostPort, const char *DevNo,
                           const char *Serial, char DevType, int iDevType, const char *Version);
typedef void (*FoundClose)(void);
typedef int (*TRegisterFunction)(int SockID, const char *RmtIP, int RmtPort, char srcType, const char *stationNo);
typedef int (*TAcceptFunction)(int SockID, const char *RmtIP, int RmtPort);
typedef int (*TCloseFunction)(int SockID, const char *RmtIP, int RmtPort);

/* TOCSSocket.ErrorCode.CONST_ERROR_OFFLINE: what configure/reboot answer for a MAC that is no device of the devices file */
#define CONST_ERROR_OFFLINE 8

static TRegisterFunction on_register;
static TAcceptFunction on_accept;
static TCloseFunction on_close;
static pthread_mutex_t calls_lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t listen_once = PTHREAD_ONCE_INIT;

/* env value, or name in the folder of this .so */
static void stub_path(const char *env, const char *name, char *out, size_t size)
{
    const char *v = getenv(env);
    if (v && *v) {
        snprintf(out, size, "%s", v);
        return;
    }
    Dl_info info;
    char so[4096] = ".";
    if (dladdr((void *)stub_path, &info) && info.dli_fname)
        snprintf(so, sizeof so, "%s", info.dli_fname);
    snprintf(out, size, "%s/%s", dirname(so), name);
}

/* one call, written as: name TAB arg TAB arg ... */
static void write_call(const char *name, int argc, const char **argv)
{
    char path[4096];
    stub_path("TOCSSOCKET_CALLS", "tocs_calls.txt", path, sizeof path);
    pthread_mutex_lock(&calls_lock);
    FILE *f = fopen(path, "a");
    if (f) {
        fputs(name, f);
        for (int i = 0; i < argc; i++) {
            fputc('\t', f);
            fputs(argv[i] ? argv[i] : "", f);
        }
        fputc('\n', f);
        fclose(f);
    }
    pthread_mutex_unlock(&calls_lock);
}

static const char *num(char *buf, int v)
{
    sprintf(buf, "%d", v);
    return buf;
}

static const char *chr(char *buf, char c)
{
    buf[0] = c;
    buf[1] = 0;
    return buf;
}

/* devices.txt: "DEV,<13 fields of FoundDev>" or "DEVEX,<20 fields of FoundDevEx>"; # starts a comment */
void FindDevice(FoundDev found, FoundDevEx foundex, FoundClose foundclose)
{
    char path[4096], line[2048];
    stub_path("TOCSSOCKET_DEVICES", "devices.txt", path, sizeof path);
    FILE *f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        char *v[32];
        int n = 0;
        char *p = line;
        v[n++] = p;
        while (n < 32 && (p = strchr(p, ',')) != NULL) {
            *p++ = 0;
            v[n++] = p;
        }
        if (strcmp(v[0], "DEV") == 0 && n == 14 && found)
            found(v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11],
                  (int)strtol(v[12], NULL, 0), v[13]);
        else if (strcmp(v[0], "DEVEX") == 0 && n == 21 && foundex)
            foundex(v[1], v[2], (int)strtol(v[3], NULL, 0), v[4], v[5], v[6], v[7], v[8][0], v[9], v[10],
                    (int)strtol(v[11], NULL, 0), v[12][0], v[13], v[14], (int)strtol(v[15], NULL, 0),
                    v[16], v[17], v[18][0], (int)strtol(v[19], NULL, 0), v[20]);
    }
    if (f)
        fclose(f);
    if (foundclose)
        foundclose();
}

/* 1 when MAC is a device of the devices file (field 2 of a DEV/DEVEX line) */
static int known_mac(const char *mac)
{
    char path[4096], line[2048];
    int known = 0;
    stub_path("TOCSSOCKET_DEVICES", "devices.txt", path, sizeof path);
    FILE *f = fopen(path, "r");
    while (f && !known && fgets(line, sizeof line, f)) {
        char *a = strchr(line, ',');
        if (line[0] == '#' || !a)
            continue;
        char *b = strchr(a + 1, ',');
        if (b)
            *b = 0;
        known = mac && strcmp(a + 1, mac) == 0;
    }
    if (f)
        fclose(f);
    return known;
}

int ConfigDeviceEx(const char *MAC, const char *DevNo, const char *DevIP, int DevPort, const char *Submask,
                   const char *Gateway, const char *pDNS, const char *bDNS, char pType, const char *pHostNo,
                   const char *pHostIP, int pHostPort, char bType, const char *bHostNo, const char *bHostIP,
                   int bHostPort)
{
    char b1[16], b2[4], b3[16], b4[4], b5[16];
    const char *a[] = {MAC, DevNo, DevIP, num(b1, DevPort), Submask, Gateway, pDNS, bDNS, chr(b2, pType),
                       pHostNo, pHostIP, num(b3, pHostPort), chr(b4, bType), bHostNo, bHostIP, num(b5, bHostPort)};
    write_call("ConfigDeviceEx", 16, a);
    return known_mac(MAC) ? 0 : CONST_ERROR_OFFLINE;
}

int ConfigureDevice(const char *MAC, const char *IP, const char *HostIP, const char *Submask, const char *Gateway,
                    const char *pDNS, const char *bDNS, const char *SysKey, const char *HostNo, const char *DevNo,
                    const char *Serial)
{
    const char *a[] = {MAC, IP, HostIP, Submask, Gateway, pDNS, bDNS, SysKey, HostNo, DevNo, Serial};
    write_call("ConfigureDevice", 11, a);
    return known_mac(MAC) ? 0 : CONST_ERROR_OFFLINE;
}

int RebootDeviceEx(const char *mac)
{
    write_call("RebootDeviceEx", 1, &mac);
    return known_mac(mac) ? 0 : CONST_ERROR_OFFLINE;
}

void RebootDevice(const char *mac)
{
    write_call("RebootDevice", 1, &mac);
}

int TOCS_TB_SetDateTime(char StationType, const char *StationNo, int Year, int Month, int Day, int Hour,
                        int Minute, int Second, int Week)
{
    char b[8][16];
    const char *a[] = {chr(b[0], StationType), StationNo, num(b[1], Year), num(b[2], Month), num(b[3], Day),
                       num(b[4], Hour), num(b[5], Minute), num(b[6], Second), num(b[7], Week)};
    write_call("TOCS_TB_SetDateTime", 9, a);
    return 0;
}

/* ticket boxes (ProcessRequests_TicketBoxTcpService, ModelInfo.GService): each call is written; the box accepts it */
int TOCS_TB_ShowLed(char StationType, const char *StationNo, const char *Order, const char *Display1, const char *Text1,
                    const char *Display2, const char *Text2)
{
    char b[1][16];
    const char *a[] = {chr(b[0], StationType), StationNo, Order, Display1, Text1, Display2, Text2};
    write_call("TOCS_TB_ShowLed", 7, a);
    return 0;
}

int TOCS_TB_PlayVoice(char StationType, const char *StationNo, int Mode, const char *Wav)
{
    char b[2][16];
    const char *a[] = {chr(b[0], StationType), StationNo, num(b[1], Mode), Wav};
    write_call("TOCS_TB_PlayVoice", 4, a);
    return 0;
}

int TOCS_TB_ShowAmount(char StationType, const char *StationNo, const char *Amount)
{
    char b[1][16];
    const char *a[] = {chr(b[0], StationType), StationNo, Amount};
    write_call("TOCS_TB_ShowAmount", 3, a);
    return 0;
}

int TOCS_TB_OpenBarrier(char StationType, const char *StationNo, int Mode)
{
    char b[2][16];
    const char *a[] = {chr(b[0], StationType), StationNo, num(b[1], Mode)};
    write_call("TOCS_TB_OpenBarrier", 3, a);
    return 0;
}

int TOCS_TB_ControlGate(char StationType, const char *StationNo, const char *Command)
{
    char b[1][16];
    const char *a[] = {chr(b[0], StationType), StationNo, Command};
    write_call("TOCS_TB_ControlGate", 3, a);
    return 0;
}

int TOCS_TB_SetCardInterval(char StationType, const char *StationNo, int Interval)
{
    char b[2][16];
    const char *a[] = {chr(b[0], StationType), StationNo, num(b[1], Interval)};
    write_call("TOCS_TB_SetCardInterval", 3, a);
    return 0;
}

/* one connected device: accept, its "DEVTYPE DEVID" line raises register, its close raises close */
static void *device_thread(void *arg)
{
    int fd = (int)(long)arg;
    struct sockaddr_in peer;
    socklen_t len = sizeof peer;
    char ip[INET_ADDRSTRLEN] = "";
    getpeername(fd, (struct sockaddr *)&peer, &len);
    inet_ntop(AF_INET, &peer.sin_addr, ip, sizeof ip);
    int port = ntohs(peer.sin_port);

    if (on_accept)
        on_accept(fd, ip, port);

    char line[256];
    size_t used = 0;
    int registered = 0;
    ssize_t r;
    while ((r = recv(fd, line + used, sizeof line - 1 - used, 0)) > 0) {
        if (registered)
            continue;
        used += (size_t)r;
        line[used] = 0;
        char *end = strchr(line, '\n');
        if (!end && used < sizeof line - 1)
            continue;
        if (end)
            *end = 0;
        line[strcspn(line, "\r")] = 0;
        char type[64] = "", id[192] = "";
        sscanf(line, "%63s %191s", type, id);
        registered = 1;
        if (on_register)
            on_register(fd, ip, port, type[0], id);
    }
    if (on_close)
        on_close(fd, ip, port);
    close(fd);
    return NULL;
}

static void *listen_thread(void *arg)
{
    (void)arg;
    char addr[256] = "127.0.0.1:9400";
    const char *v = getenv("TOCSSOCKET_LISTEN");
    if (v && *v)
        snprintf(addr, sizeof addr, "%s", v);
    char *colon = strrchr(addr, ':');
    int port = colon ? atoi(colon + 1) : 9400;
    if (colon)
        *colon = 0;

    int s = socket(AF_INET, SOCK_STREAM, 0);
    int one = 1;
    setsockopt(s, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    struct sockaddr_in sa;
    memset(&sa, 0, sizeof sa);
    sa.sin_family = AF_INET;
    sa.sin_port = htons((unsigned short)port);
    inet_pton(AF_INET, addr, &sa.sin_addr);
    if (bind(s, (struct sockaddr *)&sa, sizeof sa) != 0 || listen(s, 16) != 0) {
        close(s);
        return NULL;
    }
    for (;;) {
        int c = accept(s, NULL, NULL);
        if (c < 0)
            continue;
        pthread_t t;
        pthread_create(&t, NULL, device_thread, (void *)(long)c);
        pthread_detach(t);
    }
    return NULL;
}

static void start_listen(void)
{
    pthread_t t;
    pthread_create(&t, NULL, listen_thread, NULL);
    pthread_detach(t);
}

int TOCS_Init(int DllVersin, int minVersion)
{
    char b1[16], b2[16];
    const char *a[] = {num(b1, DllVersin), num(b2, minVersion)};
    write_call("TOCS_Init", 2, a);
    return 0;
}

int StartComm(void)
{
    write_call("StartComm", 0, NULL);
    return 0;
}

int RegisterFunctions(TRegisterFunction regf, TAcceptFunction acceptf, TCloseFunction closef)
{
    on_register = regf;
    on_accept = acceptf;
    on_close = closef;
    pthread_once(&listen_once, start_listen);
    return 0;
}
