/*
 * Stand-in for coredll.dll, the Windows CE system library: the entry points that the program's
 * [DllImport]s name, built as libcoredll.so (Mono finds "coredll.dll" and "coredll" under that
 * name beside the importing assembly). Each does the nearest work this machine allows.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/statvfs.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

extern char **environ;

#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_ALREADY_EXISTS 183
#define ERROR_NO_ASSOCIATION 1155

/* What GetLastError reports: set by the functions below, per thread as on the device. */
static __thread int last_error;

/* SHELLEXECUTEINFO as the caller's struct is marshalled: pointer-sized handles and strings. */
typedef struct {
	uint32_t cbSize;
	uint32_t fMask;
	void *hwnd;
	const uint16_t *lpVerb;
	const uint16_t *lpFile;
	const uint16_t *lpParameters;
	const uint16_t *lpDirectory;
	int32_t nShow;
	void *hInstApp;
	void *lpIDList;
	const uint16_t *lpClass;
	void *hkeyClass;
	uint32_t dwHotKey;
	void *hIcon;
	void *hProcess;
} SHELLEXECUTEINFO;

/* Writes the zero-terminated UTF-16 string s into out as UTF-8, cut to fit size. */
static void utf16_to_utf8(const uint16_t *s, char *out, size_t size)
{
	size_t n = 0;
	while (s && *s && n + 5 < size) {
		uint32_t c = *s++;
		if (c >= 0xD800 && c < 0xDC00 && *s >= 0xDC00 && *s < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
		if (c < 0x80) {
			out[n++] = c;
		} else if (c < 0x800) {
			out[n++] = 0xC0 | c >> 6;
			out[n++] = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			out[n++] = 0xE0 | c >> 12;
			out[n++] = 0x80 | (c >> 6 & 0x3F);
			out[n++] = 0x80 | (c & 0x3F);
		} else {
			out[n++] = 0xF0 | c >> 18;
			out[n++] = 0x80 | (c >> 12 & 0x3F);
			out[n++] = 0x80 | (c >> 6 & 0x3F);
			out[n++] = 0x80 | (c & 0x3F);
		}
	}
	out[n] = 0;
}

int GetLastError(void)
{
	return last_error;
}

/*
 * A named mutex is an exclusive lock on a file in /tmp named after it, held while the process
 * lives. A name that another handle already holds, in this process or another, gives
 * ERROR_ALREADY_EXISTS, as on the device.
 */
intptr_t CreateMutexW(void *attributes, int initialOwner, const uint16_t *name)
{
	char utf8[256], path[300];
	int fd;

	utf16_to_utf8(name, utf8, sizeof utf8);
	for (char *p = utf8; *p; p++)
		if (*p == '/')
			*p = '_';
	snprintf(path, sizeof path, "/tmp/coredll-mutex-%s", utf8);
	fd = name ? open(path, O_RDWR | O_CREAT | O_CLOEXEC, 0600) : open("/dev/null", O_RDONLY | O_CLOEXEC);
	if (fd < 0) {
		last_error = ERROR_ACCESS_DENIED;
		return 0;
	}
	last_error = (name && flock(fd, LOCK_EX | LOCK_NB) != 0) ? ERROR_ALREADY_EXISTS : 0;
	return fd;
}

/* Bits KBDI_KEYBOARD_PRESENT, _ENABLED, _ENTER_ESC and _ALPHA_NUM: a desktop has a full keyboard. */
uint32_t GetKeyboardStatus(void)
{
	return 0x0F;
}

/* Mono's windows are not Win32 windows, so no window handle has the capture here. */
void *GetCapture(void)
{
	return NULL;
}

/* No Win32 window can be brought forward here; reports failure as for an invalid handle. */
int SetForegroundWindow(void *hwnd)
{
	return 0;
}

int QueryPerformanceCounter(int64_t *count)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	*count = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
	return 1;
}

/* The counter above counts nanoseconds. */
int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000;
	return 1;
}

/* The figures of the file system that holds the path; backslashes are read as slashes. */
int GetDiskFreeSpaceEx(const char *directory, uint64_t *freeToCaller, uint64_t *total, uint64_t *totalFree)
{
	struct statvfs fs;
	char *path = strdup(directory ? directory : ".");
	int ok;

	for (char *p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	ok = statvfs(path, &fs) == 0;
	free(path);
	if (!ok) {
		last_error = errno == ENOENT ? ERROR_PATH_NOT_FOUND : ERROR_ACCESS_DENIED;
		return 0;
	}
	*freeToCaller = (uint64_t)fs.f_bavail * fs.f_frsize;
	*total = (uint64_t)fs.f_blocks * fs.f_frsize;
	*totalFree = (uint64_t)fs.f_bfree * fs.f_frsize;
	return 1;
}

/* Flag 0x40 (LMEM_ZEROINIT) zero-fills the block. */
void *LocalAlloc(int flags, int size)
{
	return (flags & 0x40) ? calloc(1, size) : malloc(size);
}

void *LocalFree(void *memory)
{
	free(memory);
	return NULL;
}

/*
 * Opens lpFile with xdg-open, the desktop's handler for files and URLs, left running on its own;
 * in a file's path, backslashes are read as slashes. Without xdg-open the file is reported on
 * stderr and the call fails with ERROR_NO_ASSOCIATION.
 */
int ShellExecuteEx(SHELLEXECUTEINFO *info)
{
	char file[4096];
	char *argv[] = { "sh", "-c", "command -v xdg-open >/dev/null || exit 1; xdg-open \"$1\" >/dev/null 2>&1 &",
		"sh", file, NULL };
	pid_t pid;
	int status = 1;

	utf16_to_utf8(info->lpFile, file, sizeof file);
	if (strstr(file, "://") == NULL)
		for (char *p = file; *p; p++)
			if (*p == '\\')
				*p = '/';
	if (posix_spawn(&pid, "/bin/sh", NULL, NULL, argv, environ) == 0 && waitpid(pid, &status, 0) < 0)
		status = 1;
	if (status != 0) {
		fprintf(stderr, "ShellExecuteEx: no xdg-open here to open %s\n", file);
		last_error = ERROR_NO_ASSOCIATION;
		return 0;
	}
	return 1;
}

/*
 * GradientFill of the GDI: under Mono the HDC from Graphics.GetHdc() is no Win32 device context,
 * so nothing is drawn and the call reports failure.
 */
int GradientFill(void *hdc, void *vertices, uint32_t nVertices, void *mesh, uint32_t nMesh, uint32_t mode)
{
	return 0;
}
