/* Stand-in, not part of the product: answers the Windows battery calls (setupapi, kernel32) and the
   layered-window calls (user32, gdi32) of BatteryBar.Utilities under Mono. Batteries come from the file
   named by BATTERYBAR_BATTERIES, re-read on every call (format: README). Window calls only succeed. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef struct { long designed, full, remaining, rate, flags; } battery;
typedef struct { uint32_t size; uint8_t guid[16]; uint32_t flags; uintptr_t reserved; } interface_data;

static int read_battery(int index, battery *result)
{
    const char *name = getenv("BATTERYBAR_BATTERIES");
    FILE *file = name ? fopen(name, "r") : NULL;
    char line[256];
    battery b;
    int n = 0, found = 0;
    if (!file) return 0;
    while (!found && fgets(line, sizeof line, file))
        found = sscanf(line, "%ld %ld %ld %ld %ld", &b.designed, &b.full, &b.remaining, &b.rate, &b.flags) == 5 && n++ == index;
    if (found && result) *result = b;
    fclose(file);
    return found;
}

void *SetupDiGetClassDevs() { return (void *)1; }
int SetupDiDestroyDeviceInfoList() { return 1; }

int SetupDiEnumDeviceInterfaces(void *set, void *info, const void *guid, uint32_t index, interface_data *data)
{
    if (!read_battery(index, NULL)) return 0;
    data->reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetail(void *set, interface_data *data, char *detail, uint32_t size, uint32_t *required, void *info)
{
    char path[32];
    snprintf(path, sizeof path, "battery%u", (unsigned)data->reserved);
    if (required) *required = 4 + strlen(path) + 1;
    if (!detail || size < 4 + strlen(path) + 1) return 0;
    strcpy(detail + 4, path);
    return 1;
}

void *CreateFile(const char *path, uint32_t access, uint32_t share, void *security, uint32_t creation, uint32_t attributes, void *template)
{
    int index;
    if (sscanf(path, "battery%d", &index) != 1 || !read_battery(index, NULL)) return (void *)(intptr_t)-1;
    return (void *)(intptr_t)(index + 1);
}

int CloseHandle() { return 1; }

int DeviceIoControl(void *handle, uint32_t code, void *in, uint32_t in_size, void *out, uint32_t out_size, uint32_t *returned, void *overlapped)
{
    uint32_t *o = out;
    battery b;
    if (!read_battery((int)(intptr_t)handle - 1, &b)) return 0;
    switch (code)
    {
    case 0x294040: /* IOCTL_BATTERY_QUERY_TAG */
        o[0] = (uint32_t)(intptr_t)handle;
        break;
    case 0x294044: /* IOCTL_BATTERY_QUERY_INFORMATION: BATTERY_INFORMATION */
        memset(out, 0, out_size);
        o[3] = b.designed;
        o[4] = b.full;
        break;
    case 0x29404C: /* IOCTL_BATTERY_QUERY_STATUS: BATTERY_STATUS */
        o[0] = b.flags;
        o[1] = b.remaining;
        o[2] = 0;
        o[3] = (uint32_t)(int32_t)b.rate;
        break;
    default:
        return 0;
    }
    *returned = out_size;
    return 1;
}

/* The layered-window calls: only handles and success. */
void *GetDC() { return (void *)1; }
int ReleaseDC() { return 1; }
void *CreateCompatibleDC() { return (void *)1; }
int DeleteDC() { return 1; }
void *SelectObject() { return (void *)1; }
int DeleteObject() { return 1; }
int UpdateLayeredWindow() { return 1; }
