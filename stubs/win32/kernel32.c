/*
 * Stand-in for the parts of Windows' kernel32 that the library calls, for Linux.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <unistd.h>
#include <sys/syscall.h>

uint32_t GetCurrentProcessId(void)
{
    return (uint32_t)getpid();
}

uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)syscall(SYS_gettid);
}
