/* Stand-in for winmm.dll's mixer: one mixer with one speaker destination line that has a
 * volume control (0..65535) and a mute control, held in memory. Only the calls that
 * XPVolumeControl makes are exported. Every change is printed as one line on stderr. */
#include <stdio.h>
#include <string.h>
#include <stdint.h>

#define MIXERLINE_COMPONENTTYPE_DST_SPEAKERS 4
#define MIXERCONTROL_CONTROLTYPE_VOLUME 0x50030001u
#define MIXERCONTROL_CONTROLTYPE_MUTE 0x20010002u
#define MIXERR_INVALLINE 1024
#define MIXERR_INVALCONTROL 1025
#define VOLUME_ID 1
#define MUTE_ID 2

typedef struct {                 /* the leading fields of MIXERLINE */
    uint32_t cbStruct, dwDestination, dwSource, dwLineID, fdwLine;
    uintptr_t dwUser;
    uint32_t dwComponentType, cChannels, cConnections, cControls;
} MIXERLINE;

typedef struct {
    uint32_t cbStruct, dwLineID, dwControlType, cControls, cbmxctrl;
    void *pamxctrl;
} MIXERLINECONTROLS;

typedef struct {                 /* the leading fields of MIXERCONTROL */
    uint32_t cbStruct, dwControlID, dwControlType, fdwControl, cMultipleItems;
    char szShortName[16], szName[64];
    int32_t lMinimum, lMaximum;
} MIXERCONTROL;

typedef struct {
    uint32_t cbStruct, dwControlID, cChannels;
    void *hwndOwner;
    uint32_t cbDetails;
    int32_t *paDetails;
} MIXERCONTROLDETAILS;

static int32_t volume = 32768, mute;

int mixerOpen(void **mixer, unsigned id, uintptr_t callback, uintptr_t instance, unsigned flags)
{
    *mixer = (void *)1;
    return 0;
}

int mixerClose(void *mixer)
{
    return 0;
}

int mixerGetLineInfo(void *mixer, MIXERLINE *line, unsigned flags)
{
    if (line->dwComponentType != MIXERLINE_COMPONENTTYPE_DST_SPEAKERS)
        return MIXERR_INVALLINE;
    line->dwLineID = 0;
    line->cChannels = 2;
    line->cControls = 2;
    return 0;
}

int mixerGetLineControls(void *mixer, MIXERLINECONTROLS *controls, unsigned flags)
{
    MIXERCONTROL *control = controls->pamxctrl;
    uint32_t type = controls->dwControlType;
    if (type != MIXERCONTROL_CONTROLTYPE_VOLUME && type != MIXERCONTROL_CONTROLTYPE_MUTE)
        return MIXERR_INVALCONTROL;
    memset(control, 0, controls->cbmxctrl);
    control->cbStruct = controls->cbmxctrl;
    control->dwControlType = type;
    control->dwControlID = type == MIXERCONTROL_CONTROLTYPE_VOLUME ? VOLUME_ID : MUTE_ID;
    control->lMaximum = type == MIXERCONTROL_CONTROLTYPE_VOLUME ? 65535 : 1;
    return 0;
}

int mixerGetControlDetails(void *mixer, MIXERCONTROLDETAILS *details, unsigned flags)
{
    if (details->dwControlID != VOLUME_ID && details->dwControlID != MUTE_ID)
        return MIXERR_INVALCONTROL;
    *details->paDetails = details->dwControlID == VOLUME_ID ? volume : mute;
    return 0;
}

int mixerSetControlDetails(void *mixer, MIXERCONTROLDETAILS *details, unsigned flags)
{
    if (details->dwControlID == VOLUME_ID) {
        volume = *details->paDetails;
        fprintf(stderr, "winmm: volume %d\n", volume);
    } else if (details->dwControlID == MUTE_ID) {
        mute = *details->paDetails;
        fprintf(stderr, "winmm: mute %d\n", mute);
    } else {
        return MIXERR_INVALCONTROL;
    }
    return 0;
}
