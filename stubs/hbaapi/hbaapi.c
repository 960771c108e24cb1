/* Stand-in for hbaapi.dll, the HBA library the HostInfo wrapper imports: the adapters are the
 * lines of $SANHOST_DIR/adapters.txt (see adapters.h). Built as libhbaapi.so. */
#include <stdint.h>
#include "adapters.h"

#define HBA_STATUS_OK 0
#define HBA_STATUS_ERROR_INVALID_HANDLE 3
#define HBA_STATUS_ERROR_ILLEGAL_INDEX 6

/* Layout of HBAAPIWrapper.HBA_AdapterAttributes: Pack 1, fixed ANSI buffers. */
#pragma pack(push, 1)
typedef struct {
    char Manufacturer[64];
    char SerialNumber[64];
    char Model[256];
    char ModelDescription[64];
    uint8_t NodeWWN[8];
    char NodeSymbolicName[256];
    char HardwareVersion[256];
    char DriverVersion[256];
    char OptionROMVersion[256];
    char FirmwareVersion[256];
    uint32_t VendorSpecificID;
    uint32_t NumberOfPorts;
    char DriverName[256];
} HBA_AdapterAttributes;
#pragma pack(pop)

/* Reads the file on first use; HBA_RefreshInformation reads it again. */
static void ensureLoaded(void)
{
    if (adapterCount < 0)
        loadAdapters();
}

int HBA_GetNumberOfAdapters(void)
{
    ensureLoaded();
    return adapterCount;
}

uint32_t HBA_GetAdapterName(int adapterIndex, char *adapterName)
{
    ensureLoaded();
    if (adapterIndex < 0 || adapterIndex >= adapterCount)
        return HBA_STATUS_ERROR_ILLEGAL_INDEX;
    copyField(adapterName, 256, adapters[adapterIndex].name);
    return HBA_STATUS_OK;
}

/* The handle is the adapter's index plus one; 0 means no adapter of that name. */
uint32_t HBA_OpenAdapter(const char *adapterName)
{
    int i;
    ensureLoaded();
    for (i = 0; i < adapterCount; i++)
        if (strcmp(adapters[i].name, adapterName) == 0)
            return (uint32_t)i + 1;
    return 0;
}

uint32_t HBA_GetAdapterAttributes(uint32_t adapterHandle, HBA_AdapterAttributes *attributes)
{
    Adapter *a;
    ensureLoaded();
    if (adapterHandle == 0 || adapterHandle > (uint32_t)adapterCount)
        return HBA_STATUS_ERROR_INVALID_HANDLE;
    a = &adapters[adapterHandle - 1];
    memset(attributes, 0, sizeof *attributes);
    copyField(attributes->Model, sizeof attributes->Model, a->model);
    copyField(attributes->ModelDescription, sizeof attributes->ModelDescription, a->modelDescription);
    memcpy(attributes->NodeWWN, a->nodeWWN, 8);
    copyField(attributes->NodeSymbolicName, sizeof attributes->NodeSymbolicName, a->name);
    copyField(attributes->DriverVersion, sizeof attributes->DriverVersion, a->driverVersion);
    attributes->VendorSpecificID = a->vendorSpecificID;
    attributes->NumberOfPorts = a->numberOfPorts;
    return HBA_STATUS_OK;
}

void HBA_RefreshInformation(uint32_t adapterHandle)
{
    (void)adapterHandle;
    loadAdapters();
}
