/* Stand-in for Windows' user32, which this machine lacks. */

int RegisterWindowMessage(const char *name)
{
    unsigned int hash = 5381;
    while (*name)
        hash = hash * 33 + *name++;
    return 0xC000 + hash % 0x4000;
}

int PostMessage()
{
    return 0;
}
