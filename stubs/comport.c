/* Stand-in (not hardware): comport.c replaces the serial port driver of the Teltarex cable's
 * COM port, COM7 (the name the start script seeds into the registry, see stubs/registry):
 * \\.\COM7 is the UART, \\.\COM7\USRT the USRT, each a port with a loopback plug, so what is
 * written comes back as received data. The serial IOCTLs store their settings and return them.
 * WAIT_ON_MASK and a read that lacks data block until they can finish, until the wait mask
 * changes, or until CancelIo, a purge abort or CloseHandle cancels them (ERROR_OPERATION_ABORTED).
 * A signal (Mono's Thread.Abort) completes them at once with what there is. Reads honour the
 * total read timeouts and the MAXDWORD "return at once" setting; the interval timeout is not
 * simulated. Received bytes beyond the receive queue size are lost (a queue overrun error). */
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <string.h>
#include <strings.h>
#include <time.h>
#include <unistd.h>
#include "k32file.h"

#define COMPORT_NAME "COM7"
#define ERROR_INVALID_FUNCTION 1
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_OPERATION_ABORTED 995
#define QUEUE_MAX 65536
#define MAX_WAITERS 8
#define MAXDWORD 0xFFFFFFFFu

#define EV_RXCHAR 0x0001
#define EV_RXFLAG 0x0002
#define EV_TXEMPTY 0x0004
#define EV_ERR 0x0080
#define SERIAL_ERROR_QUEUEOVERRUN 0x0008
#define PURGE_TXABORT 0x0001
#define PURGE_RXABORT 0x0002
#define PURGE_RXCLEAR 0x0008
#define SERIAL_DTR_STATE 0x0001
#define SERIAL_RTS_STATE 0x0002
#define MS_CTS_ON 0x0010
#define MS_DSR_ON 0x0020
#define MS_RLSD_ON 0x0080

#define IOCTL(fn) (0x001B0000u | ((fn) << 2))

typedef struct comport {
	k32_file file;
	const char *path;
	int open;
	pthread_mutex_t lock;
	uint8_t queue[QUEUE_MAX];	/* the receive queue, a ring */
	uint32_t head, count;
	uint32_t rx_size, tx_size;	/* SERIAL_QUEUE_SIZE */
	uint32_t baud, dtrrts, wait_mask, events, errors;
	uint8_t line[3];		/* SERIAL_LINE_CONTROL: StopBits, Parity, WordLength */
	uint8_t chars[6];		/* SERIAL_CHARS: Eof, Error, Break, Event, Xon, Xoff */
	uint32_t handflow[4];		/* SERIAL_HANDFLOW */
	uint32_t timeouts[5];		/* SERIAL_TIMEOUTS: ReadInterval, ReadMultiplier, ReadConstant, ... */
	unsigned cancels, mask_changes;	/* counted, so blocked requests see that they must end */
	int waiters[MAX_WAITERS];	/* write ends of the pipes of the blocked requests */
} comport;

static comport ports[2] = {
	{ .path = "\\\\.\\" COMPORT_NAME, .lock = PTHREAD_MUTEX_INITIALIZER },
	{ .path = "\\\\.\\" COMPORT_NAME "\\USRT", .lock = PTHREAD_MUTEX_INITIALIZER },
};

/* Wakes every blocked request of the port so it looks at the port again. Lock held. */
static void wake(comport *p)
{
	int i;

	for (i = 0; i < MAX_WAITERS; i++)
		if (p->waiters[i] > 0 && write(p->waiters[i], "", 1) < 0)
			;
}

/* Blocks (lock held, released meanwhile) until wake(), ms milliseconds (-1: no limit) or a
 * signal. Returns >0 when woken, 0 on time-out, <0 when a signal interrupted it. */
