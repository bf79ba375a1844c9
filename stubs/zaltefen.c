/* Stand-in (not hardware): zaltefen.c replaces the ZalteFen USB driver (its DeviceIoControl codes)
 * and the one Teltarex cable behind it, opened at ZALTEFEN_DEVICE_PATH (k32file.h).
 * It answers the descriptor requests, the standard and vendor control requests on EP0, and the
 * bulk endpoints: 0x01/0x82 run the JTAG command stream against the simulated chain (jtagchain.c),
 * 0x03/0x84 loop the serial line states back (DI follows DO). The measurement answers (vendor
 * request 0x01) are computed from the power state set by vendor request 0x02: off gives zero,
 * on gives the voltages and the load current below. Every request completes at once. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "k32file.h"
#include "jtagchain.h"

#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define VCC_OUT 5.0		/* volts on the output line while the power is on */
#define VCC_JTAG 3.3		/* volts on the JTAG and IO connector while the power is on */
#define VCC_IO 3.3
#define LOAD_MA 20.0		/* current drawn by the target while the power is on */

static const uint8_t dev_dscr[18] = {
	18, 1, 0x00, 0x02, 0xFF, 0, 0, 64, ZALTEFEN_VID & 0xFF, ZALTEFEN_VID >> 8,
	ZALTEFEN_PID & 0xFF, ZALTEFEN_PID >> 8, 0x00, 0x01, 1, 2, 3, 1
};

/* configuration, one interface, bulk endpoints 0x01, 0x82, 0x03, 0x84 */
static const uint8_t cfg_dscr[46] = {
	9, 2, 46, 0, 1, 1, 0, 0x80, 250,
	9, 4, 0, 0, 4, 0xFF, 0, 0, 0,
	7, 5, 0x01, 2, 64, 0, 0,  7, 5, 0x82, 2, 64, 0, 0,
	7, 5, 0x03, 2, 64, 0, 0,  7, 5, 0x84, 2, 64, 0, 0
};

static const char *strings[] = { NULL, "Teltarex", "AVR Development Cable(SIM00001)", "SIM00001" };

typedef struct fifo {
	uint8_t *buf;
	uint32_t len;
} fifo;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int power_on, power_limit, clk_on, rst_on, jtag_on, jtag_mode = 1, verify_error, lines;
static fifo jtag_in, serial_in;

static void push(fifo *q, uint8_t b)
{
	q->buf = realloc(q->buf, q->len + 1);
	q->buf[q->len++] = b;
}

static uint32_t pop(fifo *q, uint8_t *out, uint32_t len)
{
	if (len > q->len)
		len = q->len;
	memcpy(out, q->buf, len);
	memmove(q->buf, q->buf + len, q->len - len);
	q->len -= len;
	return len;
}

/* the 10-bit converter reading of v for a step of lsb, LSB dropped as the cable reports it */
static void put_raw(uint8_t *p, double v, double lsb)
{
	int raw = (int)(v / lsb + 0.5) & 0x3FE;

	p[0] = raw & 0xFF;
	p[1] = raw >> 8;
}

/* Runs the JTAG command stream of one bulk OUT transfer: pairs {cmd, data}, or in verify mode
 * groups {cmd, tdi, expected & mask, mask}. Each pair answers {TDO, cmd} on EP 0x82; TDO bits
 * enter at bit 7, so after n bits the first one is at bit 8 - n. */
