/* Stand-in for setupapi.dll, the Windows device manager (a host that is not on this machine).
 * Built as libsetupapi.so, the name Mono looks up for [DllImport("setupapi.dll")].
 * The devices live in setupapi.txt in the folder $STUB_STATE (default: current folder), one a line:
 *   <class GUID> <state> <hardware ID>[;<hardware ID>...]
 * with state one of started, stopped, disabled, problem (code 10), private (a private problem),
 * absent (a device that was attached once and is not now: listed without DIGCF_PRESENT only).
 * SetupDiChangeState writes an enable (started) or disable (disabled) back to that file.
 * Every entry sets errno, which Mono's Marshal.GetLastWin32Error() reads. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_INVALID_DATA 13
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 0x103
#define ERROR_NO_SUCH_DEVINST 0xE000020B
#define DIGCF_PRESENT 0x2
#define DN_STARTED 0x8
#define DN_HAS_PROBLEM 0x400
#define DN_PRIVATE_PROBLEM 0x8000
#define CM_PROB_DISABLED 22
#define MAX_DEVICES 64

typedef struct { uint32_t cbSize; uint8_t classGuid[16]; uint32_t devInst; void *reserved; } SP_DEVINFO_DATA;
typedef struct { uint32_t cbSize, InstallFunction, StateChange, Scope, HwProfile; } SP_PROPCHANGE_PARAMS;

struct device { char guid[40], state[16], ids[512]; uint32_t change; };
struct device_set { int count; struct device devices[MAX_DEVICES]; };

/* Each SetupDiGetClassDevsW reads the list anew, as a fresh snapshot of the machine. */
static struct device_set machine;
/* The devices of the last list, as indexes into machine. */
static int listed[MAX_DEVICES], listed_count;

static void state_path(char *path, size_t size)
{
	const char *dir = getenv("STUB_STATE");
	snprintf(path, size, "%s/setupapi.txt", dir && *dir ? dir : ".");
}

static void load(void)
{
	char path[4096], line[700];
	FILE *f;
	state_path(path, sizeof path);
	machine.count = 0;
	if (!(f = fopen(path, "r")))
		return;
	while (machine.count < MAX_DEVICES && fgets(line, sizeof line, f)) {
		struct device *d = &machine.devices[machine.count];
		if (sscanf(line, "%39s %15s %511s", d->guid, d->state, d->ids) == 3)
			machine.count++;
	}
	fclose(f);
}

static void save(void)
{
	char path[4096];
	int i;
	FILE *f;
	state_path(path, sizeof path);
	if (!(f = fopen(path, "w")))
		return;
	for (i = 0; i < machine.count; i++)
		fprintf(f, "%s %s %s\n", machine.devices[i].guid, machine.devices[i].state, machine.devices[i].ids);
	fclose(f);
}

/* devInst is the device's index plus one. */
static struct device *device_of(const SP_DEVINFO_DATA *data)
{
	if (!data || data->devInst < 1 || data->devInst > (uint32_t)machine.count)
		return NULL;
	return &machine.devices[data->devInst - 1];
}

/* A GUID's text in the binary layout of System.Guid: Data1, Data2, Data3 little-endian, then 8 bytes. */
static void parse_guid(const char *text, uint8_t out[16])
{
	unsigned int d1, d2, d3, b[8];
	int i;
	memset(out, 0, 16);
	if (sscanf(text, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &d1, &d2, &d3,
		   &b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]) != 11)
		return;
	for (i = 0; i < 4; i++)
		out[i] = (uint8_t)(d1 >> (8 * i));
	out[4] = (uint8_t)d2; out[5] = (uint8_t)(d2 >> 8);
	out[6] = (uint8_t)d3; out[7] = (uint8_t)(d3 >> 8);
	for (i = 0; i < 8; i++)
		out[8 + i] = (uint8_t)b[i];
}

void *SetupDiGetClassDevsW(const void *class_guid, const void *enumerator, void *parent, uint32_t flags)
{
	int i;
	load();
	for (listed_count = i = 0; i < machine.count; i++)
		if (!(flags & DIGCF_PRESENT) || strcmp(machine.devices[i].state, "absent"))
			listed[listed_count++] = i;
	errno = 0;
	return &machine;
}

int SetupDiEnumDeviceInfo(void *set, uint32_t index, SP_DEVINFO_DATA *data)
{
	if (index >= (uint32_t)listed_count) {
		errno = ERROR_NO_MORE_ITEMS;
		return 0;
	}
	parse_guid(machine.devices[listed[index]].guid, data->classGuid);
	data->devInst = listed[index] + 1;
	errno = 0;
	return 1;
}

int SetupDiGetDeviceRegistryPropertyW(void *set, SP_DEVINFO_DATA *data, uint32_t property, uint32_t *type,
				      uint8_t *buffer, uint32_t size, uint32_t *required)
{
	struct device *d = device_of(data);
	uint32_t n, i, bytes;
	if (!d || property != 1) {
		*required = 0;
		errno = ERROR_INVALID_DATA;
		return 0;
	}
	/* REG_MULTI_SZ: the IDs as UTF-16, each ended by a null, and one more null at the end. */
	n = strlen(d->ids);
	bytes = (n + 2) * 2;
	*type = 7;
	*required = bytes;
	if (bytes > size) {
		errno = ERROR_INSUFFICIENT_BUFFER;
		return 0;
	}
	for (i = 0; i < n; i++) {
		buffer[2 * i] = d->ids[i] == ';' ? 0 : (uint8_t)d->ids[i];
		buffer[2 * i + 1] = 0;
	}
	memset(buffer + 2 * n, 0, 4);
	errno = 0;
	return 1;
}

int SetupDiSetClassInstallParams(void *set, SP_DEVINFO_DATA *data, const SP_PROPCHANGE_PARAMS *params, uint32_t size)
{
	struct device *d = device_of(data);
	if (!d) {
		errno = ERROR_INVALID_DATA;
		return 0;
	}
	d->change = params->StateChange;
	errno = 0;
	return 1;
}

int SetupDiChangeState(void *set, SP_DEVINFO_DATA *data)
{
	struct device *d = device_of(data);
	if (!d) {
		errno = ERROR_INVALID_DATA;
		return 0;
	}
	if (!strcmp(d->state, "absent")) {
		errno = (int)ERROR_NO_SUCH_DEVINST;
		return 0;
	}
	if (d->change == 1)
		strcpy(d->state, "started");
	else if (d->change == 2)
		strcpy(d->state, "disabled");
	d->change = 0;
	save();
	errno = 0;
	return 1;
}

int SetupDiDestroyDeviceInfoList(void *set)
{
	errno = 0;
	return 1;
}

int CM_Get_DevNode_Status(int32_t *status, int32_t *problem, uint32_t dev_inst, int32_t flags)
{
	struct device *d;
	SP_DEVINFO_DATA data;
	data.devInst = dev_inst;
	errno = 0;
	if (!(d = device_of(&data)) || !strcmp(d->state, "absent"))
		return 0xD; /* CR_NO_SUCH_DEVNODE */
	*status = 0;
	*problem = 0;
	if (!strcmp(d->state, "started"))
		*status = DN_STARTED;
	else if (!strcmp(d->state, "disabled")) {
		*status = DN_HAS_PROBLEM;
		*problem = CM_PROB_DISABLED;
	} else if (!strcmp(d->state, "problem")) {
		*status = DN_HAS_PROBLEM;
		*problem = 10;
	} else if (!strcmp(d->state, "private"))
		*status = DN_PRIVATE_PROBLEM;
	return 0;
}
