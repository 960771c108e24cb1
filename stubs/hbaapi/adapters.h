/* Stand-in for the host's HBA adapters, shared by the hbaapi and dsmmgmt stand-ins: the adapters
 * are read from $SANHOST_DIR/adapters.txt, one a line, fields separated by '|':
 *   SCSI port|protocol (FC or iSCSI)|name|initiator address|initiator name|node WWN (16 hex digits)|
 *   model|model description|driver version|vendor specific id|number of ports
 * Empty lines and lines starting with '#' are skipped. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ADAPTERS 64
#define FIELD 256

typedef struct {
    unsigned int scsiPort;
    char protocol[FIELD];
    char name[FIELD];
    char address[FIELD];
    char initiatorName[FIELD];
    unsigned char nodeWWN[8];
    char model[FIELD];
    char modelDescription[FIELD];
    char driverVersion[FIELD];
    unsigned int vendorSpecificID;
    unsigned int numberOfPorts;
} Adapter;

static Adapter adapters[MAX_ADAPTERS];
static int adapterCount = -1;

/* Copies at most size-1 characters and always ends the copy with a NUL. */
static void copyField(char *dest, size_t size, const char *src)
{
    strncpy(dest, src ? src : "", size - 1);
    dest[size - 1] = '\0';
}

/* Splits line at '|' in place; returns the number of fields. */
static int splitFields(char *line, char **fields, int max)
{
    int n = 0;
    line[strcspn(line, "\r\n")] = '\0';
    while (n < max) {
        fields[n++] = line;
        line = strchr(line, '|');
        if (line == NULL)
            break;
        *line++ = '\0';
    }
    return n;
}

static void loadAdapters(void)
{
    char path[4096], line[4096];
    char *fields[11];
    const char *dir = getenv("SANHOST_DIR");
    FILE *file;

    adapterCount = 0;
    snprintf(path, sizeof path, "%s/adapters.txt", dir ? dir : ".");
    file = fopen(path, "r");
    if (file == NULL)
        return;
    while (adapterCount < MAX_ADAPTERS && fgets(line, sizeof line, file)) {
        Adapter *a = &adapters[adapterCount];
        int i;
        if (line[0] == '#' || splitFields(line, fields, 11) < 11)
            continue;
        memset(a, 0, sizeof *a);
        a->scsiPort = (unsigned int)strtoul(fields[0], NULL, 10);
        copyField(a->protocol, FIELD, fields[1]);
        copyField(a->name, FIELD, fields[2]);
        copyField(a->address, FIELD, fields[3]);
        copyField(a->initiatorName, FIELD, fields[4]);
        for (i = 0; i < 8 && strlen(fields[5]) >= (size_t)(2 * i + 2); i++) {
            char byte[3] = { fields[5][2 * i], fields[5][2 * i + 1], '\0' };
            a->nodeWWN[i] = (unsigned char)strtoul(byte, NULL, 16);
        }
        copyField(a->model, FIELD, fields[6]);
        copyField(a->modelDescription, FIELD, fields[7]);
        copyField(a->driverVersion, FIELD, fields[8]);
        a->vendorSpecificID = (unsigned int)strtoul(fields[9], NULL, 0);
        a->numberOfPorts = (unsigned int)strtoul(fields[10], NULL, 10);
        adapterCount++;
    }
    fclose(file);
}
