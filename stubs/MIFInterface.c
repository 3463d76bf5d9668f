/*
 * Stands in for MIFInterface.dll, the native reader of MIF image files (MifWrapper's P/Invoke).
 * No replacement can read that format, and its registration check stays in force: mfInit refuses,
 * loading gives no handle and every other export answers failure (0, -1 or NULL), so opening a
 * .mif ends in the program's own error path. Built by PowerRIP/PowerRIP.csproj with gcc into
 * libMIFInterface.so beside the exe, where Mono looks for "MIFInterface.dll". Exports the program
 * only declares and never calls are left out: Mono binds a P/Invoke at its first call.
 */
#include <stddef.h>

int mfInit(int nAppID, unsigned int idLang) { return 0; }
int mfLoadMIF(const char *a, const char *b) { return -1; }
int mfLoadMIF2(const char *tempPath, const char *path, int loadDataType) { return -1; }
int mfRemoveMIF(int handle) { return 0; }

const char *mfGetColorwayName(int handle) { return NULL; }
int mfGetColorwayCount(int handle) { return 0; }
int mfSetActiveColorway(int handle, int index) { return 0; }

int mfGetWidth(int handle) { return 0; }
int mfGetHeight(int handle) { return 0; }
int mfGetDPI(int handle) { return 0; }

int mfGetChannelCount(int handle) { return 0; }
unsigned int mfGetBackgroundColor(int handle) { return 0; }
unsigned int mfGetChannelColorRGB(int handle, int channel) { return 0; }
const char *mfGetChannelName(int handle, int channel) { return NULL; }
int mfGetChannelOpacity(int handle, int channel) { return -1; }
int mfGetChannelPress(int handle, int channel) { return -1; }
const char *mfGetChannelTramSet(int handle, int channel) { return NULL; }
int mfIsSimulationEnable(int handle) { return 0; }

int mfReadRGBLine(int handle, int line, unsigned char *buffer) { return 0; }
int mfReadRGBRegion(int handle, unsigned char *buffer, int dx, int dy, int dwidth, int dheight,
	int sx, int sy, int swidth, int sheight, int bRepeat, int bIs24Bit) { return 0; }
int mfSavePreview(int handle, const char *path) { return 0; }

int mfGetRepeatDirection(int handle) { return 0; }
int mfGetRepeatOffset(int handle) { return 0; }
