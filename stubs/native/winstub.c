/*
 * Stand-in for the Windows functions that Back end imports through DllImport (kernel32, shlwapi,
 * mpr, advapi32), built as libwinstub.so and mapped by the dllmap in DalteVik.Helper.dll.config.
 * The private-profile (INI) functions do the real work on the real file: sections and keys match
 * without regard to case, a null value deletes the key (a null key the section), and the file is
 * made when missing. Readers and writers of a file take turns (a lock on its folder), across threads
 * and programs, as Windows serializes them. The functions that would change the Windows machine (shares, privileges, LSA
 * account rights) answer success and change nothing. IsOS answers "no".
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <fcntl.h>
#include <sys/file.h>
#include <unistd.h>

typedef uint16_t wchar16;

/* ---- UTF-16 <-> UTF-8 ---- */
static char *to_utf8(const wchar16 *s)
{
    if (!s) return NULL;
    size_t n = 0; while (s[n]) n++;
    char *out = malloc(n * 4 + 1), *p = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | ((c >> 12) & 0x3F); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return out;
}

/* Copies UTF-8 text into a UTF-16 buffer of size characters, always ending it; returns the characters copied. */
static int to_utf16(const char *s, wchar16 *out, int size)
{
    int n = 0;
    if (size <= 0) return 0;
    while (*s && n < size - 1) {
        uint32_t c = (unsigned char)*s++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (*s++ & 0x3F) << 12; c |= (*s++ & 0x3F) << 6; c |= *s++ & 0x3F; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= (*s++ & 0x3F) << 6; c |= *s++ & 0x3F; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= *s++ & 0x3F; }
        if (c >= 0x10000) {
            if (n + 2 > size - 1) break;
            c -= 0x10000; out[n++] = 0xD800 + (c >> 10); out[n++] = 0xDC00 + (c & 0x3FF);
        } else out[n++] = c;
    }
    out[n] = 0;
    return n;
}

/* ---- the INI file as lines ---- */
typedef struct { char **line; int count; } ini;

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static void ini_load(ini *f, const char *path)
{
    f->line = NULL; f->count = 0;
    FILE *fp = fopen(path, "r");
    if (!fp) return;
    char buf[8192];
    while (fgets(buf, sizeof buf, fp)) {
        buf[strcspn(buf, "\r\n")] = 0;
        f->line = realloc(f->line, sizeof(char *) * (f->count + 1));
        f->line[f->count++] = strdup(buf);
    }
    fclose(fp);
}

static int ini_save(ini *f, const char *path)
{
    FILE *fp = fopen(path, "w");
    if (!fp) return 0;
    for (int i = 0; i < f->count; i++) if (f->line[i]) fprintf(fp, "%s\r\n", f->line[i]);
    fclose(fp);
    return 1;
}

/* Locks the folder that holds the file (LOCK_SH to read, LOCK_EX to write); close the result to unlock. */
static int ini_lock(const char *path, int how)
{
    char *dir = strdup(path), *slash = strrchr(dir, '/');
    if (!slash) strcpy(dir, ".");
    else if (slash == dir) slash[1] = 0;
    else *slash = 0;
    int fd = open(dir, O_RDONLY);
    free(dir);
    if (fd >= 0) flock(fd, how);
    return fd;
}

static void ini_free(ini *f)
{
    for (int i = 0; i < f->count; i++) free(f->line[i]);
    free(f->line);
}

/* The section header's line, or -1. */
static int ini_section(ini *f, const char *section)
{
    for (int i = 0; i < f->count; i++) {
        if (!f->line[i]) continue;
        char *copy = strdup(f->line[i]), *t = trim(copy);
        int found = 0;
        if (t[0] == '[') {
            char *end = strchr(t, ']');
            if (end) { *end = 0; found = strcasecmp(trim(t + 1), section) == 0; }
        }
        free(copy);
        if (found) return i;
    }
    return -1;
}

static int is_header(const char *line)
{
    while (isspace((unsigned char)*line)) line++;
    return *line == '[';
}

/* The key's line in the section that starts at header, or -1; *value points into the line. */
static int ini_key(ini *f, int header, const char *key, char **value)
{
    for (int i = header + 1; i < f->count; i++) {
        if (!f->line[i]) continue;
        if (is_header(f->line[i])) break;
        char *eq = strchr(f->line[i], '=');
        if (!eq) continue;
        char *name = strndup(f->line[i], eq - f->line[i]);
        int found = strcasecmp(trim(name), key) == 0;
        free(name);
        if (found) { if (value) *value = eq + 1; return i; }
    }
    return -1;
}

int GetPrivateProfileStringW(const wchar16 *app, const wchar16 *key, const wchar16 *def, wchar16 *ret, int size, const wchar16 *file)
{
    char *path = to_utf8(file), *section = to_utf8(app), *name = to_utf8(key), *fallback = to_utf8(def);
    char *result = strdup(fallback ? trim(fallback) : "");
    int lock = path ? ini_lock(path, LOCK_SH) : -1;
    ini f; ini_load(&f, path);
    if (lock >= 0) close(lock);
    int header = section ? ini_section(&f, section) : -1;
    char *value;
    if (header >= 0 && name && ini_key(&f, header, name, &value) >= 0) {
        char *copy = strdup(value);
        free(result); result = strdup(trim(copy)); free(copy);
    }
    int n = to_utf16(result, ret, size);
    ini_free(&f); free(result); free(path); free(section); free(name); free(fallback);
    return n;
}

