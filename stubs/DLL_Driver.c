/* Stand-in for DLL_Driver.dll, the netbook's I/O driver, and for the hardware behind it:
 * the embedded controller (ports 0x221/0x222 address, 0x223 data) with its command register
 * 0xFF10, the CMOS (ports 0x72/0x73), the PCI config registers and the BIOS model code in
 * physical memory. Only the calls that Form1 makes are exported. Every change of state is
 * printed as one line on stderr.
 * Settings: DLL_DRIVER_MODEL, the 3-letter BIOS model code (no default: unset is an unlisted
 * machine); DLL_DRIVER_3G=1, a 3G modem is present. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

static int opened;
static unsigned char ec[65536];
static unsigned char cmos[256];
static unsigned char ec_high, ec_low, cmos_index;
static unsigned char radio = 0x01;      /* bit 0 wireless (on), bit 1 Bluetooth (off) */
static int touchpad_on = 1, touchpad_next;
static uint64_t backlight = 5 * 24 + 6;
static struct { int bus, fun, reg, dev; uint64_t value; } pci[32];
static int pci_count;

#define MEMORY_BASE 0xFED18000ULL

int Driver_InitializeWinIo(void)
{
    if (!opened)
        fprintf(stderr, "driver: opened\n");
    opened = 1;
    return 1;
}

void Driver_ShutdownWinIo(void)
{
    if (opened)
        fprintf(stderr, "driver: closed\n");
    opened = 0;
}

static void ec_write(unsigned address, unsigned char data)
{
    ec[address] = data;
    if (address == 0xFF10) {
        switch (data) {
        case 0x58: ec[0xFF12] = radio; break;
        case 0x59:
            radio = ec[0xFF12];
            fprintf(stderr, "driver: wireless %s, Bluetooth %s\n", radio & 1 ? "on" : "off", radio & 2 ? "on" : "off");
            break;
        case 0x35: ec[0xFF12] = touchpad_on ? 0x00 : 0xFE; break;
        case 0x36: touchpad_next = 1; break;
        }
    } else if (address == 0xFF12 && touchpad_next) {
        touchpad_next = 0;
        if (data == 0xA0 || data == 0xA1) {
            touchpad_on = data == 0xA0;
            fprintf(stderr, "driver: touchpad %s\n", touchpad_on ? "on" : "off");
        }
    } else if (address == 0xFF13) {
        if (ec[0xFF12] == 0xAA)
            fprintf(stderr, "driver: hot-key mode %u\n", data);
        else if (ec[0xFF12] == 0xBB)
            fprintf(stderr, "driver: display output %u\n", data);
    } else if (address != 0xFF12) {
        fprintf(stderr, "driver: controller 0x%04X = 0x%02X\n", address, data);
    }
}

int Driver_SetPortByteVal(unsigned port, unsigned char data)
{
    if (!opened)
        return 0;
    switch (port) {
    case 0x221: ec_high = data; break;
    case 0x222: ec_low = data; break;
    case 0x223: ec_write(ec_high << 8 | ec_low, data); break;
    case 0x72: cmos_index = data; break;
    case 0x73:
        cmos[cmos_index] = data;
        fprintf(stderr, "driver: CMOS 0x%02X = %u\n", cmos_index, data);
        break;
    }
    return 1;
}

unsigned char Driver_GetPortByteVal(unsigned port)
{
    if (!opened)
        return 0;
    if (port == 0x223)
        return ec[ec_high << 8 | ec_low];
    if (port == 0x73)
        return cmos[cmos_index];
    return 0;
}

static int pci_find(int bus, int fun, int reg, int dev)
{
    int i;
    for (i = 0; i < pci_count; i++)
        if (pci[i].bus == bus && pci[i].fun == fun && pci[i].reg == reg && pci[i].dev == dev)
            return i;
    return -1;
}

/* Argument order as Form1 declares it: bus, function, register, device. */
uint64_t Driver_GetPCIDevData(int bus, int fun, unsigned char reg, int dev)
{
    int i;
    if (!opened)
        return 0;
    if (bus == 0 && fun == 0 && reg == 0 && dev == 0)
        return 0x27AC8086;              /* Intel host bridge: vendor 0x8086, device 0x27AC */
    if (bus == 0 && fun == 0 && reg == 0xF4 && dev == 2)
        return backlight;
    if (bus == 0 && fun == 7 && reg == 0x10 && dev == 0x1D)
        return MEMORY_BASE;
    i = pci_find(bus, fun, reg, dev);
    return i < 0 ? 0 : pci[i].value;
}

int Driver_SetPCIDevData(int bus, int fun, unsigned char reg, int dev, uint64_t value)
{
    int i;
    if (!opened)
        return 0;
    if (bus == 0 && fun == 0 && reg == 0xF4 && dev == 2) {
        backlight = value;
        fprintf(stderr, "driver: backlight register %llu\n", (unsigned long long)value);
        return 1;
    }
    i = pci_find(bus, fun, reg, dev);
    if (i < 0 && pci_count < 32) {
        i = pci_count++;
        pci[i].bus = bus; pci[i].fun = fun; pci[i].reg = reg; pci[i].dev = dev;
    }
    if (i >= 0)
        pci[i].value = value;
    fprintf(stderr, "driver: PCI %d/%d/0x%02X/0x%02X = 0x%llX\n", bus, fun, reg, dev, (unsigned long long)value);
    return 1;
}

unsigned char Driver_GetMemoryByteVal(uint64_t address)
{
    const char *model = getenv("DLL_DRIVER_MODEL");
    const char *modem = getenv("DLL_DRIVER_3G");
    int eqa = model && (strncmp(model, "EQA", 3) == 0 || strncmp(model, "EL5", 3) == 0);
    if (!opened)
        return 0;
    if (address >= 0xFFF84010ULL && address < 0xFFF84013ULL)
        return model && strlen(model) > address - 0xFFF84010ULL ? (unsigned char)model[address - 0xFFF84010ULL] : 0;
    if (address == MEMORY_BASE + (eqa ? 0x80 : 0x78))
        return modem && strcmp(modem, "1") == 0 ? 1 : 0;
    return 0;
}
