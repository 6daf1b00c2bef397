/*
 * Stand-in for the phone's native Bluetooth LE layer that UxBluetooth.cs declares (the radio is not
 * here): a simulated radio. The devices in range come from UXBLUETOOTH_DEVICES, written as
 * "address=name=capabilities=proximity;..." (proximity 1 when the unit offers the proximity
 * service). A scan discovers them, a connection is "connecting" for a moment and then connected,
 * each connection keeps its characteristics, and every write is printed to standard error.
 * Built into lib__Internal.so, where .NET finds [DllImport("__Internal")].
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define MAX_DEVICES 32
#define MAX_CONNECTIONS 64
#define MAX_CHARACTERISTICS 16
#define MAX_VALUE 64

/* The characteristic in which a unit reports what it is (bit 1 Lyter, bit 2 LyteStrip). */
#define SERVICE_ID "E873B858-A5BA-4F85-9E7E-E762972A496E"
#define PROXIMITY_SERVICE_ID "E873B858-A5BA-4F85-9E7E-E762972A496F"
#define CAPABILITIES_ID "D4237AE9-0D0F-43AF-A441-247A3D60C322"
#define CONNECT_SECONDS 0.2

typedef struct {
    char address[64];
    char name[64];
    int capabilities;
    int proximity;
} Device;

typedef struct {
    char service[48];
    char characteristic[48];
    unsigned char value[MAX_VALUE];
    int length;
} Characteristic;

typedef struct {
    int in_use;
    int device;
    double connect_started;
    Characteristic characteristics[MAX_CHARACTERISTICS];
    int characteristic_count;
} Connection;

static Device devices[MAX_DEVICES];
static int device_count = -1;
static int discovered = 0;
static int scanning = 0;
static Connection connections[MAX_CONNECTIONS + 1];

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

static void load_devices(void)
{
    if (device_count >= 0) return;
    device_count = 0;
    const char *spec = getenv("UXBLUETOOTH_DEVICES");
    if (spec == NULL) return;
    char *copy = strdup(spec);
    char *save = NULL;
    for (char *entry = strtok_r(copy, ";", &save); entry != NULL && device_count < MAX_DEVICES; entry = strtok_r(NULL, ";", &save)) {
        char *fields[4] = { NULL, NULL, NULL, NULL };
        int n = 0;
        char *field_save = NULL;
        for (char *field = strtok_r(entry, "=", &field_save); field != NULL && n < 4; field = strtok_r(NULL, "=", &field_save)) fields[n++] = field;
        if (n < 2) continue;
        Device *d = &devices[device_count++];
        snprintf(d->address, sizeof d->address, "%s", fields[0]);
        snprintf(d->name, sizeof d->name, "%s", fields[1]);
        d->capabilities = n > 2 ? atoi(fields[2]) : 0;
        d->proximity = n > 3 && (strcmp(fields[3], "1") == 0 || strcasecmp(fields[3], "true") == 0);
    }
    free(copy);
}

static Connection *connection(int id)
{
    if (id <= 0 || id > MAX_CONNECTIONS || !connections[id].in_use) return NULL;
    return &connections[id];
}

static int is_connected(Connection *c)
{
    return now() - c->connect_started >= CONNECT_SECONDS;
}

static int connection_of_device(int index)
{
    for (int id = 1; id <= MAX_CONNECTIONS; id++) {
        if (connections[id].in_use && connections[id].device == index) return id;
    }
    return 0;
}

static Characteristic *find_characteristic(Connection *c, const char *service, const char *characteristic, int create)
{
    for (int i = 0; i < c->characteristic_count; i++) {
        Characteristic *ch = &c->characteristics[i];
        if (strcasecmp(ch->service, service) == 0 && strcasecmp(ch->characteristic, characteristic) == 0) return ch;
    }
    if (!create || c->characteristic_count >= MAX_CHARACTERISTICS) return NULL;
    Characteristic *ch = &c->characteristics[c->characteristic_count++];
    snprintf(ch->service, sizeof ch->service, "%s", service);
    snprintf(ch->characteristic, sizeof ch->characteristic, "%s", characteristic);
    ch->length = 0;
    return ch;
}

static int write_characteristic(int id, const char *service, const char *characteristic, const unsigned char *data, int length)
{
    Connection *c = connection(id);
    if (c == NULL || !is_connected(c) || length < 0 || length > MAX_VALUE) return 0;
    Characteristic *ch = find_characteristic(c, service, characteristic, 1);
    if (ch == NULL) return 0;
    memcpy(ch->value, data, length);
    ch->length = length;
    fprintf(stderr, "UxBluetooth: write %s (%s) %s =", devices[c->device].name, devices[c->device].address, characteristic);
    for (int i = 0; i < length; i++) fprintf(stderr, " %02x", data[i]);
    fprintf(stderr, "\n");
    return 1;
}