static int wait_change(comport *p, int ms)
{
	int fd[2], i, r;
	struct pollfd pfd;

	if (pipe(fd) < 0)
		return -1;
	for (i = 0; i < MAX_WAITERS && p->waiters[i] > 0; i++)
		;
	if (i < MAX_WAITERS)
		p->waiters[i] = fd[1];
	pthread_mutex_unlock(&p->lock);
	pfd.fd = fd[0];
	pfd.events = POLLIN;
	r = poll(&pfd, 1, ms);
	pthread_mutex_lock(&p->lock);
	if (i < MAX_WAITERS)
		p->waiters[i] = 0;
	close(fd[0]);
	close(fd[1]);
	return r;
}

static int64_t now_ms(void)
{
	struct timespec ts;

	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (int64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* Moves up to len received bytes to buf. Lock held. */
static uint32_t take(comport *p, uint8_t *buf, uint32_t len)
{
	uint32_t n = 0;

	for (; n < len && p->count; n++, p->count--) {
		buf[n] = p->queue[p->head];
		p->head = (p->head + 1) % QUEUE_MAX;
	}
	return n;
}

static uint32_t port_read(k32_file *f, void *buf, uint32_t len, uint32_t *done)
{
	comport *p = (comport *)f;
	uint32_t n = 0, err = 0, *t = p->timeouts;
	int64_t deadline = -1, left;
	int any, r = 1;
	unsigned cancels;

	pthread_mutex_lock(&p->lock);
	cancels = p->cancels;
	/* ReadInterval MAXDWORD with both totals 0: return at once with what there is; with
	 * ReadMultiplier MAXDWORD too: return as soon as there is something. */
	any = t[0] == MAXDWORD && (t[1] == MAXDWORD || (t[1] == 0 && t[2] == 0));
	if (t[1] != MAXDWORD && (t[1] || t[2]))
		deadline = now_ms() + (int64_t)t[1] * len + t[2];
	else if (t[1] == MAXDWORD && t[2] != 0 && t[2] != MAXDWORD)
		deadline = now_ms() + t[2];
	else if (any)
		deadline = now_ms();
	for (;;) {
		n += take(p, (uint8_t *)buf + n, len - n);
		if (n == len || (any && n) || r <= 0)
			break;
		if (p->cancels != cancels) {
			err = ERROR_OPERATION_ABORTED;
			break;
		}
		left = deadline - now_ms();
		if (deadline >= 0 && left <= 0)
			break;
		r = wait_change(p, deadline < 0 ? -1 : (int)left);
		if (r == 0)
			r = 1;	/* timed out: the deadline test ends the loop */
	}
	pthread_mutex_unlock(&p->lock);
	*done = n;
	return err;
}

static uint32_t port_write(k32_file *f, const void *buf, uint32_t len, uint32_t *done)
{
	comport *p = (comport *)f;
	const uint8_t *b = buf;
	uint32_t i, ev = EV_TXEMPTY;

	pthread_mutex_lock(&p->lock);
	for (i = 0; i < len; i++) {
		if (p->count >= p->rx_size) {
			p->errors |= SERIAL_ERROR_QUEUEOVERRUN;
			ev |= EV_ERR;
			break;
		}
		p->queue[(p->head + p->count++) % QUEUE_MAX] = b[i];
		ev |= EV_RXCHAR | (b[i] == p->chars[3] ? EV_RXFLAG : 0);
	}
	p->events |= ev & p->wait_mask;
	wake(p);
	pthread_mutex_unlock(&p->lock);
	*done = len;
	return 0;
}

/* WAIT_ON_MASK: the events of the mask that occurred; 0 when the mask changed or a signal
 * came. Lock held. */
static uint32_t wait_on_mask(comport *p, uint32_t *events)
{
	unsigned cancels = p->cancels, changes = p->mask_changes;

	while (!(p->events & p->wait_mask) && p->mask_changes == changes && p->cancels == cancels)
		if (wait_change(p, -1) < 0)
			break;
	*events = p->events & p->wait_mask;
	p->events = 0;
	return p->cancels == cancels ? 0 : ERROR_OPERATION_ABORTED;
}

/* Copies a setting in (SET) or out (GET) of the port. */
static uint32_t setting(void *field, uint32_t size, int set, void *in, uint32_t inlen,
			void *out, uint32_t outlen, uint32_t *done)
{
	if (set) {
		if (inlen < size)
			return ERROR_INVALID_PARAMETER;
		memcpy(field, in, size);
		return 0;
	}
	if (outlen < size)
		return ERROR_INSUFFICIENT_BUFFER;
	memcpy(out, field, size);
	*done = size;
	return 0;
}

static uint32_t port_ioctl(k32_file *f, uint32_t code, void *in, uint32_t inlen, void *out,
			   uint32_t outlen, uint32_t *done)
{
	comport *p = (comport *)f;
	uint32_t v[16], err = 0;

	memset(v, 0, sizeof(v));
	if (in && inlen)
		memcpy(v, in, inlen < sizeof(v) ? inlen : sizeof(v));
	*done = 0;
	pthread_mutex_lock(&p->lock);
	switch (code) {
	case IOCTL(1):		/* SET_BAUD_RATE */
	case IOCTL(20):		/* GET_BAUD_RATE */
		err = setting(&p->baud, 4, code == IOCTL(1), in, inlen, out, outlen, done);
		break;
	case IOCTL(2):		/* SET_QUEUE_SIZE: InSize, OutSize */
		if (inlen < 8 || !v[0] || !v[1]) {
			err = ERROR_INVALID_PARAMETER;
			break;
		}
		p->rx_size = v[0] < QUEUE_MAX ? v[0] : QUEUE_MAX;
		p->tx_size = v[1];
		break;
	case IOCTL(3):		/* SET_LINE_CONTROL */
	case IOCTL(21):		/* GET_LINE_CONTROL */
		err = setting(p->line, 3, code == IOCTL(3), in, inlen, out, outlen, done);
		break;
	case IOCTL(7):		/* SET_TIMEOUTS */
	case IOCTL(8):		/* GET_TIMEOUTS */
		err = setting(p->timeouts, 20, code == IOCTL(7), in, inlen, out, outlen, done);
		break;
	case IOCTL(23):		/* SET_CHARS */
	case IOCTL(22):		/* GET_CHARS */
		err = setting(p->chars, 6, code == IOCTL(23), in, inlen, out, outlen, done);
		break;
	case IOCTL(25):		/* SET_HANDFLOW */
	case IOCTL(24):		/* GET_HANDFLOW */
		err = setting(p->handflow, 16, code == IOCTL(25), in, inlen, out, outlen, done);
		break;
	case IOCTL(9):		/* SET_DTR */
	case IOCTL(10):		/* CLR_DTR */
		p->dtrrts = code == IOCTL(9) ? p->dtrrts | SERIAL_DTR_STATE : p->dtrrts & ~SERIAL_DTR_STATE;
		break;
	case IOCTL(12):		/* SET_RTS */
	case IOCTL(13):		/* CLR_RTS */
		p->dtrrts = code == IOCTL(12) ? p->dtrrts | SERIAL_RTS_STATE : p->dtrrts & ~SERIAL_RTS_STATE;
		break;
	case IOCTL(30):		/* GET_DTRRTS */
		err = setting(&p->dtrrts, 4, 0, in, inlen, out, outlen, done);
		break;
	case IOCTL(26):		/* GET_MODEMSTATUS: the plug wires RTS to CTS and DTR to DSR and DCD */
		v[0] = (p->dtrrts & SERIAL_RTS_STATE ? MS_CTS_ON : 0) |
		       (p->dtrrts & SERIAL_DTR_STATE ? MS_DSR_ON | MS_RLSD_ON : 0);
		err = setting(v, 4, 0, in, inlen, out, outlen, done);
		break;
	case IOCTL(17):		/* SET_WAIT_MASK: completes a pending WAIT_ON_MASK with no events */
		if (inlen < 4) {
			err = ERROR_INVALID_PARAMETER;
			break;
		}
		p->wait_mask = v[0];
		/* on the cable the loopback takes a while: bytes written before the mask was set
		 * (just after opening) still arrive after it */
		p->events = (p->count ? EV_RXCHAR : 0) & p->wait_mask;
		p->mask_changes++;
		wake(p);
		break;
	case IOCTL(18):		/* WAIT_ON_MASK */
		if (outlen < 4) {
			err = ERROR_INSUFFICIENT_BUFFER;
			break;
		}
		err = wait_on_mask(p, (uint32_t *)out);
		*done = 4;
		break;
	case IOCTL(19):		/* PURGE */
		if (v[0] & PURGE_RXCLEAR)
			p->count = 0;
		if (v[0] & (PURGE_TXABORT | PURGE_RXABORT)) {
			p->cancels++;
			wake(p);
		}
		break;
	case IOCTL(27):		/* GET_COMMSTATUS: Errors, HoldReasons, AmountInInQueue, ... */
		v[0] = p->errors;
		v[1] = 0;
		v[2] = p->count;
		v[3] = v[4] = 0;
		err = setting(v, 20, 0, in, inlen, out, outlen, done);
		if (!err)
			p->errors = 0;
		break;
	case IOCTL(29):		/* GET_PROPERTIES: SERIAL_COMMPROP */
		memset(v, 0, sizeof(v));
		v[0] = 64 | 2 << 16;	/* PacketLength, PacketVersion */
		v[1] = 1;		/* ServiceMask: SP_SERIALCOMM */
		v[3] = MAXDWORD;	/* MaxTxQueue */
		v[4] = QUEUE_MAX;	/* MaxRxQueue */
		v[5] = 0x10000000;	/* MaxBaud: BAUD_USER */
		v[6] = 1;		/* ProvSubType: PST_RS232 */
		v[11] = p->tx_size;	/* CurrentTxQueue */
		v[12] = p->rx_size;	/* CurrentRxQueue */
		err = setting(v, 64, 0, in, inlen, out, outlen, done);
		break;
	default:
		err = ERROR_INVALID_FUNCTION;
	}
	pthread_mutex_unlock(&p->lock);
	return err;
}

static void port_cancel(k32_file *f)
{
	comport *p = (comport *)f;

	pthread_mutex_lock(&p->lock);
	p->cancels++;
	wake(p);
	pthread_mutex_unlock(&p->lock);
}

static void port_close(k32_file *f)
{
	comport *p = (comport *)f;

	pthread_mutex_lock(&p->lock);
	p->open = 0;
	p->wait_mask = 0;
	p->cancels++;
	wake(p);
	pthread_mutex_unlock(&p->lock);
}

static const k32_ops comport_ops = { port_read, port_write, port_ioctl, port_cancel, port_close };

k32_file *comport_open(const char *path)
{
	static const uint32_t handflow[4] = { 0x01, 0x40, 2048, 512 };	/* DTR and RTS control */
	comport *p = NULL;
	int i;

	for (i = 0; i < 2; i++)
		if (strcasecmp(path, ports[i].path) == 0)
			p = &ports[i];
	if (!p)
		return NULL;
	pthread_mutex_lock(&p->lock);
	if (p->open) {		/* a COM port opens only once at a time */
		pthread_mutex_unlock(&p->lock);
		return NULL;
	}
	p->file.ops = &comport_ops;
	p->open = 1;
	p->head = p->count = 0;
	p->rx_size = p->tx_size = 4096;
	p->baud = 9600;
	p->dtrrts = SERIAL_DTR_STATE | SERIAL_RTS_STATE;
	p->wait_mask = p->events = p->errors = 0;
	memcpy(p->line, (uint8_t[3]){ 0, 0, 8 }, 3);
	memcpy(p->chars, (uint8_t[6]){ 0, 0, 0, 0, 0x11, 0x13 }, 6);
	memcpy(p->handflow, handflow, sizeof(handflow));
	memset(p->timeouts, 0, sizeof(p->timeouts));
	pthread_mutex_unlock(&p->lock);
	return &p->file;
}
