/*
 * Stand-in part: LD_PRELOAD shim for the radio's pseudo-terminal cable (not project code).
 * Mono's SerialPort sets and reads the modem lines (RTS, DTR) with TIOCMBIS, TIOCMBIC, TIOCMGET
 * and TIOCMSET; a pty has no modem lines and the kernel answers ENOTTY, which makes Open throw
 * "Inappropriate ioctl for device". This lets those four requests succeed on such a device.
 * Build: gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int rc;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	rc = real_ioctl(fd, request, arg);
	if (rc == -1 && errno == ENOTTY &&
	    (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET)) {
		if (request == TIOCMGET && arg)
			*(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
		errno = 0;
		return 0;
	}
	return rc;
}
