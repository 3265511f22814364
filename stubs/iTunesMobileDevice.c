/* Stand-in for Apple's iTunesMobileDevice library and a plugged-in iPhone: not Apple's code.
 * The device is the folder named by ITMD_STUB_DEVICE, its root file system; its "lockdown"
 * file holds Key=Value lines (device values, Paired, Jailbroken, com.apple.disk_usage values);
 * lines appended to its "notifications" file are posted to the notification proxy. */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef struct CFObject CFObject;
CFObject *CFStringCreateWithCString(void *allocator, const char *cStr, unsigned encoding);
CFObject *CFNumberCreate(void *allocator, int theType, const long long *valuePtr);
const char *CFStringGetCStringPtr(CFObject *str, unsigned encoding);
void CFRelease(CFObject *cf);

enum { ERR = 0xe8000001, MAX_SERVICES = 256, MAX_OBSERVED = 16 };

typedef struct am_device { char root[PATH_MAX]; } am_device;
typedef struct { am_device *dev; unsigned msg; } am_device_notification_callback_info;
typedef void (*am_device_notification_callback)(am_device_notification_callback_info *);
typedef void (*notification_callback)(CFObject *name, void *user);

/* A callback and its arguments. Each callback runs on a thread of its own that ends after it,
 * so the caller's runtime keeps none of the stand-in's polling threads (Mono waits for those). */
typedef struct {
    am_device_notification_callback device;
    am_device_notification_callback_info info;
    notification_callback notice;
    CFObject *name;
    void *user;
} callback_call;

static void *runCallback(void *arg)
{
    callback_call *c = arg;
    if (c->device)
        c->device(&c->info);
    else
        c->notice(c->name, c->user);
    return NULL;
}

static void deliver(callback_call c)
{
    pthread_t thread;
    if (pthread_create(&thread, NULL, runCallback, &c) == 0)
        pthread_join(thread, NULL);
}

typedef struct {
    char root[PATH_MAX]; /* AFC: the folder served as "/"; proxy: the device folder */
    char *observed[MAX_OBSERVED];
    int observedCount;
    volatile int stopped;
    long offset; /* of the first notifications line not yet read */
    notification_callback callback;
    void *user;
} service;

typedef struct { char root[PATH_MAX]; } afc_connection;
typedef struct { char values[2][32]; int next; } afc_dictionary;

static service services[MAX_SERVICES];
static int serviceCount;
static pthread_mutex_t servicesLock = PTHREAD_MUTEX_INITIALIZER;

