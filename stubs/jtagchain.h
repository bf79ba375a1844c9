/* Stand-in (not hardware): the simulated JTAG chain behind both cable stand-ins.
 * IEEE 1149.1 TAP state machine; each device has an IR length, an IDCODE, BYPASS and one data
 * register. The devices are read from jtagchain.conf, found beside the loaded library. */
#ifndef JTAGCHAIN_H
#define JTAGCHAIN_H

/* One TCK cycle: returns TDO as the chain drives it before the rising edge, then clocks TMS/TDI in. */
int jtag_clock(int tms, int tdi);

#endif
