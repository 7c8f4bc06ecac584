/* Stand-in for the two Kernel32.dll functions that PerfCounter calls, which Linux lacks. Mono loads
   this library in place of Kernel32.dll; it reads the monotonic clock in nanoseconds. */
#include <time.h>

int QueryPerformanceCounter(long long *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (long long)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(long long *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}
