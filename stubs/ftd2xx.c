/* Stand-in (not hardware): libFTD2XX.so replaces FTDI's D2XX driver library (FTD2XX.dll) with a
 * simulated dual-channel FT2232, listed as two nodes whose serials end in A and B.
 * Only the functions the program calls. Every I/O completes at once (never pending).
 * MPSSE mode: the commands FTDI_JTAG sends clock the simulated JTAG chain (jtagchain.c).
 * Bit-bang modes: each written byte gives one read byte, with data-out (0x01) wired back to
 * data-in (0x02). */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "jtagchain.h"

typedef uint32_t DWORD;
typedef int BOOL;

#define SERIAL "FTSIM001"
#define DESCRIPTION "Simulated FT2232 "
#define INVALID_HANDLE ((void *)(intptr_t)-1)

struct chan {
    struct chan *self;
    void *driver;                   /* at handle+8: read by FTDIDevice as the driver handle */
    int open, mode, mask, low, high, loopback, tms;
    unsigned char dcb[28];
    unsigned char *rx;
    size_t rxlen, rxcap;
    DWORD lasterr, lastcount;
};

static struct chan chans[2];

/* the layout of FT_DEVICE_LIST_INFO_NODE */
struct node {
    DWORD Flags, Type, ID, LocId;
    char SerialNumber[16];
    char Description[64];
    void *ftHandle;
};

DWORD FT_CreateDeviceInfoList(DWORD *num)
{
    *num = 2;
    return 0;
}

DWORD FT_GetDeviceInfoList(struct node *dest, DWORD *num)
{
    int i;
    for (i = 0; i < 2 && i < (int)*num; i++) {
        memset(&dest[i], 0, sizeof dest[i]);
        dest[i].Flags = chans[i].open;
        dest[i].Type = 4; /* FT_DEVICE_2232C */
        dest[i].ID = 0x04036010;
        dest[i].LocId = 0x21 + i;
        strcpy(dest[i].SerialNumber, SERIAL);
        dest[i].SerialNumber[strlen(SERIAL)] = 'A' + i;
        strcpy(dest[i].Description, DESCRIPTION);
        dest[i].Description[strlen(DESCRIPTION)] = 'A' + i;
        dest[i].ftHandle = chans[i].open ? &chans[i] : NULL;
    }
    *num = i;
    return 0;
}

void *FT_W32_CreateFile(const char *name, DWORD access, DWORD share, void *sec, DWORD create,
                        DWORD flags, void *tmpl)
{
    int i = name ? (int)strlen(name) - 1 : -1;
    (void)access; (void)share; (void)sec; (void)create; (void)flags; (void)tmpl;
    if (i != (int)strlen(SERIAL) || strncmp(name, SERIAL, i) || (name[i] != 'A' && name[i] != 'B')) {
        errno = 2; /* ERROR_FILE_NOT_FOUND */
        return INVALID_HANDLE;
    }
    struct chan *c = &chans[name[i] - 'A'];
    if (c->open) {
        errno = 5; /* ERROR_ACCESS_DENIED */
        return INVALID_HANDLE;
    }
    c->self = c;
    c->driver = c;
    c->open = 1;
    c->mode = c->loopback = c->rxlen = 0;
    c->tms = 1;
    memset(c->dcb, 0, sizeof c->dcb);
    c->dcb[0] = sizeof c->dcb;               /* DCBlength */
    *(DWORD *)(c->dcb + 4) = 9600;           /* BaudRate */
    c->dcb[8] = 1;                           /* fBinary */
    c->dcb[18] = 8;                          /* ByteSize */
    return c;
}

BOOL FT_W32_CloseHandle(struct chan *c)
{
    c->open = 0;
    c->rxlen = 0;
    return 1;
}

BOOL FT_W32_GetCommState(struct chan *c, void *dcb)
{
    memcpy(dcb, c->dcb, sizeof c->dcb);
    return 1;
}

BOOL FT_W32_SetCommState(struct chan *c, const void *dcb)
{
    memcpy(c->dcb, dcb, sizeof c->dcb);
    return 1;
}

BOOL FT_W32_SetCommTimeouts(struct chan *c, const void *timeouts)
{
    (void)c; (void)timeouts;
    return 1;
}

DWORD FT_IoCtl(struct chan *c, DWORD code, unsigned char *in, DWORD insize, void *out,
               DWORD outsize, DWORD *ret, void *ovl)
{
    (void)out; (void)outsize; (void)ovl;
    if (code == 0x220178 && insize >= 2) { /* set bit mode {mask, mode} */
        c->mask = in[0];
        c->mode = in[1];
        c->rxlen = 0;
    }
    if (ret)
        *ret = 0;
    return 0;
}

