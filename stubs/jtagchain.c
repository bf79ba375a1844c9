/* Stand-in (not hardware): the simulated JTAG chain behind both cable stand-ins (libFTD2XX.so and
 * libkernel32.so), replacing the boards on a real cable's JTAG connector.
 * IEEE 1149.1 TAP state machine; each device has an IR, an IDCODE, BYPASS and one data register.
 * The devices are read once from jtagchain.conf, found beside the loaded library (see that file).
 * Chain order: TDI -> first device of the file -> ... -> last device -> TDO. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "jtagchain.h"

enum { TLR, RTI, SELDR, CAPDR, SHDR, EX1DR, PAUSEDR, EX2DR, UPDDR,
       SELIR, CAPIR, SHIR, EX1IR, PAUSEIR, EX2IR, UPDIR };

/* next state for TMS=0 and TMS=1 */
static const int next_state[16][2] = {
    {RTI, TLR}, {RTI, SELDR}, {CAPDR, SELIR}, {SHDR, EX1DR}, {SHDR, EX1DR}, {PAUSEDR, UPDDR},
    {PAUSEDR, EX2DR}, {SHDR, UPDDR}, {RTI, SELDR}, {CAPIR, TLR}, {SHIR, EX1IR}, {SHIR, EX1IR},
    {PAUSEIR, UPDIR}, {PAUSEIR, EX2IR}, {SHIR, UPDIR}, {RTI, SELDR}
};

#define MAXDEV 16

struct device {
    int irlen, drlen;
    unsigned int idcode, idcmd, ir;
    unsigned char *irsh, *drsh, *data; /* one bit a byte, index 0 nearest TDO */
    int shlen;                         /* length of the selected DR */
};

static struct device chain[MAXDEV];
static int ndev;
static int state = TLR;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void load(void)
{
    Dl_info info;
    char path[4096], line[256], name[64];
    FILE *f;

    if (!dladdr((void *)jtag_clock, &info) || !info.dli_fname)
        return;
    snprintf(path, sizeof path, "%s", info.dli_fname);
    char *slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, sizeof path - (slash ? slash + 1 - path : 0), "jtagchain.conf");
    if (!(f = fopen(path, "r")))
        return;
    while (fgets(line, sizeof line, f) && ndev < MAXDEV) {
        struct device *d = &chain[ndev];
        if (line[0] == '#' || sscanf(line, "%63s %i %i %i %i", name, &d->irlen, &d->idcode,
                                     &d->idcmd, &d->drlen) != 5 || d->irlen < 2 || d->drlen < 1)
            continue;
        int max = d->drlen > 32 ? d->drlen : 32;
        d->irsh = calloc(d->irlen, 1);
        d->drsh = calloc(max, 1);
        d->data = calloc(d->drlen, 1);
        d->ir = d->idcmd;
        d->shlen = 32;
        ndev++;
    }
    fclose(f);
}

static int is_bypass(struct device *d) { return d->ir == (1u << d->irlen) - 1; }

/* shift one bit into reg (length n) at the TDI end, return the bit that leaves at the TDO end */
static int shift(unsigned char *reg, int n, int in)
{
    int out = reg[0];
    memmove(reg, reg + 1, n - 1);
    reg[n - 1] = in;
    return out;
}

int jtag_clock(int tms, int tdi)
{
    int i, tdo = 1;

    pthread_once(&once, load);
    pthread_mutex_lock(&lock);
    if (state == SHDR || state == SHIR) {
        /* TDO is the last device's LSB, driven since the previous falling edge */
        if (ndev > 0) {
            struct device *d = &chain[ndev - 1];
            tdo = state == SHIR ? d->irsh[0] : d->drsh[0];
        } else
            tdo = tdi;
        int bit = tdi & 1;
        for (i = 0; i < ndev; i++) {
            struct device *d = &chain[i];
            bit = state == SHIR ? shift(d->irsh, d->irlen, bit) : shift(d->drsh, d->shlen, bit);
        }
    }
    for (i = 0; i < ndev; i++) {
        struct device *d = &chain[i];
        int k;
        switch (state) {
        case CAPIR: /* IR capture pattern ...01 */
            memset(d->irsh, 0, d->irlen);
            d->irsh[0] = 1;
            break;
        case CAPDR:
            if (is_bypass(d)) {
                d->shlen = 1;
                d->drsh[0] = 0;
            } else if (d->ir == d->idcmd) {
                d->shlen = 32;
                for (k = 0; k < 32; k++)
                    d->drsh[k] = (d->idcode >> k) & 1;
            } else {
                d->shlen = d->drlen;
                memcpy(d->drsh, d->data, d->drlen);
            }
            break;
        case UPDIR:
            for (d->ir = 0, k = 0; k < d->irlen; k++)
                d->ir |= (unsigned int)d->irsh[k] << k;
            break;
        case UPDDR:
            if (!is_bypass(d) && d->ir != d->idcmd)
                memcpy(d->data, d->drsh, d->drlen);
            break;
        }
    }
    state = next_state[state][tms & 1];
    if (state == TLR)
        for (i = 0; i < ndev; i++)
            chain[i].ir = chain[i].idcmd;
    pthread_mutex_unlock(&lock);
    return tdo;
}
