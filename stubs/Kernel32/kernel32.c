/*
 * Stand-in for the three Kernel32.dll calls of Seltalia.Util.Timer, for Mono on Linux
 * (mapped by Seltalia.dll.config). Not the Windows library: a monotonic counter in
 * 100-ns ticks with its frequency, and the system time as a FILETIME.
 */
#include <stdint.h>
#include <time.h>

#define TICKS_PER_SECOND 10000000LL
/* Seconds from 1601-01-01 to 1970-01-01 UTC. */
#define EPOCH_DIFFERENCE 11644473600LL

static int64_t ticks(clockid_t clock)
{
	struct timespec ts;
	clock_gettime(clock, &ts);
	return (int64_t) ts.tv_sec * TICKS_PER_SECOND + ts.tv_nsec / 100;
}

int QueryPerformanceCounter(int64_t *count)
{
	*count = ticks(CLOCK_MONOTONIC);
	return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = TICKS_PER_SECOND;
	return 1;
}

void GetSystemTimeAsFileTime(uint32_t *fileTime)
{
	uint64_t value = (uint64_t) (ticks(CLOCK_REALTIME) + EPOCH_DIFFERENCE * TICKS_PER_SECOND);
	fileTime[0] = (uint32_t) value;
	fileTime[1] = (uint32_t) (value >> 32);
}
