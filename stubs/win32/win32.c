/*
 * Stand-in for the Windows functions that the project calls through P/Invoke, for Mono on Linux:
 * kernel32's LoadLibraryW and FreeLibrary load and release a shared library (a backslash in the
 * path counts as '/'); advapi32's SetServiceStatus stands in for the service control manager: it
 * writes each state it is given to standard error and succeeds.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT void *LoadLibraryW(const uint16_t *fileName)
{
    size_t n = 0;
    while (fileName && fileName[n]) n++;
    char *path = malloc(n * 3 + 1), *o = path;
    for (size_t i = 0; i < n; i++) {
        uint16_t c = fileName[i] == '\\' ? '/' : fileName[i];
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    void *module = dlopen(path, RTLD_NOW);
    free(path);
    return module;
}

EXPORT int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}

/* Win32's SERVICE_STATUS. */
typedef struct { uint32_t service_type, current_state, controls_accepted, win32_exit_code, service_specific_exit_code, check_point, wait_hint; } service_status;

EXPORT int SetServiceStatus(void *handle, service_status *status)
{
    static const char *states[] = { "", "SERVICE_STOPPED", "SERVICE_START_PENDING", "SERVICE_STOP_PENDING", "SERVICE_RUNNING",
                                    "SERVICE_CONTINUE_PENDING", "SERVICE_PAUSE_PENDING", "SERVICE_PAUSED" };
    (void)handle;
    fprintf(stderr, "%s\n", status->current_state < 8 ? states[status->current_state] : "SERVICE_UNKNOWN");
    fflush(stderr);
    return 1;
}