static void jtag_stream(const uint8_t *p, uint32_t len)
{
	uint32_t step = jtag_mode == 2 ? 4 : 2, i;

	verify_error = 0;
	for (i = 0; i + step <= len; i += step) {
		uint8_t cmd = p[i], d = p[i + 1], tdo = 0;
		int n = (cmd & 7) + 1, b, count;

		if (cmd & 0x80) {		/* TMS bits */
			for (b = 0; b < n; b++)
				tdo = (tdo >> 1) | (jtag_clock((d >> b) & 1, 0) << 7);
		} else if (cmd & 0x20) {	/* run-test clocks, TMS high in Test-Logic-Reset */
			count = step == 4 ? (p[i + 2] << 8 | p[i + 3]) + 1 : ((cmd & 0x1F) << 8 | d) + 1;
			while (count--)
				jtag_clock((cmd & 0x40) != 0, 0);
		} else {			/* TDI bits, TMS high on the last one if 0x40 */
			for (b = 0; b < n; b++)
				tdo = (tdo >> 1) | (jtag_clock((cmd & 0x40) && b == n - 1, (d >> b) & 1) << 7);
			if (step == 4 && (tdo & p[i + 3]) != p[i + 2])
				verify_error = 1;
		}
		if (step == 2) {
			push(&jtag_in, tdo);
			push(&jtag_in, cmd);
		}
	}
}

/* One control transfer on EP0: s is the setup packet. */
static uint32_t control(const uint8_t *s, uint8_t *out, uint32_t len, uint32_t *done)
{
	uint8_t a[80] = { 0 };
	uint32_t n = 1, i;
	uint16_t value = s[2] | s[3] << 8, index = s[4] | s[5] << 8;
	const char *str = strings[s[2] & 3];

	if (s[0] == 0x80 && s[1] == 6) {	/* GET_DESCRIPTOR */
		if (s[3] == 1) {
			n = sizeof(dev_dscr);
			memcpy(a, dev_dscr, n);
		} else if (s[3] == 2) {
			n = sizeof(cfg_dscr);
			memcpy(a, cfg_dscr, n);
		} else if (s[3] == 3 && !str) {	/* language IDs: US English */
			n = 4;
			a[2] = 0x09;
			a[3] = 0x04;
		} else if (s[3] == 3) {
			n = 2 + 2 * strlen(str);
			for (i = 2; i < n; i += 2)
				a[i] = str[i / 2 - 1];
		} else
			return ERROR_GEN_FAILURE;
		if (s[3] == 3) {
			a[0] = n;
			a[1] = 3;
		}
	} else if ((s[0] & 0x60) != 0x40) {
		return ERROR_GEN_FAILURE;
	} else switch (s[1]) {
	case 0x01:		/* measure */
		n = 12;
		if (power_on) {
			put_raw(a, VCC_OUT, 2.56 / 1023 * 3);
			put_raw(a + 2, VCC_JTAG, 2.56 / 1023 * 5);
			put_raw(a + 4, VCC_IO, 2.56 / 1023 * 5);
			put_raw(a + 6, LOAD_MA, 0.125);
			put_raw(a + 8, LOAD_MA, 2.5);
		}
		a[10] = power_on;
		break;
	case 0x02:		/* OUT: power on/off or limit; IN: limit or correction factors */
		if (!(s[0] & 0x80) && (value & 0x100))
			power_limit = value & 3;
		else if (!(s[0] & 0x80))
			power_on = value & 1;
		else if (value == 0x200) {
			n = 21;
			for (i = 0; i < 5; i++)
				a[4 + 4 * i] = 0x10;	/* 1.0 in Q4.28 */
		} else
			a[0] = power_limit;
		break;
	case 0x03:
		n = 2;
		a[0] = 1;
		a[1] = jtag_on;
		break;
	case 0x04:		/* clock: on (wIndex = prescaler << 8), off (1), get (2) */
		if ((index & 0xFF) == 2)
			a[0] = clk_on;
		else {
			clk_on = (index & 0xFF) == 0;
			a[0] = 1;
		}
		break;
	case 0x05:		/* reset line: off (0), on (1), get (2) */
		if (index == 2)
			a[0] = rst_on;
		else {
			rst_on = index & 1;
			a[0] = 1;
		}
		break;
	case 16:		/* JTAG enable in mode wValue */
		jtag_on = 1;
		jtag_mode = value;
		a[0] = 1;
		break;
	case 17:
		jtag_on = 0;
		break;
	case 18:
		jtag_in.len = 0;
		break;
	case 19:		/* JTAG mode: 1 read/write, 2 verify */
		if (s[0] & 0x80)
			a[0] = jtag_mode;
		else
			jtag_mode = value;
		break;
	case 20:
		a[0] = verify_error;
		break;
	case 0x45:		/* set DO/RST, or (wIndex 1) get the lines with DI looped from DO */
		a[0] = index == 1 ? lines | (lines & 0x08 ? 0x04 : 0) : 1;
		if (index != 1)
			lines = value & 0x18;
		break;
	case 0x44: case 0x46: case 0x60: case 0x61: case 0x62: case 0x63:
		a[0] = 1;
		break;
	default:
		return ERROR_GEN_FAILURE;
	}
	if (!(s[0] & 0x80))
		n = 0;
	if (n > len)
		n = len;
	memcpy(out, a, n);
	*done = n;
	return 0;
}

