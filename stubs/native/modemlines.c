/*
 * Stand-in for a serial port's modem lines, given to the task service with LD_PRELOAD when the
 * pin pad is the stand-in on a pseudo-terminal (stubs/pinpad.py). Mono's SerialPort sets DTR and
 * RTS through TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC, which a pseudo-terminal refuses with ENOTTY;
 * for a terminal that refuses them, those four keep the lines in memory. Mono waits for a byte
 * with poll and starts the whole read timeout again when a signal interrupts it, and its
 * collector signals every thread each few seconds, so a read from the pad never timed out: a
 * poll on one terminal keeps its deadline across such signals. Every other call is passed on
 * unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <time.h>
#include <unistd.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    int result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && isatty(fd))
    {
        switch (request)
        {
        case TIOCMGET: *(int *)arg = lines; return 0;
        case TIOCMSET: lines = *(int *)arg; return 0;
        case TIOCMBIS: lines |= *(int *)arg; return 0;
        case TIOCMBIC: lines &= ~*(int *)arg; return 0;
        }
        errno = ENOTTY;
    }
    return result;
}

int poll(struct pollfd *fds, nfds_t nfds, int timeout)
{
    static int (*real_poll)(struct pollfd *, nfds_t, int);
    if (!real_poll)
        real_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
    if (nfds != 1 || timeout <= 0 || !isatty(fds[0].fd))
        return real_poll(fds, nfds, timeout);

    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    long long deadline = now.tv_sec * 1000LL + now.tv_nsec / 1000000 + timeout;
    for (;;)
    {
        int result = real_poll(fds, nfds, timeout);
        if (result != -1 || errno != EINTR)
            return result;
        clock_gettime(CLOCK_MONOTONIC, &now);
        timeout = (int)(deadline - (now.tv_sec * 1000LL + now.tv_nsec / 1000000));
        if (timeout <= 0)
        {
            fds[0].revents = 0;
            return 0;
        }
    }
}
