/*
 * Stand-in for the Windows shell, explorer.exe: a host program, not rebuilt. The build compiles it
 * into a native program named explorer.exe beside ResScale.exe. It does nothing and stays running
 * until it is ended, so that the restart button (热重启) has a shell to end and one to start.
 */
#include <unistd.h>

int main(void)
{
	for (;;) {
		pause();
	}
}
