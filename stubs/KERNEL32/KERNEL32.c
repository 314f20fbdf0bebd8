/* Stand-in for the one function of Windows' KERNEL32 that the library calls: RtlZeroMemory zeroes the
   bytes at the address and answers a true BOOL, as the caller declares. Built as libKERNEL32.so. */
#include <string.h>

int RtlZeroMemory(void *destination, int length)
{
	memset(destination, 0, (size_t)length);
	return 1;
}
