/*
 * Stand-in for the two user32.dll calls of CinemaFinishForm's dragging, for running ZenlaRel under
 * Mono, whose own user32 mapping lacks them. The build compiles it with cc into user32.dll beside
 * ZenlaRel.exe. Both return success; SendMessage only prints its message on standard error, so no
 * window moves behind it.
 */
#include <stdio.h>
#include <stdint.h>

int ReleaseCapture(void)
{
    return 1;
}

intptr_t SendMessage(intptr_t hWnd, int msg, int wp, int lp)
{
    fprintf(stderr, "SendMessage msg=0x%X wParam=%d lParam=%d\n", msg, wp, lp);
    fflush(stderr);
    return 0;
}
