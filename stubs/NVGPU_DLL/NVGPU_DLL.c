/* Stand-in for NVGPU_DLL.dll, the GPU driver library (a device that is not on this machine).
 * Built as libNVGPU_DLL.so, the name Mono looks up for [DllImport("NVGPU_DLL.dll")].
 * The GPU it pretends to be lives in NVGPU_DLL.txt in the folder $STUB_STATE (default: current folder),
 * one "key=value" a line. Read: init (what InitGPU_API returns, default 0), gpus (GPU count, default 1).
 * Written back: core_offset<i>, lock<i> and lock_mem<i> (0 = unlocked) for GPU i. */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_KEYS 64
static char keys[MAX_KEYS][64], values[MAX_KEYS][64];
static int count;

static void state_path(char *path, size_t size)
{
	const char *dir = getenv("STUB_STATE");
	snprintf(path, size, "%s/NVGPU_DLL.txt", dir && *dir ? dir : ".");
}

static void load(void)
{
	char path[4096], line[160];
	FILE *f;
	count = 0;
	state_path(path, sizeof path);
	if (!(f = fopen(path, "r")))
		return;
	while (count < MAX_KEYS && fgets(line, sizeof line, f)) {
		char *eq = strchr(line, '=');
		if (!eq)
			continue;
		*eq = 0;
		line[strcspn(line, "\r\n")] = 0;
		eq[1 + strcspn(eq + 1, "\r\n")] = 0;
		snprintf(keys[count], 64, "%s", line);
		snprintf(values[count], 64, "%s", eq + 1);
		count++;
	}
	fclose(f);
}

static int get(const char *key, int def)
{
	int i;
	load();
	for (i = 0; i < count; i++)
		if (!strcmp(keys[i], key))
			return atoi(values[i]);
	return def;
}

static void set(const char *key, int index, int value)
{
	char name[64], path[4096];
	int i;
	FILE *f;
	load();
	snprintf(name, sizeof name, "%s%d", key, index);
	for (i = 0; i < count && strcmp(keys[i], name); i++)
		;
	if (i == MAX_KEYS)
		return;
	if (i == count)
		snprintf(keys[count++], 64, "%s", name);
	snprintf(values[i], 64, "%d", value);
	state_path(path, sizeof path);
	if (!(f = fopen(path, "w")))
		return;
	for (i = 0; i < count; i++)
		fprintf(f, "%s=%s\n", keys[i], values[i]);
	fclose(f);
}

int InitGPU_API(void) { errno = 0; return get("init", 0); }
int Get_GPU_TotalNumber(void) { errno = 0; return get("gpus", 1); }
int Set_CoreOC(int index, int offset) { set("core_offset", index, offset); errno = 0; return 0; }
void Lock_Frequency(int index, int freq) { set("lock", index, freq); errno = 0; }
void Lock_Frequency_MEM(int index, int freq) { set("lock_mem", index, freq); errno = 0; }
