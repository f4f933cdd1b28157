/* Stand-in for layerviewinstall.exe / layerviewinstall64.exe, the installer of the LayerVw capture
 * driver. "Installed" is the marker file beside this program that the kernel32 stand-in
 * (kernel32.c) looks for beside itself. No argument installs, -uninstall removes, -start succeeds
 * when installed. Exit code 234 means success, as LayerViewDriverInstaller reads it. */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define MARKER "LayerVw.installed"

int main(int argc, char **argv)
{
    char path[PATH_MAX];
    ssize_t n = readlink("/proc/self/exe", path, sizeof path - sizeof MARKER);
    char *slash = n > 0 ? memrchr(path, '/', (size_t)n) : NULL;
    int ok;
    if (!slash)
        return 1;
    strcpy(slash + 1, MARKER);
    if (argc < 2) {
        int fd = open(path, O_WRONLY | O_CREAT, 0644);
        ok = fd >= 0 && close(fd) == 0;
    } else if (strcmp(argv[1], "-uninstall") == 0)
        ok = unlink(path) == 0 || errno == ENOENT;
    else if (strcmp(argv[1], "-start") == 0)
        ok = access(path, F_OK) == 0;
    else {
        fprintf(stderr, "usage: %s [-uninstall | -start]\n", argv[0]);
        return 1;
    }
    if (!ok)
        perror(path);
    return ok ? 234 : 1;
}
