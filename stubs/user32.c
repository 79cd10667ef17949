/*
 * Stand-in for the display functions of user32.dll: the display device and the OS behind it are
 * not rebuilt. The build compiles it into libuser32.so beside ResScale.exe, where Mono finds it
 * for DllImport("user32.dll"). It exports what Form1.cs declares, with the struct layouts of
 * Form1.cs (names are UTF-16). The displays' state is a text file named by the environment
 * variable RESSCALE_DISPLAYS (the sample is displays.txt): it is read on each call and written back
 * on each change, as Windows keeps a mode set with CDS_UPDATEREGISTRY.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DISPLAYS 8
#define MAX_MODES 64
#define NAME_CHARS 32
#define ERROR_GEN_FAILURE 31
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define DISP_CHANGE_FAILED (-1)
#define DISP_CHANGE_BADMODE (-2)
#define DISP_CHANGE_BADPARAM (-5)
#define DM_PELSWIDTH 0x00080000u
#define DM_PELSHEIGHT 0x00100000u
#define DM_POSITION 0x00000020u
#define GET_SOURCE_NAME 1
#define GET_DPI_SCALE (-3)
#define SET_DPI_SCALE (-4)
/* The one adapter that every display hangs on. */
#define ADAPTER_LOW_PART 0x1A2Bu

typedef struct { uint32_t width, height; } Mode;

typedef struct {
	char name[NAME_CHARS];
	int32_t x, y;
	Mode current;
	/* Steps relative to the recommended scale, as the DPI requests exchange them. */
	int32_t min_step, cur_step, max_step;
	Mode modes[MAX_MODES];
	int mode_count;
} Display;

typedef struct {
	uint32_t system_dpi;
	Display displays[MAX_DISPLAYS];
	int count;
} State;

typedef struct {
	uint16_t dmDeviceName[32];
	uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
	uint32_t dmFields;
	int32_t dmPositionX, dmPositionY;
	uint32_t dmDisplayOrientation, dmDisplayFixedOutput;
	int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
	uint16_t dmFormName[32];
	uint16_t dmLogPixels;
	uint32_t dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
	uint32_t dmICMMethod, dmICMIntent, dmMediaType, dmDitherType;
	uint32_t dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
} DEVMODEW;

typedef struct { uint32_t LowPart; int32_t HighPart; } LUID;

typedef struct {
	LUID adapterId;
	uint32_t id, modeInfoIdx, statusFlags;
} PATH_SOURCE_INFO;

typedef struct {
	LUID adapterId;
	uint32_t id, modeInfoIdx, outputTechnology, rotation, scaling;
	uint32_t refreshNumerator, refreshDenominator, scanLineOrdering, targetAvailable, statusFlags;
} PATH_TARGET_INFO;

typedef struct {
	PATH_SOURCE_INFO sourceInfo;
	PATH_TARGET_INFO targetInfo;
	uint32_t flags;
} PATH_INFO;

typedef struct {
	uint32_t infoType, id;
	LUID adapterId;
	union {
		uint64_t targetMode[6];
		struct { uint32_t width, height, pixelFormat; int32_t x, y; } sourceMode;
	} modeInfo;
} MODE_INFO;

typedef struct {
	int32_t type;
	uint32_t size;
	LUID adapterId;
	uint32_t id;
} DEVICE_INFO_HEADER;

_Static_assert(sizeof(DEVMODEW) == 220, "DEVMODE as Form1.cs lays it out");
_Static_assert(sizeof(PATH_INFO) == 72, "DISPLAYCONFIG_PATH_INFO as Form1.cs lays it out");
_Static_assert(sizeof(MODE_INFO) == 64, "DISPLAYCONFIG_MODE_INFO as Form1.cs lays it out");

static int load(State *state)
{
	const char *path = getenv("RESSCALE_DISPLAYS");
	FILE *file = path ? fopen(path, "r") : NULL;
	if (!file) {
		return 0;
	}

	char line[1024];
	memset(state, 0, sizeof *state);
	state->system_dpi = 96;
	while (fgets(line, sizeof line, file)) {
		Display *display = &state->displays[state->count];
		int name_at = 0;
		if (sscanf(line, "dpi %u", &state->system_dpi) == 1) {
			continue;
		}

		if (state->count < MAX_DISPLAYS
			&& sscanf(line, "display %d %d %ux%u %d %d %d %n", &display->x, &display->y, &display->current.width,
				&display->current.height, &display->min_step, &display->cur_step, &display->max_step, &name_at) == 7
			&& name_at > 0) {
			snprintf(display->name, sizeof display->name, "%.*s", (int)strcspn(line + name_at, "\r\n"), line + name_at);
			state->count++;
		} else if (state->count > 0 && strncmp(line, "modes ", 6) == 0) {
			Display *last = &state->displays[state->count - 1];
			for (char *item = strtok(line + 6, " \t\r\n"); item && last->mode_count < MAX_MODES; item = strtok(NULL, " \t\r\n")) {
				Mode *mode = &last->modes[last->mode_count];
				if (sscanf(item, "%ux%u", &mode->width, &mode->height) == 2) {
					last->mode_count++;
				}
			}
		}
	}

	fclose(file);
	return 1;
}

