/* Stand-in for the Windows DLL entries that HkeyTray calls (kernel32 Beep, user32 SetForegroundWindow and the
 * powrprof power calls): the host's power and sound hardware, which this machine lacks.
 * Built once for each DLL name Mono looks up: libkernel32.so, libuser32.so, libpowrprof.so.
 * The power state it pretends is read from win32.txt in the folder $STUB_STATE (default: current folder),
 * one "key=value" a line: AcOnLine (1 on mains), Scheme (the active power scheme's GUID, default Balanced),
 * LidActionAC.<scheme GUID> and LidActionDC.<scheme GUID> (0 nothing, 1 sleep, 2 hibernate, 3 shut down).
 * Each call is recorded as a line in win32.log in the same folder. Every entry sets errno. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <stdarg.h>
#include <string.h>
#include <unistd.h>

static void state_path(char *path, size_t size, const char *file)
{
	const char *dir = getenv("STUB_STATE");
	snprintf(path, size, "%s/%s", dir && *dir ? dir : ".", file);
}


static const char *get(const char *key, const char *def, char *value, size_t size)
{
	char path[4096], line[256];
	size_t n = strlen(key);
	FILE *f;
	snprintf(value, size, "%s", def);
	state_path(path, sizeof path, "win32.txt");
	if (!(f = fopen(path, "r")))
		return value;
	while (fgets(line, sizeof line, f))
		if (!strncmp(line, key, n) && line[n] == '=') {
			line[strcspn(line, "\r\n")] = 0;
			snprintf(value, size, "%s", line + n + 1);
		}
	fclose(f);
	return value;
}

static void record(const char *format, ...)
{
	char path[4096];
	va_list args;
	FILE *f;
	state_path(path, sizeof path, "win32.log");
	if (!(f = fopen(path, "a")))
		return;
	va_start(args, format);
	vfprintf(f, format, args);
	va_end(args);
	fputc('\n', f);
	fclose(f);
}

static void guid_text(const uint8_t *g, char *text)
{
	sprintf(text, "%02x%02x%02x%02x-%02x%02x-%02x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x",
		g[3], g[2], g[1], g[0], g[5], g[4], g[7], g[6], g[8], g[9], g[10], g[11], g[12], g[13], g[14], g[15]);
}

static void parse_guid(const char *text, uint8_t *g)
{
	unsigned int d1, d2, d3, b[8];
	int i;
	memset(g, 0, 16);
	if (sscanf(text, "%8x-%4x-%4x-%2x%2x-%2x%2x%2x%2x%2x%2x", &d1, &d2, &d3,
		   &b[0], &b[1], &b[2], &b[3], &b[4], &b[5], &b[6], &b[7]) != 11)
		return;
	for (i = 0; i < 4; i++)
		g[i] = (uint8_t)(d1 >> (8 * i));
	g[4] = (uint8_t)d2; g[5] = (uint8_t)(d2 >> 8);
	g[6] = (uint8_t)d3; g[7] = (uint8_t)(d3 >> 8);
	for (i = 0; i < 8; i++)
		g[8 + i] = (uint8_t)b[i];
}

/* kernel32: a tone of freq Hz held for duration ms, synchronous as on Windows. */
int Beep(int freq, int duration)
{
	record("Beep %d %d", freq, duration);
	if (duration > 0)
		usleep((useconds_t)duration * 1000);
	errno = 0;
	return 1;
}

/* user32 */
int SetForegroundWindow(void *window)
{
	record("SetForegroundWindow");
	errno = 0;
	return 1;
}

/* powrprof: level 5 (SystemBatteryState) fills SYSTEM_BATTERY_STATE, whose first byte is AcOnLine. */
uint32_t CallNtPowerInformation(int level, void *input, uint32_t input_size, uint8_t *output, uint32_t output_size)
{
	char value[64];
	errno = 0;
	if (level != 5 || output_size < 32)
		return 0xC000000D; /* STATUS_INVALID_PARAMETER */
	memset(output, 0, output_size);
	output[0] = (uint8_t)atoi(get("AcOnLine", "1", value, sizeof value));
	record("CallNtPowerInformation AcOnLine=%d", output[0]);
	return 0;
}

/* The GUID is returned in memory that the caller frees (LocalFree on Windows, free here). */
uint32_t PowerGetActiveScheme(void *root, uint8_t **scheme)
{
	char value[64];
	*scheme = malloc(16);
	parse_guid(get("Scheme", "381b4222-f694-41f0-9685-ff5bb260df2e", value, sizeof value), *scheme);
	errno = 0;
	return 0;
}

static uint32_t read_index(const char *name, const uint8_t *scheme, uint32_t *index)
{
	char key[80], guid[40], value[64];
	guid_text(scheme, guid);
	snprintf(key, sizeof key, "%s.%s", name, guid);
	*index = (uint32_t)atoi(get(key, "0", value, sizeof value));
	record("%s %u", key, *index);
	errno = 0;
	return 0;
}

/* Only the lid-close action (subgroup SUB_BUTTONS, setting LIDACTION) is kept. */
uint32_t PowerReadACValueIndex(void *root, const uint8_t *scheme, const uint8_t *subgroup, const uint8_t *setting, uint32_t *index)
{
	return read_index("LidActionAC", scheme, index);
}

uint32_t PowerReadDCValueIndex(void *root, const uint8_t *scheme, const uint8_t *subgroup, const uint8_t *setting, uint32_t *index)
{
	return read_index("LidActionDC", scheme, index);
}
