/* Stand-in for Windows' user32.dll under Mono (built as libuser32.so): RegisterWindowMessage gives
   one id per message name, counting up from 0xC000 as Windows does. */
#include <string.h>
#include <stdlib.h>

static char *names[256];
static unsigned count;

unsigned RegisterWindowMessage(const char *name)
{
    for (unsigned i = 0; i < count; i++)
        if (strcmp(names[i], name) == 0) return 0xC000 + i;
    if (count == 256) return 0;
    names[count] = strdup(name);
    return 0xC000 + count++;
}