static int save(const State *state)
{
	FILE *file = fopen(getenv("RESSCALE_DISPLAYS"), "w");
	if (!file) {
		return 0;
	}

	fputs("# State of the display stand-in (stubs/user32.c), read on each call and written on each change.\n"
		"# dpi: what GetDpiForSystem returns (96 is 100%).\n"
		"# display: x y current-mode min-step current-step max-step device-name (steps relative to the\n"
		"# recommended scale); the modes line after it lists the modes that display supports.\n", file);
	fprintf(file, "dpi %u\n", state->system_dpi);
	for (int i = 0; i < state->count; i++) {
		const Display *display = &state->displays[i];
		fprintf(file, "display %d %d %ux%u %d %d %d %s\nmodes", display->x, display->y, display->current.width,
			display->current.height, display->min_step, display->cur_step, display->max_step, display->name);
		for (int m = 0; m < display->mode_count; m++) {
			fprintf(file, " %ux%u", display->modes[m].width, display->modes[m].height);
		}

		fputc('\n', file);
	}

	return fclose(file) == 0;
}

/* Device names are ASCII, so each UTF-16 unit maps to one byte. */
static Display *find_by_name(State *state, const uint16_t *name)
{
	for (int i = 0; i < state->count; i++) {
		const char *own = state->displays[i].name;
		int c = 0;
		while (own[c] && name[c] == (unsigned char)own[c]) {
			c++;
		}

		if (!own[c] && !name[c]) {
			return &state->displays[i];
		}
	}

	return NULL;
}

static Display *find_by_source(State *state, const DEVICE_INFO_HEADER *header)
{
	int ours = header->adapterId.LowPart == ADAPTER_LOW_PART && header->adapterId.HighPart == 0;
	return ours && header->id < (uint32_t)state->count ? &state->displays[header->id] : NULL;
}

int EnumDisplaySettingsW(const uint16_t *deviceName, int32_t modeNum, DEVMODEW *devMode)
{
	State state;
	Display *display = load(&state) && deviceName ? find_by_name(&state, deviceName) : NULL;
	if (!display || modeNum < -1 || modeNum >= display->mode_count) {
		return 0;
	}

	Mode mode = modeNum == -1 ? display->current : display->modes[modeNum];
	devMode->dmPelsWidth = mode.width;
	devMode->dmPelsHeight = mode.height;
	devMode->dmPositionX = display->x;
	devMode->dmPositionY = display->y;
	devMode->dmFields = DM_PELSWIDTH | DM_PELSHEIGHT | DM_POSITION;
	return 1;
}

int32_t ChangeDisplaySettingsExW(const uint16_t *deviceName, const DEVMODEW *devMode, void *hwnd, uint32_t flags, void *lParam)
{
	State state;
	if (!load(&state) || state.count == 0) {
		return DISP_CHANGE_FAILED;
	}

	/* No name means the primary display, the first one listed. */
	Display *display = deviceName ? find_by_name(&state, deviceName) : &state.displays[0];
	if (!display) {
		return DISP_CHANGE_BADPARAM;
	}

	Mode wanted = display->current;
	if (devMode->dmFields & DM_PELSWIDTH) {
		wanted.width = devMode->dmPelsWidth;
	}

	if (devMode->dmFields & DM_PELSHEIGHT) {
		wanted.height = devMode->dmPelsHeight;
	}

	for (int m = 0; m < display->mode_count; m++) {
		if (display->modes[m].width == wanted.width && display->modes[m].height == wanted.height) {
			display->current = wanted;
			return save(&state) ? 0 : DISP_CHANGE_FAILED;
		}
	}

	return DISP_CHANGE_BADMODE;
}

