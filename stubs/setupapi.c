/* Stand-in (not Windows): libsetupapi.so replaces the SetupDi* functions of setupapi.dll that
 * Utils.PnPMessage.SymbolicLink calls. The device information set of the ZalteFen interface GUID
 * {5EC78E73-AFDC-465F-B4EC-301E00C42EE8} holds the one simulated Teltarex cable, whose path is
 * ZALTEFEN_DEVICE_PATH (k32file.h); the sets of other interface classes are empty.
 * On failure a function sets errno to the Win32 error code (Mono's SetLastError reads errno). */
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "k32file.h"

typedef uint32_t DWORD;

typedef struct SP_DEVICE_INTERFACE_DATA {
	DWORD cbSize;
	uint8_t InterfaceClassGuid[16];
	DWORD Flags;
	uintptr_t Reserved;
} SP_DEVICE_INTERFACE_DATA;

typedef struct device_set {
	uint8_t guid[16];
	int count;
} device_set;

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define SPINT_ACTIVE 1

/* {5EC78E73-AFDC-465F-B4EC-301E00C42EE8} in memory order (as Guid.ToByteArray). */
static const uint8_t zaltefen_guid[16] = {
	0x73, 0x8E, 0xC7, 0x5E, 0xDC, 0xAF, 0x5F, 0x46,
	0xB4, 0xEC, 0x30, 0x1E, 0x00, 0xC4, 0x2E, 0xE8
};

void *SetupDiGetClassDevsA(const uint8_t *guid, const char *enumerator, void *parent, DWORD flags)
{
	device_set *set = calloc(1, sizeof(*set));

	if (!set) {
		errno = ERROR_NOT_ENOUGH_MEMORY;
		return INVALID_HANDLE_VALUE;
	}
	if (guid) {
		memcpy(set->guid, guid, 16);
		set->count = memcmp(guid, zaltefen_guid, 16) == 0;
	}
	return set;
}

int SetupDiEnumDeviceInterfaces(device_set *set, void *devinfo, const uint8_t *guid, DWORD index,
				SP_DEVICE_INTERFACE_DATA *data)
{
	if (index >= (DWORD)set->count) {
		errno = ERROR_NO_MORE_ITEMS;
		return 0;
	}
	memcpy(data->InterfaceClassGuid, set->guid, 16);
	data->Flags = SPINT_ACTIVE;
	data->Reserved = index + 1;
	return 1;
}

/* SP_DEVICE_INTERFACE_DETAIL_DATA_A: DWORD cbSize, then the path at offset 4. */
int SetupDiGetDeviceInterfaceDetailA(device_set *set, SP_DEVICE_INTERFACE_DATA *data, void *detail,
				     DWORD size, DWORD *required, void *devinfo)
{
	DWORD n = 4 + sizeof(ZALTEFEN_DEVICE_PATH);

	if (required)
		*required = n;
	if (!detail || size < n) {
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	memcpy((char *)detail + 4, ZALTEFEN_DEVICE_PATH, sizeof(ZALTEFEN_DEVICE_PATH));
	return 1;
}

int SetupDiDestroyDeviceInfoList(device_set *set)
{
	free(set);
	return 1;
}
