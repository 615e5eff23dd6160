/* Stand-in for a real serial device's modem lines, for the meter device stand-in (meter_device.py).
 * Mono's SerialPort.Open and DtrEnable set and read the modem lines (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC),
 * which a pseudo-terminal refuses with ENOTTY. Loaded with LD_PRELOAD, this answers exactly those
 * requests with success where the real call fails that way; every other call is passed on.
 * Build: gcc -shared -fPIC -o stubs/ptyioctl.so stubs/ptyioctl.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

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
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
