/* Stand-in for dsmmgmt.dll, the multipath driver's management library: the initiator of a SCSI
 * port is the adapter of $SANHOST_DIR/adapters.txt (see adapters.h) on that port with the asked
 * protocol, read anew on each call; an unknown port gives empty strings. Built as libdsmmgmt.so. */
#include <strings.h>
#include "adapters.h"

static void getInitiator(const char *protocol, unsigned int scsiPort, char *address, int sizeAddress,
                         char *name, int sizeName)
{
    int i;
    loadAdapters();
    copyField(address, (size_t)sizeAddress, "");
    copyField(name, (size_t)sizeName, "");
    for (i = 0; i < adapterCount; i++) {
        if (adapters[i].scsiPort == scsiPort && strcasecmp(adapters[i].protocol, protocol) == 0) {
            copyField(address, (size_t)sizeAddress, adapters[i].address);
            copyField(name, (size_t)sizeName, adapters[i].initiatorName);
            return;
        }
    }
}

void GetFcAdapterInfoEx(unsigned int scsiPort, unsigned int scsiTarget, unsigned int scsiBus,
                        char *hbaWWN, int sizeWWN, char *hbaName, int sizeName)
{
    (void)scsiTarget;
    (void)scsiBus;
    getInitiator("FC", scsiPort, hbaWWN, sizeWWN, hbaName, sizeName);
}

void GetISCSIAdapterInfoEx(unsigned int scsiPort, unsigned int scsiTarget, unsigned int scsiBus,
                           char *initiatorAddress, int sizeAddress, char *initiatorName, int sizeName)
{
    (void)scsiTarget;
    (void)scsiBus;
    getInitiator("iSCSI", scsiPort, initiatorAddress, sizeAddress, initiatorName, sizeName);
}
