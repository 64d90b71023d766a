// Stand-in for Kernel32.dll's GetVersionEx on Linux (Mono maps the XBackup assembly's "Kernel32.dll"
// import here, see TORVEVIA.CommonComponents.XBackup.dll.config): fills OSVERSIONINFOEXA from uname().
#include <stdio.h>
#include <string.h>
#include <sys/utsname.h>

/// <summary>
/// The layout AccessBackup.OSVersionInfo marshals (ANSI, 156 bytes).
/// </summary>
typedef struct
{
	int osVersionInfoSize;
	int majorVersion;
	int minorVersion;
	int buildNumber;
	int platformId;
	char versionString[128];
	short servicePackMajor;
	short servicePackMinor;
	short suiteMask;
	unsigned char productType;
	unsigned char reserved;
} OSVersionInfo;

/// <summary>
/// Version numbers from the kernel release, platform 2 (NT), the system name and release as the
/// version text, product type 1 (workstation). Returns 1 (TRUE).
/// </summary>
int GetVersionEx(OSVersionInfo *info)
{
	struct utsname name;
	int size = info->osVersionInfoSize;
	if (uname(&name) != 0)
		return 0;
	memset(info, 0, sizeof(OSVersionInfo));
	info->osVersionInfoSize = size;
	sscanf(name.release, "%d.%d.%d", &info->majorVersion, &info->minorVersion, &info->buildNumber);
	info->platformId = 2;
	snprintf(info->versionString, sizeof(info->versionString), "%.60s %.60s", name.sysname, name.release);
	info->productType = 1;
	return 1;
}
