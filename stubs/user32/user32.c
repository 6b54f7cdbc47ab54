/* Stand-in for Windows' user32.dll: PostMessage has no window system to post to here, so each
   message is written as one line to standard output (handle, message, wParam, lParam). */
#include <stdint.h>
#include <stdio.h>

int PostMessageW(intptr_t hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    printf("PostMessage %ld %d %ld %ld\n", (long)hWnd, msg, (long)wParam, (long)lParam);
    fflush(stdout);
    return 1;
}