void UxBluetooth_Initialize(void) { load_devices(); }
int UxBluetooth_HasBluetoothService(void) { return 1; }
int UxBluetooth_EnableBluetooth(void) { return 1; }

void UxBluetooth_AddRequiredFeature(const char *uuid)
{
    /* Every simulated unit offers the game's service, so the scan filter passes them all. */
    (void)uuid;
}

void UxBluetooth_StartDeviceScan(void)
{
    load_devices();
    scanning = 1;
    discovered = device_count;
}

void UxBluetooth_EndDeviceScan(void) { scanning = 0; }
int UxBluetooth_IsScanning(void) { return scanning; }
int UxBluetooth_GetDeviceCount(void) { return discovered; }

char *UxBluetooth_GetDeviceName(int index)
{
    return strdup(index >= 0 && index < discovered ? devices[index].name : "");
}

char *UxBluetooth_GetDeviceAddress(int index)
{
    return strdup(index >= 0 && index < discovered ? devices[index].address : "");
}

int UxBluetooth_GetDeviceIndex(const char *address)
{
    for (int i = 0; address != NULL && i < discovered; i++) {
        if (strcasecmp(devices[i].address, address) == 0) return i;
    }
    return -1;
}

int UxBluetooth_GetDeviceServiceAvailable(int index, const char *service)
{
    if (index < 0 || index >= discovered || service == NULL) return 0;
    if (strcasecmp(service, PROXIMITY_SERVICE_ID) == 0) return devices[index].proximity;
    return strcasecmp(service, SERVICE_ID) == 0;
}

int UxBluetooth_ConnectToDevice(int index)
{
    if (index < 0 || index >= discovered) return 0;
    int existing = connection_of_device(index);
    if (existing) return existing;
    for (int id = 1; id <= MAX_CONNECTIONS; id++) {
        if (connections[id].in_use) continue;
        Connection *c = &connections[id];
        memset(c, 0, sizeof *c);
        c->in_use = 1;
        c->device = index;
        c->connect_started = now();
        Characteristic *capabilities = find_characteristic(c, SERVICE_ID, CAPABILITIES_ID, 1);
        capabilities->value[0] = devices[index].capabilities & 0xff;
        capabilities->value[1] = (devices[index].capabilities >> 8) & 0xff;
        capabilities->length = 2;
        return id;
    }
    return 0;
}

int UxBluetooth_IsConnecting(const char *address)
{
    int id = connection_of_device(UxBluetooth_GetDeviceIndex(address));
    return id && !is_connected(&connections[id]);
}

int UxBluetooth_GetConnectionIDFromAddress(const char *address)
{
    int index = UxBluetooth_GetDeviceIndex(address);
    int id = index < 0 ? 0 : connection_of_device(index);
    return id && is_connected(&connections[id]) ? id : -1;
}

int UxBluetooth_GetConnectedDeviceIndex(int id)
{
    Connection *c = connection(id);
    return c ? c->device : -1;
}

int UxBluetooth_DisconnectFromDevice(int id)
{
    Connection *c = connection(id);
    if (c == NULL) return 0;
    c->in_use = 0;
    return 1;
}

int UxBluetooth_SetCharacteristicAsByte(int id, const char *service, const char *characteristic, unsigned char value)
{
    return write_characteristic(id, service, characteristic, &value, 1);
}

int UxBluetooth_SetCharacteristicAsByteArray(int id, const char *service, const char *characteristic, const unsigned char *data, int length)
{
    return write_characteristic(id, service, characteristic, data, length);
}

int UxBluetooth_UpdateCharacteristic(int id, const char *service, const char *characteristic)
{
    Connection *c = connection(id);
    return c != NULL && is_connected(c) && find_characteristic(c, service, characteristic, 0) != NULL;
}

short UxBluetooth_GetCharacteristicAsShort(int id, const char *service, const char *characteristic)
{
    Connection *c = connection(id);
    Characteristic *ch = c ? find_characteristic(c, service, characteristic, 0) : NULL;
    if (ch == NULL || ch->length == 0) return 0;
    return (short)(ch->value[0] | (ch->length > 1 ? ch->value[1] << 8 : 0));
}
