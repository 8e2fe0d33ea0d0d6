/* Stand-in for user32.dll: the low-level keyboard hook (kept here, one at a time) and
 * ChangeDisplaySettings (printed, nothing changes). DeliverKey is this stand-in's own export:
 * the host stand-in calls it, on Form1's UI thread, to hand one key to the kept hook as Windows
 * would. Every change of state is printed as one line on stderr. */
#include <stdio.h>
#include <stdint.h>

typedef int (*HOOKPROC)(int nCode, int wParam, void *lParam);

typedef struct {
    uint32_t vkCode, scanCode, flags, time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

/* The fields of DEVMODE up to dmDisplayFrequency, with 8-bit names (Mono marshals
 * CharSet.Auto as ANSI here). */
typedef struct {
    char dmDeviceName[32];
    short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
    short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    short dmLogPixels;
    int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
} DEVMODE;

static HOOKPROC kept;

int SetWindowsHookEx(int idHook, HOOKPROC proc, void *module, int threadId)
{
    if (idHook != 13 || proc == NULL)
        return 0;
    kept = proc;
    fprintf(stderr, "user32: keyboard hook installed\n");
    return 1;
}

int UnhookWindowsHookEx(int hook)
{
    kept = NULL;
    fprintf(stderr, "user32: keyboard hook removed\n");
    return 1;
}

int CallNextHookEx(int hook, int nCode, int wParam, void *lParam)
{
    return 0;
}

int DeliverKey(int scanCode, int flags)
{
    KBDLLHOOKSTRUCT key = { 0, (uint32_t)scanCode, (uint32_t)flags, 0, 0 };
    if (kept == NULL)
        return 0;
    return kept(0, flags & 0x80 ? 0x101 : 0x100, &key);
}

int ChangeDisplaySettings(DEVMODE *mode, int flags)
{
    fprintf(stderr, "user32: display mode %dx%d, %d bits, %d Hz\n", mode->dmPelsWidth,
            mode->dmPelsHeight, mode->dmBitsPerPel, mode->dmDisplayFrequency);
    return 0;
}
