/* Stand-in for the Windows shutdown calls (kernel32, advapi32, user32) of frmMain.DoExitWindows: it shuts nothing down. */
#include <stdint.h>
#include <stdio.h>

void *GetCurrentProcess(void)
{
    return (void *)1;
}

int OpenProcessToken(void *handle, int access, void **token)
{
    *token = handle;
    return 1;
}

int LookupPrivilegeValue(const char *host, const char *name, int64_t *luid)
{
    *luid = 1;
    return 1;
}

int AdjustTokenPrivileges(void *token, int disableall, void *newstate, int length, void *prevstate, void *returnlength)
{
    return 1;
}

int ExitWindowsEx(int flag, int reason)
{
    fprintf(stderr, "ExitWindowsEx: shutdown requested, flags 0x%x\n", flag);
    return 1;
}
