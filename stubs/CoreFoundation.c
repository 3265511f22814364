/* Stand-in for Apple's CoreFoundation library: not Apple's code. It holds CFString and
 * CFNumber values, only as far as ITMDWrapper and the iTunesMobileDevice stand-in need them. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef int CFIndex; /* 32 bits wide in CoreFoundation for Windows */
typedef struct CFObject {
    int isNumber, isConstant;
    long long number;
    char *text;
    struct CFObject *next; /* the table of constant strings */
} CFObject;

static CFObject *constants;
static pthread_mutex_t constantsLock = PTHREAD_MUTEX_INITIALIZER;

CFObject *CFStringCreateWithCString(void *allocator, const char *cStr, unsigned encoding)
{
    CFObject *str = calloc(1, sizeof *str);
    str->text = strdup(cStr);
    return str;
}

CFObject *__CFStringMakeConstantString(const char *cStr)
{
    pthread_mutex_lock(&constantsLock);
    CFObject *str = constants;
    while (str && strcmp(str->text, cStr))
        str = str->next;
    if (!str) {
        str = CFStringCreateWithCString(NULL, cStr, 0);
        str->isConstant = 1;
        str->next = constants;
        constants = str;
    }
    pthread_mutex_unlock(&constantsLock);
    return str;
}

const char *CFStringGetCStringPtr(CFObject *str, unsigned encoding) { return str->text; }

CFIndex CFStringGetLength(CFObject *str) { return (CFIndex)strlen(str->text); }

unsigned char CFStringGetCString(CFObject *str, char *buffer, CFIndex bufferSize, unsigned encoding)
{
    if ((CFIndex)strlen(str->text) >= bufferSize)
        return 0;
    strcpy(buffer, str->text);
    return 1;
}

CFObject *CFNumberCreate(void *allocator, int theType, const long long *valuePtr)
{
    CFObject *num = calloc(1, sizeof *num);
    num->isNumber = 1;
    num->number = *valuePtr;
    return num;
}

unsigned char CFNumberGetValue(CFObject *num, int theType, long long *valuePtr)
{
    if (!num->isNumber)
        return 0;
    *valuePtr = num->number;
    return 1;
}

void CFRelease(CFObject *cf)
{
    if (cf->isConstant)
        return;
    free(cf->text);
    free(cf);
}
