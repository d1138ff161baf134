/* Stand-in for Windows' user32.dll: there are no windows here, so a sent message is printed. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

static char names[16][64];
static unsigned count;

unsigned RegisterWindowMessage(const char *name)
{
	unsigned i = 0;
	while (i < count && strcmp(names[i], name) != 0)
		i++;
	if (i == count)
	{
		if (count == 16)
			return 0;
		snprintf(names[count++], sizeof names[0], "%s", name);
	}
	return 0xC000 + i;
}

intptr_t SendMessageTimeout(intptr_t hWnd, unsigned Msg, uintptr_t wParam, intptr_t lParam, unsigned fuFlags, unsigned uTimeout, uintptr_t *lpdwResult)
{
	const char *name = Msg - 0xC000 < count ? names[Msg - 0xC000] : "?";
	printf("SendMessageTimeout: message %s (0x%X), wParam %lu, lParam %ld, window 0x%lX, flags 0x%X, timeout %u ms\n",
		name, Msg, (unsigned long)wParam, (long)lParam, (unsigned long)hWnd, fuFlags, uTimeout);
	fflush(stdout);
	*lpdwResult = 0;
	return 1;
}
