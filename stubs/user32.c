/* Stand-in (not Windows): libuser32.so replaces RegisterDeviceNotification and
 * UnregisterDeviceNotification of user32.dll, which PnPMessageHandler calls. Mono's WinForms
 * windows are not Win32 windows and receive no WM_DEVICECHANGE, so a registration only hands
 * out a distinct notification handle; the simulated devices are never plugged in or out. */
#include <errno.h>
#include <stddef.h>
#include <stdint.h>

#define ERROR_INVALID_PARAMETER 87

static uintptr_t last_handle;

void *RegisterDeviceNotificationA(void *recipient, void *filter, uint32_t flags)
{
	if (!recipient || !filter) {
		errno = ERROR_INVALID_PARAMETER;
		return NULL;
	}
	return (void *)__sync_add_and_fetch(&last_handle, 1);
}

int UnregisterDeviceNotification(void *handle)
{
	if (!handle) {
		errno = ERROR_INVALID_PARAMETER;
		return 0;
	}
	return 1;
}
