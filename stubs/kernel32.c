/* Stand-in for kernel32.dll: GetCurrentThreadId, the one call that WindowHook makes, gives the OS thread id. */
#define _GNU_SOURCE
#include <unistd.h>
#include <sys/syscall.h>

unsigned int GetCurrentThreadId(void)
{
    return (unsigned int)syscall(SYS_gettid);
}
