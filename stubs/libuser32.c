/* Stand-in for user32's PostMessage on Linux, where no user32 exists: there are no windows to
   post to, so the broadcast succeeds with nobody to receive it. Built as libuser32.so beside
   the test binaries by tests/run.sh. */
int PostMessage(void *hWnd, unsigned int msg, int wParam, int lParam)
{
    return 1;
}
