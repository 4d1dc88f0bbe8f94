/* Stand-in for the boiler device's serial line: an LD_PRELOAD shim that lets Mono's
 * System.IO.Ports.SerialPort open a pty (the socat end /dev/ttyS90). A pty has no modem lines, so
 * it refuses TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC with ENOTTY and Mono's Open() fails; here those
 * calls succeed (TIOCMGET reports DTR, RTS, CTS, DSR, CD set). Every other ioctl is passed through.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/ptyshim.so mono Galdetor.exe */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long req, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	va_start(ap, req);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	int r = real(fd, req, arg);
	if (r == -1 && (errno == ENOTTY || errno == EINVAL) &&
	    (req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC)) {
		if (req == TIOCMGET && arg)
			*(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
		return 0;
	}
	return r;
}
