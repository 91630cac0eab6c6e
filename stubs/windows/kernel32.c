/*
 * Stand-in for the Windows host's Kernel32.dll: the one entry point Camera Mouse calls
 * (RtlMoveMemory, VideoSource's CopyMemory), built into libKernel32.so beside the exe.
 */
#include <string.h>

void RtlMoveMemory(void *destination, const void *source, int length)
{
	memmove(destination, source, (size_t)length);
}