int EnumDisplaySettings(const uint16_t *, int32_t, DEVMODEW *) __attribute__((alias("EnumDisplaySettingsW")));
int32_t ChangeDisplaySettingsEx(const uint16_t *, const DEVMODEW *, void *, uint32_t, void *) __attribute__((alias("ChangeDisplaySettingsExW")));

uint32_t GetDpiForSystem(void)
{
	State state;
	return load(&state) ? state.system_dpi : 96;
}

int32_t GetDisplayConfigBufferSizes(uint32_t flags, uint32_t *numPathArrayElements, uint32_t *numModeInfoArrayElements)
{
	State state;
	if (!load(&state)) {
		return ERROR_GEN_FAILURE;
	}

	*numPathArrayElements = *numModeInfoArrayElements = (uint32_t)state.count;
	return 0;
}

/* One active path per display, each pointing at the source mode of the same index. */
int32_t QueryDisplayConfig(uint32_t flags, uint32_t *numPathArrayElements, PATH_INFO *pathInfoArray,
	uint32_t *numModeInfoArrayElements, MODE_INFO *modeInfoArray, void *currentTopologyId)
{
	State state;
	if (!load(&state)) {
		return ERROR_GEN_FAILURE;
	}

	if (*numPathArrayElements < (uint32_t)state.count || *numModeInfoArrayElements < (uint32_t)state.count) {
		return ERROR_INSUFFICIENT_BUFFER;
	}

	LUID adapter = { ADAPTER_LOW_PART, 0 };
	for (int i = 0; i < state.count; i++) {
		const Display *display = &state.displays[i];
		PATH_INFO *path = &pathInfoArray[i];
		MODE_INFO *mode = &modeInfoArray[i];
		memset(path, 0, sizeof *path);
		memset(mode, 0, sizeof *mode);
		path->sourceInfo.adapterId = path->targetInfo.adapterId = adapter;
		path->sourceInfo.id = path->targetInfo.id = (uint32_t)i;
		path->sourceInfo.modeInfoIdx = (uint32_t)i;
		path->targetInfo.modeInfoIdx = UINT32_MAX;
		path->targetInfo.targetAvailable = 1;
		path->flags = 1;
		mode->infoType = 1;
		mode->id = (uint32_t)i;
		mode->adapterId = adapter;
		mode->modeInfo.sourceMode.width = display->current.width;
		mode->modeInfo.sourceMode.height = display->current.height;
		mode->modeInfo.sourceMode.pixelFormat = 4;
		mode->modeInfo.sourceMode.x = display->x;
		mode->modeInfo.sourceMode.y = display->y;
	}

	*numPathArrayElements = *numModeInfoArrayElements = (uint32_t)state.count;
	return 0;
}

int32_t DisplayConfigGetDeviceInfo(DEVICE_INFO_HEADER *requestPacket)
{
	State state;
	if (!load(&state)) {
		return ERROR_GEN_FAILURE;
	}

	Display *display = find_by_source(&state, requestPacket);
	if (requestPacket->type == GET_SOURCE_NAME && display && requestPacket->size == sizeof *requestPacket + NAME_CHARS * 2) {
		uint16_t *name = (uint16_t *)(requestPacket + 1);
		int c = 0;
		for (; display->name[c]; c++) {
			name[c] = (unsigned char)display->name[c];
		}

		memset(name + c, 0, (NAME_CHARS - c) * 2);
		return 0;
	}

	if (requestPacket->type == GET_DPI_SCALE && display && requestPacket->size == sizeof *requestPacket + 12) {
		int32_t *steps = (int32_t *)(requestPacket + 1);
		steps[0] = display->min_step;
		steps[1] = display->cur_step;
		steps[2] = display->max_step;
		return 0;
	}

	return requestPacket->type == GET_SOURCE_NAME || requestPacket->type == GET_DPI_SCALE ? ERROR_INVALID_PARAMETER : ERROR_NOT_SUPPORTED;
}

int32_t DisplayConfigSetDeviceInfo(DEVICE_INFO_HEADER *requestPacket)
{
	State state;
	if (!load(&state)) {
		return ERROR_GEN_FAILURE;
	}

	if (requestPacket->type != SET_DPI_SCALE) {
		return ERROR_NOT_SUPPORTED;
	}

	Display *display = find_by_source(&state, requestPacket);
	int32_t step = *(int32_t *)(requestPacket + 1);
	if (!display || requestPacket->size != sizeof *requestPacket + 4 || step < display->min_step || step > display->max_step) {
		return ERROR_INVALID_PARAMETER;
	}

	display->cur_step = step;
	return save(&state) ? 0 : ERROR_GEN_FAILURE;
}
