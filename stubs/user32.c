/* Stand-in for Windows' user32.dll under Mono, built as libuser32.so beside each launcher: only SetProcessDPIAware, which both Mains call first. */
int SetProcessDPIAware(void)
{
    return 1;
}
