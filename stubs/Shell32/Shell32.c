/* Stand-in for the Windows shell's SHEmptyRecycleBin, built as libShell32.so beside the client's exe
 * (Mono loads it for "Shell32.dll"). It empties this desktop's trash, the freedesktop Trash folder
 * under $XDG_DATA_HOME or ~/.local/share: all in files/ and info/. It returns 0 (S_OK). */
#define _XOPEN_SOURCE 500
#include <ftw.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>

static int remove_entry(const char *path, const struct stat *sb, int flag, struct FTW *ftw)
{
	if (ftw->level > 0)
		remove(path);
	return 0;
}

unsigned int SHEmptyRecycleBin(void *hwnd, const void *root_path, int flags)
{
	const char *data = getenv("XDG_DATA_HOME");
	const char *home = getenv("HOME");
	const char *parts[] = { "files", "info" };
	char trash[PATH_MAX];
	for (int i = 0; i < 2; i++) {
		if (data && *data)
			snprintf(trash, sizeof trash, "%s/Trash/%s", data, parts[i]);
		else if (home)
			snprintf(trash, sizeof trash, "%s/.local/share/Trash/%s", home, parts[i]);
		else
			return 0;
		nftw(trash, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
	}
	return 0;
}
