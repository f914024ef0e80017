/* Stand-in for GPS receiver hardware: LD_PRELOAD shim that lets Mono's SerialPort
 * drive a pseudo-terminal as if it were a serial port. A pty refuses the modem-line
 * ioctls (DTR/RTS/CTS...) with ENOTTY or EINVAL; here those calls succeed and report
 * the lines as raised. Every other call goes to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long req, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r;

	va_start(ap, req);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real(fd, req, arg);
	if (r < 0 && (errno == ENOTTY || errno == EINVAL)) {
		switch (req) {
		case TIOCMGET:
			*(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
			return 0;
		case TIOCMBIS: case TIOCMBIC: case TIOCMSET:
			return 0;
		}
	}
	return r;
}