static void push(struct chan *c, unsigned char b)
{
    if (c->rxlen == c->rxcap) {
        c->rxcap = c->rxcap ? 2 * c->rxcap : 4096;
        c->rx = realloc(c->rx, c->rxcap);
    }
    c->rx[c->rxlen++] = b;
}

static int clk(struct chan *c, int tdi)
{
    int tdo = jtag_clock(c->tms, tdi);
    return c->loopback ? tdi : tdo;
}

/* Runs the MPSSE commands in one write. Bits are LSB first; a partial byte read comes back in
 * the top bits, as the chip returns it. */
static void mpsse(struct chan *c, const unsigned char *p, size_t n)
{
    size_t i = 0;
    int k, len, in, r;

    while (i < n) {
        int cmd = p[i++];
        if ((cmd == 0x80 || cmd == 0x82) && i + 2 <= n) {
            if (cmd == 0x80) {
                c->low = p[i];
                c->tms = (p[i] >> 3) & 1;
            } else
                c->high = p[i];
            i += 2;
        } else if (cmd == 0x81 || cmd == 0x83) {
            push(c, cmd == 0x81 ? c->low : c->high);
        } else if (cmd == 0x84 || cmd == 0x85) {
            c->loopback = cmd == 0x84;
        } else if (cmd == 0x86 && i + 2 <= n) {
            i += 2;
        } else if ((cmd & 0xC0) == 0 && (cmd & 0x30) && (cmd & 2) && i + 1 + !!(cmd & 0x10) <= n) {
            len = p[i++] + 1;                        /* clock bits */
            in = cmd & 0x10 ? p[i++] : 0;
            for (r = 0, k = 0; k < len; k++)
                r = (r >> 1) | (clk(c, (in >> k) & 1) << 7);
            if (cmd & 0x20)
                push(c, r);
        } else if ((cmd & 0xC0) == 0 && (cmd & 0x30) && !(cmd & 2) && i + 2 <= n) {
            len = (p[i] | p[i + 1] << 8) + 1;        /* clock bytes */
            i += 2;
            while (len-- > 0 && (!(cmd & 0x10) || i < n)) {
                in = cmd & 0x10 ? p[i++] : 0;
                for (r = 0, k = 0; k < 8; k++)
                    r |= clk(c, (in >> k) & 1) << k;
                if (cmd & 0x20)
                    push(c, r);
            }
        } else if ((cmd & 0xDA) == 0x4A && i + 2 <= n) {
            len = p[i] + 1;                          /* clock TMS, TDI held at bit 7 */
            in = p[i + 1];
            i += 2;
            for (r = 0, k = 0; k < len; k++) {
                c->tms = (in >> k) & 1;
                r = (r >> 1) | (clk(c, in >> 7) << 7);
            }
            if (cmd & 0x20)
                push(c, r);
        } else if (cmd != 0x87) {
            push(c, 0xFA);                           /* bad command */
            push(c, cmd);
        }
    }
}

BOOL FT_W32_WriteFile(struct chan *c, const unsigned char *buf, DWORD n, DWORD *written, void *ovl)
{
    DWORD i;
    (void)ovl;
    if (!c->open) {
        c->lasterr = errno = 6; /* ERROR_INVALID_HANDLE */
        return 0;
    }
    if (c->mode == 2)
        mpsse(c, buf, n);
    else if (c->mode != 0)
        for (i = 0; i < n; i++)
            push(c, (buf[i] & c->mask & ~0x02) | (buf[i] & 0x01) << 1);
    *written = c->lastcount = n;
    return 1;
}

BOOL FT_W32_ReadFile(struct chan *c, unsigned char *buf, DWORD n, DWORD *nread, void *ovl)
{
    (void)ovl;
    if (!c->open) {
        c->lasterr = errno = 6;
        return 0;
    }
    if (n > c->rxlen)
        n = c->rxlen; /* the read timeout: fewer bytes than asked */
    memcpy(buf, c->rx, n);
    memmove(c->rx, c->rx + n, c->rxlen - n);
    c->rxlen -= n;
    *nread = c->lastcount = n;
    return 1;
}

DWORD FT_W32_GetLastError(struct chan *c)
{
    return c->lasterr;
}

BOOL FT_W32_GetOverlappedResult(struct chan *c, void *ovl, DWORD *n, BOOL wait)
{
    (void)ovl; (void)wait;
    *n = c->lastcount;
    return 1;
}
