/* Stands in for the modem lines (DTR, RTS, CTS, DSR, CD) of a real serial device on a
 * pseudo-terminal. Preloaded (LD_PRELOAD) into Mono, whose SerialPort sets DTR and RTS with
 * TIOCMGET/TIOCMSET when it opens a port: a pty refuses those requests (ENOTTY), so the open
 * fails. Here TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on a pty succeed against a line state kept per
 * pty (the far side reports CTS, DSR and CD, as an attached device would); every other request,
 * and every request on anything but a pty, goes to the real ioctl.
 * Build: gcc -shared -fPIC -O2 -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

/* Linux pty majors: 128-135 masters, 136-143 slaves (Unix98). */
#define PTY_MAJOR_FIRST 128
#define PTY_MAJOR_LAST 143
#define PTY_LINES_MAX 4096

static int lines[PTY_LINES_MAX];
static unsigned char lines_set[PTY_LINES_MAX];

static int (*real_ioctl)(int, unsigned long, ...);

/* The pty's slot in lines, or -1 when fd is not a pty. */
static int pty_slot(int fd)
{
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return -1;
    if (major(st.st_rdev) < PTY_MAJOR_FIRST || major(st.st_rdev) > PTY_MAJOR_LAST)
        return -1;
    return (int)(minor(st.st_rdev) % PTY_LINES_MAX);
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list args;
    void *arg;
    int slot, saved_errno, result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == 0 || (request != TIOCMGET && request != TIOCMSET && request != TIOCMBIS && request != TIOCMBIC))
        return result;

    saved_errno = errno;
    slot = pty_slot(fd);
    if (slot < 0 || arg == NULL)
    {
        errno = saved_errno;
        return result;
    }

    if (!lines_set[slot])
    {
        lines[slot] = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        lines_set[slot] = 1;
    }
    switch (request)
    {
    case TIOCMGET:
        *(int *)arg = lines[slot];
        break;
    case TIOCMSET:
        lines[slot] = *(const int *)arg;
        break;
    case TIOCMBIS:
        lines[slot] |= *(const int *)arg;
        break;
    case TIOCMBIC:
        lines[slot] &= ~*(const int *)arg;
        break;
    }
    return 0;
}
