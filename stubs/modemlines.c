/* Stands in for the modem lines of the rotator's USB serial adapter. Mono's SerialPort.Open sets
 * DTR and RTS with the TIOCMGET and TIOCMSET ioctls, which Linux refuses on the pseudo-terminal
 * behind which the device stand-in runs. Preloaded (LD_PRELOAD), this makes just those two calls
 * succeed as no-ops where they fail with ENOTTY. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
        return 0;
    return result;
}