static int isDirectory(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

/* Reads the value of key from the device's lockdown file into value; 0 when found. */
static int lockdownValue(am_device *dev, const char *key, char *value, size_t size)
{
    char path[PATH_MAX + 16], line[1024];
    snprintf(path, sizeof path, "%s/lockdown", dev->root);
    FILE *f = fopen(path, "r");
    int found = -1;
    while (f && found && fgets(line, sizeof line, f)) {
        char *eq = strchr(line, '=');
        if (!eq || (size_t)(eq - line) != strlen(key) || strncmp(line, key, eq - line))
            continue;
        snprintf(value, size, "%s", eq + 1);
        value[strcspn(value, "\r\n")] = 0;
        found = 0;
    }
    if (f)
        fclose(f);
    return found;
}

static int lockdownIs(am_device *dev, const char *key, const char *expected)
{
    char value[64];
    return lockdownValue(dev, key, value, sizeof value) == 0 && strcmp(value, expected) == 0;
}

/* Watches the device folder: msg 1 with a new device when it appears, msg 2 when it goes. */
static void *watchDevice(void *arg)
{
    am_device_notification_callback callback = (am_device_notification_callback)arg;
    am_device *dev = NULL;
    for (;;) {
        const char *root = getenv("ITMD_STUB_DEVICE");
        int present = root && isDirectory(root);
        if (present && !dev) {
            dev = calloc(1, sizeof *dev);
            snprintf(dev->root, sizeof dev->root, "%s", root);
            deliver((callback_call){ .device = callback, .info = { dev, 1 } });
        } else if (!present && dev) {
            deliver((callback_call){ .device = callback, .info = { dev, 2 } });
            dev = NULL; /* the caller may still hold it: it is not freed */
        }
        usleep(100000);
    }
    return NULL;
}

int AMDeviceNotificationSubscribe(am_device_notification_callback callback, unsigned u0, unsigned u1,
                                  unsigned u2, void **notification)
{
    pthread_t thread;
    if (pthread_create(&thread, NULL, watchDevice, (void *)callback))
        return ERR;
    pthread_detach(thread);
    *notification = (void *)thread;
    return 0;
}

int AMDeviceConnect(am_device *dev) { return isDirectory(dev->root) ? 0 : ERR; }
int AMDeviceIsPaired(am_device *dev) { return !lockdownIs(dev, "Paired", "false"); }
int AMDevicePair(am_device *dev) { return AMDeviceIsPaired(dev) ? 0 : ERR; }
int AMDeviceValidatePairing(am_device *dev) { return AMDevicePair(dev); }
int AMDeviceStartSession(am_device *dev) { return AMDevicePair(dev); }

int AMDeviceStartService(am_device *dev, CFObject *name, unsigned *handle, unsigned *unused)
{
    const char *serviceName = CFStringGetCStringPtr(name, 0);
    char root[PATH_MAX];
    if (!strcmp(serviceName, "com.apple.afc"))
        snprintf(root, sizeof root, "%s/var/mobile/Media", dev->root);
    else if (!strcmp(serviceName, "com.apple.afc2") && lockdownIs(dev, "Jailbroken", "true"))
        snprintf(root, sizeof root, "%s", dev->root);
    else if (!strcmp(serviceName, "com.apple.mobile.notification_proxy"))
        snprintf(root, sizeof root, "%s", dev->root);
    else
        return ERR;
    pthread_mutex_lock(&servicesLock);
    int index = serviceCount < MAX_SERVICES ? serviceCount++ : -1;
    pthread_mutex_unlock(&servicesLock);
    if (index < 0)
        return ERR;
    memset(&services[index], 0, sizeof services[index]);
    snprintf(services[index].root, sizeof services[index].root, "%s", root);
    *handle = index + 1;
    return 0;
}

CFObject *AMDeviceCopyValue(am_device *dev, CFObject *domain, CFObject *key)
{
    char value[1024];
    if (!dev || lockdownValue(dev, CFStringGetCStringPtr(key, 0), value, sizeof value))
        return NULL;
    if (!domain)
        return CFStringCreateWithCString(NULL, value, 0x08000100);
    if (strcmp(CFStringGetCStringPtr(domain, 0), "com.apple.disk_usage"))
        return NULL;
    long long number = strtoll(value, NULL, 10);
    return CFNumberCreate(NULL, 4, &number);
}

CFObject *AMDeviceCopyDeviceIdentifier(am_device *dev)
{
    char value[256];
    return lockdownValue(dev, "UniqueDeviceID", value, sizeof value) ? NULL
                                                                     : CFStringCreateWithCString(NULL, value, 0x08000100);
}

static service *serviceOf(unsigned handle)
{
    return handle >= 1 && (int)handle <= serviceCount ? &services[handle - 1] : NULL;
}

int AFCConnectionOpen(unsigned handle, unsigned ioTimeout, afc_connection **connection)
{
    service *s = serviceOf(handle);
    if (!s)
        return ERR;
    *connection = calloc(1, sizeof **connection);
    snprintf((*connection)->root, sizeof (*connection)->root, "%s", s->root);
    return 0;
}

static void hostPath(afc_connection *conn, const char *path, char *out)
{
    snprintf(out, PATH_MAX, "%s/%s", conn->root, path);
}

int AFCDirectoryOpen(afc_connection *conn, const char *path, DIR **dir)
{
    char full[PATH_MAX];
    if (!conn)
        return ERR;
    hostPath(conn, path, full);
    *dir = opendir(full);
    return *dir ? 0 : ERR;
}

int AFCDirectoryRead(afc_connection *conn, DIR *dir, char **entry)
{
    struct dirent *d = readdir(dir);
    *entry = d ? d->d_name : NULL;
    return 0;
}

int AFCDirectoryClose(afc_connection *conn, DIR *dir) { return closedir(dir) ? ERR : 0; }

int AFCDirectoryCreate(afc_connection *conn, const char *path)
{
    char full[PATH_MAX];
    if (!conn)
        return ERR;
    hostPath(conn, path, full);
    return mkdir(full, 0755) == 0 || errno == EEXIST ? 0 : ERR;
}

int AFCFileInfoOpen(afc_connection *conn, const char *path, afc_dictionary **info)
{
    char full[PATH_MAX];
    struct stat st;
    if (!conn)
        return ERR;
    hostPath(conn, path, full);
    if (stat(full, &st))
        return ERR;
    *info = calloc(1, sizeof **info);
    snprintf((*info)->values[0], 32, "%lld", (long long)st.st_size);
    snprintf((*info)->values[1], 32, "%s", S_ISDIR(st.st_mode) ? "S_IFDIR" : S_ISREG(st.st_mode) ? "S_IFREG" : "S_IFLNK");
    return 0;
}

int AFCKeyValueRead(afc_dictionary *info, const char **key, const char **value)
{
    static const char *keys[] = { "st_size", "st_ifmt" };
    *key = info->next < 2 ? keys[info->next] : NULL;
    *value = info->next < 2 ? info->values[info->next++] : NULL;
    return 0;
}

int AFCKeyValueClose(afc_dictionary *info)
{
    free(info);
    return 0;
}

int AFCFileRefOpen(afc_connection *conn, const char *path, unsigned long long mode, long long *ref)
{
    char full[PATH_MAX];
    if (!conn)
        return ERR;
    hostPath(conn, path, full);
    int fd = mode == 1 ? open(full, O_RDONLY) : open(full, O_WRONLY | O_CREAT | O_TRUNC, 0644);
    if (fd < 0)
        return ERR;
    *ref = fd;
    return 0;
}

int AFCFileRefRead(afc_connection *conn, long long ref, void *buffer, unsigned *length)
{
    if (!conn)
        return ERR;
    ssize_t n = read((int)ref, buffer, *length);
    *length = n > 0 ? (unsigned)n : 0;
    return n < 0 ? ERR : 0;
}

int AFCFileRefWrite(afc_connection *conn, long long ref, const void *buffer, unsigned length)
{
    if (!conn)
        return ERR;
    while (length > 0) {
        ssize_t n = write((int)ref, buffer, length);
        if (n <= 0)
            return ERR;
        buffer = (const char *)buffer + n;
        length -= (unsigned)n;
    }
    return 0;
}

int AFCFileRefClose(afc_connection *conn, long long ref) { return close((int)ref) ? ERR : 0; }

int AMDObserveNotification(unsigned proxy, CFObject *name)
{
    service *s = serviceOf(proxy);
    if (!s || s->observedCount == MAX_OBSERVED)
        return ERR;
    s->observed[s->observedCount++] = strdup(CFStringGetCStringPtr(name, 0));
    return 0;
}

/* Posts each observed line appended to <device>/notifications until the proxy is shut down. */
static void *listenForNotifications(void *arg)
{
    service *s = arg;
    char path[PATH_MAX + 16], line[1024];
    snprintf(path, sizeof path, "%s/notifications", s->root);
    while (!s->stopped) {
        FILE *f = fopen(path, "r");
        while (f && !s->stopped && fseek(f, s->offset, SEEK_SET) == 0 && fgets(line, sizeof line, f) &&
               strchr(line, '\n')) {
            s->offset = ftell(f);
            line[strcspn(line, "\r\n")] = 0;
            for (int i = 0; i < s->observedCount; i++)
                if (!strcmp(line, s->observed[i])) {
                    CFObject *name = CFStringCreateWithCString(NULL, line, 0x08000100);
                    deliver((callback_call){ .notice = s->callback, .name = name, .user = s->user });
                    CFRelease(name);
                }
        }
        if (f)
            fclose(f);
        usleep(50000);
    }
    return NULL;
}

int AMDListenForNotifications(unsigned proxy, notification_callback callback, void *user)
{
    service *s = serviceOf(proxy);
    char path[PATH_MAX + 16];
    struct stat st;
    pthread_t thread;
    if (!s)
        return ERR;
    snprintf(path, sizeof path, "%s/notifications", s->root);
    s->offset = stat(path, &st) == 0 ? (long)st.st_size : 0;
    s->callback = callback;
    s->user = user;
    if (pthread_create(&thread, NULL, listenForNotifications, s))
        return ERR;
    pthread_detach(thread);
    return 0;
}

int AMDShutdownNotificationProxy(unsigned proxy)
{
    service *s = serviceOf(proxy);
    if (!s)
        return ERR;
    s->stopped = 1;
    return 0;
}
