/*
 * Stand-in for the modem lines of a serial port, for a pseudo-terminal only. Loaded with
 * LD_PRELOAD, it answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC where the terminal fails them
 * with ENOTTY, as a port with all lines low, so that Mono's SerialPort.Open() works on the stand-in
 * radio. Every other call passes on unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stddef.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*realIoctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int saved = errno;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (realIoctl == NULL)
    {
        realIoctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    result = realIoctl(fd, request, arg);
    if ((result == -1) && (errno == ENOTTY) && ((request == TIOCMGET) || (request == TIOCMSET) ||
        (request == TIOCMBIS) || (request == TIOCMBIC)))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        errno = saved;
        return 0;
    }
    return result;
}
