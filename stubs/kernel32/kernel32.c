/* Stand-in for the Windows kernel32 library, for running the positioning wrappers (AOALib, TDOALib,
 * TOFLib) on Linux: built as libkernel32.so, it exports exactly the two functions that they import,
 * LoadLibrary (as dlopen) and GetProcAddress (as dlsym). */
#include <dlfcn.h>

void *LoadLibrary(const char *lpFileName)
{
	return dlopen(lpFileName, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *hModule, const char *procName)
{
	return dlsym(hModule, procName);
}
