/* Stand-in for the two user32.dll calls that SFCModule's NodeInfoDialog makes. The Windows API is the
 * host there and is not here: there is no mouse capture to take or give back, so both calls succeed
 * and do nothing. SFCModule.dll.config maps user32.dll to this library under Mono. */
void *SetCapture(void *hwnd)
{
    (void)hwnd;
    return 0;
}

int ReleaseCapture(void)
{
    return 1;
}
