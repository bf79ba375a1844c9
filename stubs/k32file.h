/* Stand-in (not Windows): the handle table of the kernel32 stand-in, libkernel32.so.
 * Every simulated device that CreateFile can open is a k32_file with its own operations.
 * Each operation completes before it returns (a request that Windows would leave pending
 * blocks until it can finish or is cancelled) and returns a Win32 error code, 0 for success. */
#ifndef K32FILE_H
#define K32FILE_H
#include <stdint.h>

typedef struct k32_file k32_file;

typedef struct k32_ops {
	uint32_t (*read)(k32_file *f, void *buf, uint32_t len, uint32_t *done);
	uint32_t (*write)(k32_file *f, const void *buf, uint32_t len, uint32_t *done);
	uint32_t (*ioctl)(k32_file *f, uint32_t code, void *in, uint32_t inlen,
			  void *out, uint32_t outlen, uint32_t *done);
	void (*cancel)(k32_file *f);
	void (*close)(k32_file *f);
} k32_ops;

struct k32_file {
	const k32_ops *ops;
};

/* The interface path (symbolic link) of the simulated Teltarex cable, as SetupDi* (setupapi.c)
 * lists it for interface GUID {5EC78E73-AFDC-465F-B4EC-301E00C42EE8} and CreateFile opens it.
 * Interface 0 (mi_00) of a composite device whose instance ends in 0000; TeltarexCable turns
 * both into ...1 to find the registry key of its COM port (interface 1). The device
 * descriptor reports ZALTEFEN_VID/ZALTEFEN_PID. */
#define ZALTEFEN_VID 0x1209
#define ZALTEFEN_PID 0x7E11
#define ZALTEFEN_DEVICE_PATH "\\\\?\\usb#vid_1209&pid_7e11&mi_00#7&1c2d3e4f&0&0000#{5ec78e73-afdc-465f-b4ec-301e00c42ee8}"

/* Each returns NULL when the path is not its device. */
k32_file *zaltefen_open(const char *path);	/* zaltefen.c: the simulated Teltarex cable */
k32_file *comport_open(const char *path);	/* comport.c: the simulated COM port */

#endif