int WritePrivateProfileStringW(const wchar16 *app, const wchar16 *key, const wchar16 *val, const wchar16 *file)
{
    char *path = to_utf8(file), *section = to_utf8(app), *name = to_utf8(key), *value = to_utf8(val);
    int ok = 0;
    if (path && section) {
        int lock = ini_lock(path, LOCK_EX);
        ini f; ini_load(&f, path);
        int header = ini_section(&f, section);
        if (!name) {
            if (header >= 0) {
                free(f.line[header]); f.line[header] = NULL;
                for (int i = header + 1; i < f.count && !(f.line[i] && is_header(f.line[i])); i++) { free(f.line[i]); f.line[i] = NULL; }
            }
        } else {
            int at = header >= 0 ? ini_key(&f, header, name, NULL) : -1;
            if (!value) {
                if (at >= 0) { free(f.line[at]); f.line[at] = NULL; }
            } else {
                char *line = malloc(strlen(name) + strlen(value) + 2);
                sprintf(line, "%s=%s", name, value);
                if (at >= 0) {
                    /* the key keeps the name it was first written with */
                    char *old = f.line[at], *eq = strchr(old, '=');
                    line = realloc(line, (eq - old) + strlen(value) + 2);
                    sprintf(line, "%.*s=%s", (int)(eq - old), old, value);
                    free(old); f.line[at] = line;
                }
                else {
                    if (header < 0) {
                        f.line = realloc(f.line, sizeof(char *) * (f.count + 1));
                        char *h = malloc(strlen(section) + 3); sprintf(h, "[%s]", section);
                        f.line[f.count++] = h; header = f.count - 1;
                    }
                    int end = header + 1;
                    while (end < f.count && !(f.line[end] && is_header(f.line[end]))) end++;
                    while (end > header + 1 && (!f.line[end - 1] || !*trim(f.line[end - 1]))) end--;
                    f.line = realloc(f.line, sizeof(char *) * (f.count + 1));
                    memmove(f.line + end + 1, f.line + end, sizeof(char *) * (f.count - end));
                    f.line[end] = line; f.count++;
                }
            }
        }
        ok = ini_save(&f, path);
        if (lock >= 0) close(lock);
        ini_free(&f);
    }
    free(path); free(section); free(name); free(value);
    return ok;
}

/* ANSI: the section as key=value strings, each ended by a null, the whole by another. */
int GetPrivateProfileSection(const char *app, char *ret, int size, const char *file)
{
    int lock = file ? ini_lock(file, LOCK_SH) : -1;
    ini f; ini_load(&f, file);
    if (lock >= 0) close(lock);
    int header = app ? ini_section(&f, app) : -1, n = 0;
    if (size > 1 && header >= 0) {
        for (int i = header + 1; i < f.count; i++) {
            if (!f.line[i]) continue;
            if (is_header(f.line[i])) break;
            char *copy = strdup(f.line[i]), *t = trim(copy);
            int len = strlen(t);
            if (len && t[0] != ';' && n + len + 2 <= size) { memcpy(ret + n, t, len + 1); n += len + 1; }
            free(copy);
        }
    }
    if (size > 1) { if (n == 0) ret[n++] = 0; ret[n] = 0; }
    ini_free(&f);
    return n > 0 ? n - 1 : 0;
}

/* ---- what would change the machine: success, no change ---- */
int IsOS(int os) { (void)os; return 0; }
intptr_t GetCurrentProcess(void) { return -1; }
int OpenProcessToken(intptr_t process, int access, intptr_t *token) { (void)process; (void)access; *token = 1; return 1; }
int LookupPrivilegeValue(const char *host, const char *name, int64_t *luid) { (void)host; (void)name; *luid = 1; return 1; }
int AdjustTokenPrivileges(intptr_t token, int disable, void *state, int len, void *prev, void *relen) { (void)token; (void)disable; (void)state; (void)len; (void)prev; (void)relen; return 1; }
int WNetAddConnection2W(void *resource, const wchar16 *password, const wchar16 *user, int flags) { (void)resource; (void)password; (void)user; (void)flags; return 0; }
int WNetCancelConnectionW(const wchar16 *name, int force) { (void)name; (void)force; return 0; }

unsigned LsaOpenPolicy(void *system, void *attributes, int access, intptr_t *handle) { (void)system; (void)attributes; (void)access; *handle = 1; return 0; }
int LsaClose(intptr_t handle) { (void)handle; return 0; }
int LsaFreeMemory(void *buffer) { free(buffer); return 0; }
int LsaNtStatusToWinError(int status) { return status; }
unsigned LsaAddAccountRights(intptr_t handle, void *sid, void *rights, int count) { (void)handle; (void)sid; (void)rights; (void)count; return 0; }
unsigned LsaRemoveAccountRights(intptr_t handle, void *sid, int all, void *rights, int count) { (void)handle; (void)sid; (void)all; (void)rights; (void)count; return 0; }
/* One translated SID with no SID: the rights calls above take it and change nothing. */
int LsaLookupNames2(intptr_t handle, unsigned flags, unsigned count, void *names, void **domains, void **sids)
{
    (void)handle; (void)flags; (void)names;
    *domains = calloc(1, 64);
    *sids = calloc(count ? count : 1, 32);
    return 0;
}
/* No account holds a right here. */
unsigned LsaEnumerateAccountsWithUserRight(intptr_t handle, void *rights, void **buffer, int *count)
{
    (void)handle; (void)rights; *buffer = NULL; *count = 0;
    return 0x8000001a;
}

/* The station's sleep is the host's: the previous state is reported and nothing changes. */
unsigned SetThreadExecutionState(unsigned flags) { static unsigned state = 0x80000000; unsigned old = state; state = flags; return old; }
