/* Stand-in for kernel32.dll: GetModuleHandle, the only kernel32 call that Form1 makes. Any
 * name gives the same non-zero handle. */
void *GetModuleHandle(const char *name)
{
    return (void *)1;
}
