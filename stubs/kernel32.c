/* Stand-in (not Windows): libkernel32.so replaces the kernel32.dll functions the project imports.
 * CreateFile opens the simulated devices of k32file.h (the ZalteFen driver's Teltarex cable in
 * zaltefen.c, the COM port in comport.c); ReadFile, WriteFile and DeviceIoControl run their
 * operations, which complete before returning, and leave the result in the OVERLAPPED
 * (Internal = Win32 error code, InternalHigh = byte count) for GetOverlappedResult.
 * On failure a function sets errno to the Win32 error code (Mono's SetLastError reads errno).
 * QueryPerformanceCounter/Frequency count nanoseconds of CLOCK_MONOTONIC. */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <time.h>
#include "k32file.h"

typedef int BOOL;
typedef uint32_t DWORD;

typedef struct OVERLAPPED {
	uintptr_t Internal;
	uintptr_t InternalHigh;
	DWORD Offset;
	DWORD OffsetHigh;
	void *hEvent;
} OVERLAPPED;

typedef void (*COMPLETION_ROUTINE)(DWORD err, DWORD done, OVERLAPPED *ov);

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_TOO_MANY_OPEN_FILES 4
#define ERROR_INVALID_HANDLE 6
#define MAX_FILES 64

static pthread_mutex_t files_lock = PTHREAD_MUTEX_INITIALIZER;
static k32_file *files[MAX_FILES];	/* the open handles; a handle is its k32_file pointer */

static k32_file *lookup(void *h)
{
	k32_file *f = NULL;
	int i;

	pthread_mutex_lock(&files_lock);
	for (i = 0; i < MAX_FILES; i++)
		if (files[i] && files[i] == h)
			f = files[i];
	pthread_mutex_unlock(&files_lock);
	return f;
}

/* Stores the outcome of a finished operation and returns the BOOL of the Win32 call. */
static BOOL finish(uint32_t err, uint32_t done, DWORD *lpDone, OVERLAPPED *ov)
{
	if (lpDone)
		*lpDone = done;
	if (ov) {
		ov->Internal = err;
		ov->InternalHigh = done;
	}
	if (err) {
		errno = err;
		return 0;
	}
	return 1;
}

static void *open_path(const char *path)
{
	k32_file *f = zaltefen_open(path);
	int i;

	if (!f)
		f = comport_open(path);
	if (!f) {
		errno = ERROR_FILE_NOT_FOUND;
		return INVALID_HANDLE_VALUE;
	}
	pthread_mutex_lock(&files_lock);
	for (i = 0; i < MAX_FILES && files[i]; i++)
		;
	if (i < MAX_FILES)
		files[i] = f;
	pthread_mutex_unlock(&files_lock);
	if (i == MAX_FILES) {
		f->ops->close(f);
		errno = ERROR_TOO_MANY_OPEN_FILES;
		return INVALID_HANDLE_VALUE;
	}
	return f;
}

void *CreateFileA(const char *name, DWORD access, DWORD share, void *security, DWORD disposition,
		  DWORD flags, void *templ)
{
	return open_path(name);
}

void *CreateFileW(const uint16_t *name, DWORD access, DWORD share, void *security, DWORD disposition,
		  DWORD flags, void *templ)
{
	char path[1024];
	size_t n = 0;

	/* UTF-16 to UTF-8 (the device paths are ASCII). */
	for (; *name && n < sizeof(path) - 4; name++) {
		if (*name < 0x80) {
			path[n++] = (char)*name;
		} else if (*name < 0x800) {
			path[n++] = (char)(0xC0 | (*name >> 6));
			path[n++] = (char)(0x80 | (*name & 0x3F));
		} else {
			path[n++] = (char)(0xE0 | (*name >> 12));
			path[n++] = (char)(0x80 | ((*name >> 6) & 0x3F));
			path[n++] = (char)(0x80 | (*name & 0x3F));
		}
	}
	path[n] = 0;
	return open_path(path);
}

BOOL CloseHandle(void *h)
{
	k32_file *f = NULL;
	int i;

	pthread_mutex_lock(&files_lock);
	for (i = 0; i < MAX_FILES; i++)
		if (files[i] && files[i] == h) {
			f = files[i];
			files[i] = NULL;
		}
	pthread_mutex_unlock(&files_lock);
	if (!f) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	f->ops->close(f);
	return 1;
}

BOOL ReadFile(void *h, void *buf, DWORD len, DWORD *lpRead, OVERLAPPED *ov)
{
	k32_file *f = lookup(h);
	uint32_t done = 0, err;

	if (!f)
		return finish(ERROR_INVALID_HANDLE, 0, lpRead, ov);
	if (!f->ops->read)
		return finish(ERROR_INVALID_FUNCTION, 0, lpRead, ov);
	err = f->ops->read(f, buf, len, &done);
	return finish(err, done, lpRead, ov);
}

BOOL ReadFileEx(void *h, void *buf, DWORD len, OVERLAPPED *ov, COMPLETION_ROUTINE completion)
{
	DWORD done = 0;
	BOOL ok = ReadFile(h, buf, len, &done, ov);

	if (ok && completion)
		completion(0, done, ov);
	return ok;
}

BOOL WriteFile(void *h, const void *buf, DWORD len, DWORD *lpWritten, OVERLAPPED *ov)
{
	k32_file *f = lookup(h);
	uint32_t done = 0, err;

	if (!f)
		return finish(ERROR_INVALID_HANDLE, 0, lpWritten, ov);
	if (!f->ops->write)
		return finish(ERROR_INVALID_FUNCTION, 0, lpWritten, ov);
	err = f->ops->write(f, buf, len, &done);
	return finish(err, done, lpWritten, ov);
}

BOOL DeviceIoControl(void *h, DWORD code, void *in, DWORD inlen, void *out, DWORD outlen,
		     DWORD *lpReturned, OVERLAPPED *ov)
{
	k32_file *f = lookup(h);
	uint32_t done = 0, err;

	if (!f)
		return finish(ERROR_INVALID_HANDLE, 0, lpReturned, ov);
	if (!f->ops->ioctl)
		return finish(ERROR_INVALID_FUNCTION, 0, lpReturned, ov);
	err = f->ops->ioctl(f, code, in, inlen, out, outlen, &done);
	return finish(err, done, lpReturned, ov);
}

/* Every operation has finished when it returned, so bWait does not matter. */
BOOL GetOverlappedResult(void *h, OVERLAPPED *ov, DWORD *lpTransferred, BOOL wait)
{
	return finish((uint32_t)ov->Internal, (uint32_t)ov->InternalHigh, lpTransferred, NULL);
}

BOOL CancelIo(void *h)
{
	k32_file *f = lookup(h);

	if (!f) {
		errno = ERROR_INVALID_HANDLE;
		return 0;
	}
	if (f->ops->cancel)
		f->ops->cancel(f);
	return 1;
}

BOOL QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

BOOL QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;

	clock_gettime(CLOCK_MONOTONIC, &ts);
	*count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
	return 1;
}
