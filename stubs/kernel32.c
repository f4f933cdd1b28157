/* Stand-in for kernel32.dll and the LayerVw capture driver behind it: the kernel32 calls
 * LayerViewDriver and LayerViewDriverInstaller make, done on Linux with AF_PACKET raw sockets.
 * The driver counts as installed while the marker file written by the installer stand-in
 * (layerviewinstall.c) lies beside this library. Errors go to errno, which Mono reads as the
 * last Win32 error. */
#define _GNU_SOURCE
#include <arpa/inet.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <linux/if_packet.h>
#include <net/ethernet.h>
#include <net/if.h>
#include <net/if_arp.h>
#include <poll.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <sys/utsname.h>
#include <unistd.h>

#define MARKER "LayerVw.installed"
#define DEVICE_NAME "\\\\.\\\\LayerVw" /* as LayerViewDriver.OpenDriver writes it */
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define IOCTL_LAYERVW_QUERY_BINDING 0x00122004
#define IOCTL_LAYERVW_OPEN_DEVICE 0x00122008
#define NDIS_PACKET_TYPE_PROMISCUOUS 0x20

typedef struct {
    uint16_t wProcessorArchitecture, wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

/* The handle is a file descriptor: the marker file until OPEN_DEVICE puts the socket in its place. */
void *CreateFile(const char *name, uint32_t access, uint32_t share, void *sec, uint32_t disp,
                 uint32_t flags, void *tmpl)
{
    Dl_info info;
    char path[PATH_MAX];
    int fd = -1;
    if (strcmp(name, DEVICE_NAME) == 0 && dladdr((void *)CreateFile, &info) && info.dli_fname) {
        strncpy(path, info.dli_fname, sizeof path - sizeof MARKER);
        path[sizeof path - sizeof MARKER] = 0;
        char *slash = strrchr(path, '/');
        strcpy(slash ? slash + 1 : path, MARKER);
        fd = open(path, O_RDONLY | O_CLOEXEC);
    }
    errno = fd < 0 ? ERROR_FILE_NOT_FOUND : 0;
    return (void *)(intptr_t)fd;
}

int CloseHandle(void *h)
{
    return close((int)(intptr_t)h) == 0;
}

/* The i-th interface of if_nameindex, 0 past the last one. */
static unsigned interface_at(unsigned i, char *name)
{
    struct if_nameindex *all = if_nameindex(), *p;
    unsigned index = 0;
    for (p = all; p && p->if_index; p++)
        if (i-- == 0) {
            index = p->if_index;
            strcpy(name, p->if_name);
            break;
        }
    if (all)
        if_freenameindex(all);
    return index;
}

static int query_binding(uint32_t n, unsigned char *out, uint32_t size, uint32_t *ret)
{
    char name[IF_NAMESIZE];
    struct ifreq ifr = { 0 };
    size_t i, len;
    if (!interface_at(n, name)) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    len = strlen(name);
    if (size < 6 + 2 * len + 2) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    int s = socket(AF_INET, SOCK_DGRAM | SOCK_CLOEXEC, 0);
    strcpy(ifr.ifr_name, name);
    if (s < 0 || ioctl(s, SIOCGIFHWADDR, &ifr) < 0 || ifr.ifr_hwaddr.sa_family != ARPHRD_ETHER)
        memset(ifr.ifr_hwaddr.sa_data, 0, 6);
    if (s >= 0)
        close(s);
    memcpy(out, ifr.ifr_hwaddr.sa_data, 6);
    for (i = 0; i <= len; i++) {
        out[6 + 2 * i] = (unsigned char)name[i];
        out[7 + 2 * i] = 0;
    }
    *ret = 6 + 2 * len + 2;
    return 1;
}

static int open_device(int h, const uint32_t *in)
{
    char name[IF_NAMESIZE];
    struct sockaddr_ll sll = { .sll_family = AF_PACKET, .sll_protocol = htons(ETH_P_ALL) };
    struct packet_mreq mr = { .mr_type = PACKET_MR_PROMISC };
    struct ifreq ifr = { 0 };
    int one = 1;
    sll.sll_ifindex = (int)interface_at(in[0], name);
    if (!sll.sll_ifindex) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    int s = socket(AF_PACKET, SOCK_RAW | SOCK_CLOEXEC, htons(ETH_P_ALL));
    if (s < 0)
        return 0;
    mr.mr_ifindex = sll.sll_ifindex;
    strcpy(ifr.ifr_name, name);
    /* Loopback delivers each frame once outgoing and once incoming: keep one copy, as libpcap does. */
    if (ioctl(s, SIOCGIFFLAGS, &ifr) == 0 && (ifr.ifr_flags & IFF_LOOPBACK))
        setsockopt(s, SOL_PACKET, PACKET_IGNORE_OUTGOING, &one, sizeof one);
    if (bind(s, (struct sockaddr *)&sll, sizeof sll) < 0
        || ((in[1] & NDIS_PACKET_TYPE_PROMISCUOUS)
            && setsockopt(s, SOL_PACKET, PACKET_ADD_MEMBERSHIP, &mr, sizeof mr) < 0)
        || dup3(s, h, O_CLOEXEC) < 0) {
        int e = errno;
        close(s);
        errno = e;
        return 0;
    }
    close(s);
    return 1;
}

int DeviceIoControl(void *h, uint32_t code, void *in, uint32_t inSize, void *out, uint32_t outSize,
                    uint32_t *ret, void *overlapped)
{
    *ret = 0;
    if (code == IOCTL_LAYERVW_QUERY_BINDING && inSize >= 4)
        return query_binding(*(uint32_t *)in, out, outSize, ret);
    if (code == IOCTL_LAYERVW_OPEN_DEVICE && inSize >= 8)
        return open_device((int)(intptr_t)h, in);
    errno = ERROR_INVALID_PARAMETER;
    return 0;
}

/* Waits up to 200 ms, then returns the waiting frames that fit whole, each as a 4-byte
 * little-endian length and the frame. */
int ReadFile(void *h, void *buf, uint32_t size, uint32_t *read, void *overlapped)
{
    int fd = (int)(intptr_t)h;
    unsigned char *p = buf;
    struct pollfd pfd = { .fd = fd, .events = POLLIN };
    ssize_t len;
    *read = 0;
    if (poll(&pfd, 1, 200) < 0 && errno != EINTR)
        return 0;
    while ((len = recv(fd, NULL, 0, MSG_PEEK | MSG_TRUNC | MSG_DONTWAIT)) >= 0) {
        if (*read + 4 + (size_t)len > size) {
            if (*read == 0) {
                errno = ERROR_INSUFFICIENT_BUFFER;
                return 0;
            }
            break;
        }
        len = recv(fd, p + *read + 4, (size_t)len, MSG_DONTWAIT);
        if (len < 0)
            break;
        p[*read] = len & 0xff;
        p[*read + 1] = (len >> 8) & 0xff;
        p[*read + 2] = (len >> 16) & 0xff;
        p[*read + 3] = (len >> 24) & 0xff;
        *read += 4 + (uint32_t)len;
    }
    if (len < 0 && errno != EAGAIN && errno != EWOULDBLOCK)
        return 0;
    errno = 0;
    return 1;
}

void GetNativeSystemInfo(SYSTEM_INFO *si)
{
    struct utsname u;
    memset(si, 0, sizeof *si);
    si->wProcessorArchitecture = 0xFFFF;
    if (uname(&u) == 0) {
        if (strcmp(u.machine, "x86_64") == 0)
            si->wProcessorArchitecture = 9;
        else if (u.machine[0] == 'i' && strcmp(u.machine + 2, "86") == 0)
            si->wProcessorArchitecture = 0;
        else if (strcmp(u.machine, "aarch64") == 0)
            si->wProcessorArchitecture = 12;
        else if (strncmp(u.machine, "arm", 3) == 0)
            si->wProcessorArchitecture = 5;
    }
    si->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    si->dwNumberOfProcessors = (uint32_t)sysconf(_SC_NPROCESSORS_ONLN);
}