/* Driver requests. 0x22002F: in = transfer block (setup packet, endpoint address at +8,
 * NtStatus at +12, USBDStatus at +16), out = the data. */
static uint32_t zf_ioctl(k32_file *f, uint32_t code, void *in, uint32_t inlen, void *out,
			 uint32_t outlen, uint32_t *done)
{
	uint8_t *blk = in, *data = out;
	uint32_t err = 0, i, status;

	pthread_mutex_lock(&lock);
	switch (code) {
	case 0x220008:		/* capabilities: none */
		memset(out, 0, 4);
		*done = 4;
		break;
	case 0x22000C:
		*done = outlen < sizeof(dev_dscr) ? outlen : sizeof(dev_dscr);
		memcpy(out, dev_dscr, *done);
		break;
	case 0x220010:
		*done = outlen < sizeof(cfg_dscr) ? outlen : sizeof(cfg_dscr);
		memcpy(out, cfg_dscr, *done);
		break;
	case 0x220024:		/* reset pipe: drop what the IN endpoint holds */
		if (*(uint8_t *)in == 0x82)
			jtag_in.len = 0;
		if (*(uint8_t *)in == 0x84)
			serial_in.len = 0;
		break;
	case 0x220028:		/* abort pipe: nothing is ever pending */
	case 0x220034:
		break;
	case 0x220030:		/* {endpoint, transfer size} */
		((uint32_t *)out)[1] = 4096;
		*done = 8;
		break;
	case 0x22002F:
		if (!blk || inlen < 20) {
			err = ERROR_INVALID_PARAMETER;
			break;
		}
		*done = outlen;
		if (blk[8] == 0)
			err = control(blk, data, outlen, done);
		else if (blk[8] == 0x01)
			jtag_stream(data, outlen);
		else if (blk[8] == 0x82)
			*done = pop(&jtag_in, data, outlen);
		else if (blk[8] == 0x03)
			for (i = 0; i < outlen; i++)
				push(&serial_in, (data[i] & ~0x04) | (data[i] & 0x08 ? 0x04 : 0));
		else if (blk[8] == 0x84)
			*done = pop(&serial_in, data, outlen);
		else
			err = ERROR_INVALID_PARAMETER;
		status = err ? 0xC0000001 : 0;		/* STATUS_UNSUCCESSFUL */
		memcpy(blk + 12, &status, 4);
		status = err ? 0xC0000004 : 0;		/* USBD_STATUS_STALL_PID */
		memcpy(blk + 16, &status, 4);
		break;
	default:
		err = ERROR_INVALID_PARAMETER;
	}
	pthread_mutex_unlock(&lock);
	return err;
}

static void zf_close(k32_file *f)
{
	free(f);
}

static const k32_ops zf_ops = { NULL, NULL, zf_ioctl, NULL, zf_close };

k32_file *zaltefen_open(const char *path)
{
	k32_file *f;

	if (strcasecmp(path, ZALTEFEN_DEVICE_PATH) || !(f = malloc(sizeof(*f))))
		return NULL;
	f->ops = &zf_ops;
	return f;
}
