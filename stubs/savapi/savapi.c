/*
 * Stand-in for the native Dalrotia SAVAPI engine (savapi.dll), so that Dalrotia.SavapiNET runs
 * under Mono on Linux. It is no real scan engine: it matches the byte patterns of one plain text
 * signature file (savapi.vdf) against files and the members of ZIP archives, and reports through
 * the callbacks with the memory layouts of the library's structures. Strings are UTF-16; a
 * backslash in a path counts as '/'.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <poll.h>
#include <sys/inotify.h>
#include <sys/stat.h>
#include <unistd.h>
#include <zlib.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t wchar16;

enum {
    ST_SUCCESS = 0, ST_INVALID_PARAMETER = 1, ST_ALREADY_INITIALIZED = 2, ST_NOT_INITIALIZED = 3,
    ST_BUFFER_TOO_SMALL = 4, ST_VDF_NOT_FOUND = 8, ST_ENGINE_NOT_FOUND = 13, ST_NOT_SUPPORTED = 19,
    ST_OPTION_NOT_SUPPORTED = 21, ST_ABORTED = 31, ST_FILE_OPEN = 33, ST_DIR_NOT_EXISTS = 39,
    ST_FILE_CREATE = 47, ST_APC_NOT_INITIALIZED = 96, ST_APC_ALREADY_INITIALIZED = 97,
    ST_OA_NOT_INITIALIZED = 2000, ST_OA_INITIALIZED = 2001, ST_OA_NO_INSTANCES_CREATED = 2002,
    ST_OA_INSTANCES_CREATED = 2003, ST_OA_NO_SCAN_IN_PROGRESS = 2004, ST_OA_SCAN_IN_PROGRESS = 2005, ST_OA_ERROR = 2007
};

enum { LOG_DEBUG, LOG_INFO, LOG_WARNING, LOG_ALERT, LOG_ERROR };
enum { CB_FILE_STATUS = 0, CB_ERROR = 3, CB_PRESCAN = 4, CB_ARCHIVE_OPEN = 5, CB_PROGRESS = 6,
       CB_CONTENT = 7, CB_SCAN_DETAILS = 8, CB_OA_FILE_RESULT = 9, CB_COUNT = 10 };
enum { FT_ARCHIVE = 1, FT_IN_ARCHIVE = 2, FT_REGULAR = 4 };

enum { OPT_ARCHIVE_SCAN = 3, OPT_ARCHIVE_MAX_REC = 5, OPT_NOTIFY_REPAIR = 14, OPT_NOTIFY_ALERTURL = 17,
       OPT_IFRAMES_URL = 28, OPT_SCAN_PROGRESS = 33, OPT_DETECT_ALLTYPES = 1001, OPT_SCAN_TIMEOUTS = 1002,
       OPT_SAVAPI = 2000, OPT_AVE_VERSION, OPT_VDF_VERSION, OPT_PID, OPT_EXPIRE, OPT_VDFSIGCOUNT,
       OPT_SELECTABLE_DETECT, OPT_VDF_DATE = 2017, OPT_MALWARE_NAMES_FILE = 2018 };

/* Layouts of Structures.cs, PublicStructures.cs, CallbackData.cs and the SAVAPI_*.cs records. */
typedef struct { uint32_t api_major, api_minor, program_type; const wchar16 *engine_dir, *vdf_dir, *av_dll_dir, *key_file; } global_init;
typedef struct { uint32_t threads_number, scm_pending_time; } oa_init_data;
typedef struct { uint32_t major, minor, build_major, build_minor; } savapi_version;
typedef struct { const wchar16 *name; int32_t type; uint32_t level; } file_details;
typedef struct { const wchar16 *name, *type, *message, *app_flags; uint32_t removable; uint16_t strict; } malware_info;
typedef struct { int32_t flags, answer; file_details details; malware_info malware; int32_t warning, info; } file_status_data;
typedef struct { file_details details; int32_t category, level, code; void *options; } error_data;
typedef struct { int32_t flags; file_details details; } prescan_data;
typedef struct { uint32_t flags; const wchar16 *message; } progress_data;
typedef struct { uint32_t flags; int32_t type; file_details details; const wchar16 *iframe_url; } content_data;
typedef struct { uint32_t flags; int32_t type; void *data; } scan_details_data;
typedef struct { const wchar16 *alert_url; file_details details; } alert_url_data;
typedef struct { file_details details; malware_info malware; } repairable_data;
typedef struct { int32_t type; uint32_t version, flags; void *user_data; void *data; } callback_data;
typedef int (*callback_fn)(callback_data *data);
typedef void (*log_fn)(int level, const wchar16 *message, void *user_data);

/* The DetectionCategory values 1..12, their DETECT_* and DESCR_* options. */
static const char *category_names[13] = { "", "ADSPY", "APPL", "BDC", "DIAL", "GAME", "HIDDENEXT", "JOKE", "PCK",
                                          "PHISH", "SPR", "ADWARE", "PFS" };
static const int category_detect[13] = { 0, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 34, 35 };
static const int category_descr[13] = { 0, 2007, 2008, 2009, 2010, 2011, 2012, 2013, 2014, 2015, 2016, 2019, 2020 };

/* Settable options and their defaults; a slot for each. */
static const struct { int id; const char *value; } option_defaults[] = {
    { 1, "" }, { 2, "" }, { 3, "1" }, { 4, "0" }, { 5, "10" }, { 6, "250" }, { 7, "10000" }, { 8, "0" }, { 9, "1" },
    { 10, "2" }, { 11, "" }, { 12, "0" }, { 13, "0" }, { 14, "0" }, { 15, "0" }, { 16, "0" }, { 17, "0" },
    { 18, "0" }, { 19, "0" }, { 20, "0" }, { 21, "0" }, { 22, "0" }, { 23, "0" }, { 24, "0" }, { 25, "0" },
    { 26, "0" }, { 27, "0" }, { 28, "1" }, { 29, "0" }, { 30, "0" }, { 31, "0" }, { 32, "0" }, { 33, "0" },
    { 34, "0" }, { 35, "0" }, { 38, "15000" }, { 39, "15000" }, { 40, "0" }, { 41, "0" }, { 42, "0" },
    { OPT_DETECT_ALLTYPES, "0" }, { OPT_SCAN_TIMEOUTS, "" } };
#define OPTION_COUNT (int)(sizeof(option_defaults) / sizeof(option_defaults[0]))

typedef struct { char *name; int category, repairable; unsigned char *pattern; size_t length; } signature;
typedef struct { int refs; char version[32], date[16]; char *descr[13]; signature *sigs; int count; } sigdb;
typedef struct { char *options[OPTION_COUNT]; callback_fn callbacks[CB_COUNT]; sigdb *db; volatile int abort; } instance;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized, apc_initialized, oa_initialized;
static uint32_t oa_threads;
static sigdb *current_db;
static log_fn log_callback;
static int log_level;

/* ---- strings ---- */
static size_t wlen(const wchar16 *s) { size_t n = 0; while (s && s[n]) n++; return n; }

static char *to_utf8(const wchar16 *s, int path)
{
    size_t n = wlen(s), o = 0;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (path && c == '\\') c = '/';
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | (c >> 18); out[o++] = 0x80 | ((c >> 12) & 0x3F); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

static wchar16 *to_utf16(const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    wchar16 *out = malloc((strlen(s) + 1) * sizeof(wchar16)), *o = out;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0 && p[0] && p[1] && p[2]) { c = ((c & 7) << 18) | ((p[0] & 0x3F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F); p += 3; }
        else if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 0xF) << 12) | ((p[0] & 0x3F) << 6) | (p[1] & 0x3F); p += 2; }
        else if (c >= 0xC0 && p[0]) { c = ((c & 0x1F) << 6) | (p[0] & 0x3F); p += 1; }
        if (c >= 0x10000) { c -= 0x10000; *o++ = 0xD800 + (c >> 10); c = 0xDC00 + (c & 0x3FF); }
        *o++ = (wchar16)c;
    }
    *o = 0;
    return out;
}

static void log_message(int level, const char *format, ...)
{
    log_fn callback = log_callback;
    if (!callback || level < log_level) return;
    char text[1024];
    va_list args;
    va_start(args, format);
    vsnprintf(text, sizeof text, format, args);
    va_end(args);
    wchar16 *message = to_utf16(text);
    callback(level, message, NULL);
    free(message);
}

static int is_directory(const char *path) { struct stat st; return stat(path, &st) == 0 && S_ISDIR(st.st_mode); }

static unsigned char *read_file(const char *path, size_t *length)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    size_t size = 0, capacity = 65536, n;
    unsigned char *data = malloc(capacity);
    while ((n = fread(data + size, 1, capacity - size, f)) > 0)
        if ((size += n) == capacity) data = realloc(data, capacity *= 2);
    fclose(f);
    *length = size;
    return data;
}

/* ---- signature data ---- */
static void release_db(sigdb *db)
{
    if (!db || --db->refs > 0) return;
    for (int i = 0; i < db->count; i++) { free(db->sigs[i].name); free(db->sigs[i].pattern); }
    for (int i = 0; i < 13; i++) free(db->descr[i]);
    free(db->sigs);
    free(db);
}

static int category_of(const char *name)
{
    for (int i = 1; i < 13; i++) if (strcasecmp(name, category_names[i]) == 0) return i;
    return 0;
}

/* savapi.vdf: "version V", "date yyyyMMdd", "descr CATEGORY text", "sig NAME CATEGORY|none repairable|no HEX". */
static sigdb *load_db(const char *directory)
{
    char path[4096], line[4096];
    snprintf(path, sizeof path, "%s/savapi.vdf", directory);
    FILE *f = fopen(path, "r");
    if (!f) return NULL;
    sigdb *db = calloc(1, sizeof *db);
    db->refs = 1;
    while (fgets(line, sizeof line, f)) {
        char key[16], a[256], b[64], c[64], hex[2048];
        line[strcspn(line, "\r\n")] = 0;
        if (sscanf(line, "%15s", key) != 1 || key[0] == '#') continue;
        if (!strcmp(key, "version")) sscanf(line, "%*s %31s", db->version);
        else if (!strcmp(key, "date")) sscanf(line, "%*s %15s", db->date);
        else if (!strcmp(key, "descr") && sscanf(line, "%*s %63s", b) == 1 && category_of(b)) {
            const char *text = strstr(line, b) + strlen(b);
            free(db->descr[category_of(b)]);
            db->descr[category_of(b)] = strdup(text + strspn(text, " \t"));
        } else if (!strcmp(key, "sig") && sscanf(line, "%*s %255s %63s %63s %2047s", a, b, c, hex) == 4) {
            signature *s;
            db->sigs = realloc(db->sigs, (db->count + 1) * sizeof *db->sigs);
            s = &db->sigs[db->count++];
            s->name = strdup(a);
            s->category = category_of(b);
            s->repairable = !strcasecmp(c, "repairable");
            s->length = strlen(hex) / 2;
            s->pattern = malloc(s->length + 1);
            for (size_t i = 0; i < s->length; i++) sscanf(hex + 2 * i, "%2hhx", &s->pattern[i]);
        }
    }
    fclose(f);
    return db;
}

/* ---- instances and options ---- */
static int option_slot(int id)
{
    for (int i = 0; i < OPTION_COUNT; i++) if (option_defaults[i].id == id) return i;
    return -1;
}

static int option_on(instance *in, int id) { return !strcmp(in->options[option_slot(id)], "1"); }

static void set_option(instance *in, int slot, const char *value)
{
    free(in->options[slot]);
    in->options[slot] = strdup(value);
}

EXPORT int SAVAPI_create_instance(void *init, instance **out)
{
    (void)init;
    if (!out) return ST_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    if (!initialized) { pthread_mutex_unlock(&lock); return ST_NOT_INITIALIZED; }
    instance *in = calloc(1, sizeof *in);
    in->db = current_db;
    in->db->refs++;
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < OPTION_COUNT; i++) in->options[i] = strdup(option_defaults[i].value);
    *out = in;
    log_message(LOG_INFO, "instance created");
    return ST_SUCCESS;
}

EXPORT int SAVAPI_release_instance(instance **pin)
{
    if (!pin || !*pin) return ST_SUCCESS;
    instance *in = *pin;
    for (int i = 0; i < OPTION_COUNT; i++) free(in->options[i]);
    pthread_mutex_lock(&lock);
    release_db(in->db);
    pthread_mutex_unlock(&lock);
    free(in);
    *pin = NULL;
    return ST_SUCCESS;
}

EXPORT int SAVAPI_register_callback(instance *in, int type, callback_fn callback)
{
    if (!in || type < 0 || type >= CB_COUNT) return ST_INVALID_PARAMETER;
    in->callbacks[type] = callback;
    return ST_SUCCESS;
}

EXPORT int SAVAPI_unregister_callback(instance *in, int type, callback_fn callback)
{
    if (!in || type < 0 || type >= CB_COUNT) return ST_INVALID_PARAMETER;
    if (in->callbacks[type] == callback) in->callbacks[type] = NULL;
    return ST_SUCCESS;
}

EXPORT int SAVAPI_set(instance *in, int id, const wchar16 *value)
{
    int slot = option_slot(id);
    if (!in || !value) return ST_INVALID_PARAMETER;
    if (slot < 0) return ST_OPTION_NOT_SUPPORTED;
    char *text = to_utf8(value, 0);
    set_option(in, slot, text);
    if (id == OPT_DETECT_ALLTYPES && !strcmp(text, "1"))
        for (int i = 1; i < 13; i++) set_option(in, option_slot(category_detect[i]), "1");
    free(text);
    return ST_SUCCESS;
}

/* The read-only information options, answered from the engine and its signature data. */
static char *information(instance *in, int id)
{
    char text[64];
    for (int i = 1; i < 13; i++)
        if (id == category_descr[i]) return strdup(in->db->descr[i] ? in->db->descr[i] : "");
    switch (id) {
    case OPT_SAVAPI: return strdup("5.3.4.12");
    case OPT_AVE_VERSION: return strdup("8.3.70.4");
    case OPT_VDF_VERSION: return strdup(in->db->version);
    case OPT_VDF_DATE: return strdup(in->db->date);
    case OPT_PID: snprintf(text, sizeof text, "%d", (int)getpid()); return strdup(text);
    case OPT_VDFSIGCOUNT: snprintf(text, sizeof text, "%d", in->db->count); return strdup(text);
    case OPT_SELECTABLE_DETECT: {
        unsigned bits = 0;
        for (int i = 1; i < 13; i++) if (option_on(in, category_detect[i])) bits |= 1u << i;
        snprintf(text, sizeof text, "%u", bits);
        return strdup(text);
    }
    case OPT_MALWARE_NAMES_FILE: {
        size_t size = 1;
        for (int i = 0; i < in->db->count; i++) size += strlen(in->db->sigs[i].name) + 1;
        char *names = calloc(1, size);
        for (int i = 0; i < in->db->count; i++) strcat(strcat(names, in->db->sigs[i].name), "\n");
        return names;
    }
    }
    return NULL; /* no licence here: SAVAPI_OPTION_EXPIRE answers nothing */
}

EXPORT int SAVAPI_get(instance *in, int id, wchar16 *buffer, uint32_t *size)
{
    int slot = option_slot(id);
    if (!in || !size) return ST_INVALID_PARAMETER;
    char *text = slot >= 0 ? strdup(in->options[slot]) : information(in, id);
    if (!text) return ST_OPTION_NOT_SUPPORTED;
    wchar16 *value = to_utf16(text);
    uint32_t needed = (uint32_t)wlen(value) + 1;
    int status = ST_SUCCESS;
    if (!buffer || *size < needed) status = ST_BUFFER_TOO_SMALL;
    else memcpy(buffer, value, needed * sizeof(wchar16));
    *size = needed;
    free(value);
    free(text);
    return status;
}

/* ---- scanning ---- */
static int call(instance *in, int type, void *data)
{
    callback_fn callback = in->callbacks[type];
    callback_data cd = { type, 5, 0, NULL, data };
    return callback ? callback(&cd) : 0;
}

static const signature *match(instance *in, const unsigned char *data, size_t length)
{
    for (int i = 0; i < in->db->count; i++) {
        const signature *s = &in->db->sigs[i];
        if (s->category && !option_on(in, category_detect[s->category])) continue;
        if (s->length && memmem(data, length, s->pattern, s->length)) return s;
    }
    return NULL;
}

/* Copies the text after `from` up to a quote, space or '>' into a new string. */
static char *token_after(const unsigned char *from, const unsigned char *end)
{
    const unsigned char *p = from;
    char quote = (p < end && (*p == '"' || *p == '\'')) ? (char)*p++ : 0;
    const unsigned char *start = p;
    while (p < end && (quote ? *p != quote : (*p != ' ' && *p != '>' && *p != '"' && *p != '\'' && *p != '\n'))) p++;
    char *text = malloc(p - start + 1);
    memcpy(text, start, p - start);
    text[p - start] = 0;
    return text;
}

static void report_iframes(instance *in, const unsigned char *data, size_t length, file_details details)
{
    for (size_t i = 0; i + 7 < length; i++) {
        if (strncasecmp((const char *)data + i, "<iframe", 7)) continue;
        const unsigned char *end = memchr(data + i, '>', length - i);
        if (!end) return;
        for (const unsigned char *p = data + i; p + 4 <= end; p++) {
            if (strncasecmp((const char *)p, "src=", 4)) continue;
            char *url = token_after(p + 4, end);
            wchar16 *wide = to_utf16(url);
            content_data content = { 0, 0, details, wide };
            call(in, CB_CONTENT, &content);
            free(wide);
            free(url);
            break;
        }
    }
}

static char *find_url(const unsigned char *data, size_t length)
{
    const unsigned char *p = memmem(data, length, "http://", 7);
    const unsigned char *q = memmem(data, length, "https://", 8);
    if (!p || (q && q < p)) p = q;
    return p ? token_after(p, data + length) : NULL;
}

static const signature *scan_object(instance *in, const unsigned char *data, size_t length, const char *name,
                                    int type, uint32_t level, int *status);

static uint32_t rd16(const unsigned char *p) { return p[0] | p[1] << 8; }
static uint32_t rd32(const unsigned char *p) { return rd16(p) | rd16(p + 2) << 16; }

static int is_zip(const unsigned char *data, size_t length) { return length >= 22 && rd32(data) == 0x04034b50; }

/* Scans each member of a ZIP archive, stored or deflated, through its central directory. */
static const signature *scan_zip(instance *in, const unsigned char *b, size_t n, const char *archive, uint32_t level, int *status)
{
    const signature *found = NULL;
    size_t eocd = n - 22;
    while (eocd > 0 && rd32(b + eocd) != 0x06054b50) eocd--;
    if (rd32(b + eocd) != 0x06054b50) return NULL;
    size_t p = rd32(b + eocd + 16);
    for (uint32_t entry = rd16(b + eocd + 10); entry > 0 && *status != ST_ABORTED; entry--) {
        if (p + 46 > n || rd32(b + p) != 0x02014b50) break;
        uint32_t method = rd16(b + p + 10), csize = rd32(b + p + 20), usize = rd32(b + p + 24);
        uint32_t nlen = rd16(b + p + 28), offset = rd32(b + p + 42);
        char *name = malloc(strlen(archive) + nlen + 6);
        sprintf(name, "%s --> %.*s", archive, (int)nlen, (const char *)b + p + 46);
        p += 46 + nlen + rd16(b + p + 30) + rd16(b + p + 32);
        size_t start = offset + 30 + (offset + 30 <= n ? rd16(b + offset + 26) + rd16(b + offset + 28) : 0);
        unsigned char *member = NULL;
        if (name[strlen(name) - 1] != '/' && start + csize <= n) {
            if (method == 0) {
                member = malloc(csize + 1);
                memcpy(member, b + start, usize = csize);
            } else if (method == 8) {
                z_stream z = { 0 };
                member = malloc(usize + 1);
                z.next_in = (unsigned char *)b + start; z.avail_in = csize;
                z.next_out = member; z.avail_out = usize;
                if (inflateInit2(&z, -MAX_WBITS) != Z_OK || inflate(&z, Z_FINISH) != Z_STREAM_END) { free(member); member = NULL; }
                inflateEnd(&z);
            }
        }
        if (member) {
            const signature *s = scan_object(in, member, usize, name, FT_IN_ARCHIVE, level, status);
            if (!found) found = s;
            free(member);
        }
        free(name);
    }
    return found;
}

static malware_info describe(instance *in, const signature *s, wchar16 **strings)
{
    malware_info info = { 0 };
    if (!s) return info;
    strings[0] = to_utf16(s->name);
    strings[1] = to_utf16(s->category ? category_names[s->category] : "virus");
    strings[2] = to_utf16(s->category && in->db->descr[s->category] ? in->db->descr[s->category] : "Contains a recognition pattern");
    strings[3] = to_utf16("");
    info.name = strings[0]; info.type = strings[1]; info.message = strings[2]; info.app_flags = strings[3];
    info.removable = (uint32_t)s->repairable;
    return info;
}

/* One object: PreScan, progress, the archive's members, content, FileStatus, then ScanDetails. */
static const signature *scan_object(instance *in, const unsigned char *data, size_t length, const char *name,
                                    int type, uint32_t level, int *status)
{
    if (in->abort) { *status = ST_ABORTED; return NULL; }
    wchar16 *wide = to_utf16(name), *strings[4] = { 0 };
    file_details details = { wide, type, level };
    prescan_data prescan = { 0, details };
    const signature *found = NULL;
    int opened = 0;
    if (call(in, CB_PRESCAN, &prescan)) { free(wide); return NULL; }
    log_message(LOG_DEBUG, "scanning %s", name);
    if (option_on(in, OPT_SCAN_PROGRESS)) {
        wchar16 *message = to_utf16(name);
        progress_data progress = { 0, message };
        call(in, CB_PROGRESS, &progress);
        free(message);
    }
    if (is_zip(data, length) && option_on(in, OPT_ARCHIVE_SCAN) && level < (uint32_t)atoi(in->options[option_slot(OPT_ARCHIVE_MAX_REC)])) {
        details.type |= FT_ARCHIVE;
        prescan_data archive = { 0, details };
        if (!call(in, CB_ARCHIVE_OPEN, &archive)) {
            opened = 1;
            found = scan_zip(in, data, length, name, level + 1, status);
        }
    }
    if (!opened) found = match(in, data, length);
    if (option_on(in, OPT_IFRAMES_URL)) report_iframes(in, data, length, details);
    if (found) log_message(LOG_ALERT, "%s: %s", name, found->name);

    file_status_data result = { level == 0 ? 1 : 0, found ? 1 : 0, details, describe(in, found, strings), 0, 0 };
    call(in, CB_FILE_STATUS, &result);
    if (found && !opened && option_on(in, OPT_NOTIFY_ALERTURL)) {
        char *url = find_url(data, length);
        if (url) {
            wchar16 *wurl = to_utf16(url);
            alert_url_data alert = { wurl, details };
            scan_details_data report = { 0, 1, &alert };
            call(in, CB_SCAN_DETAILS, &report);
            free(wurl);
            free(url);
        }
    }
    if (found && !opened && found->repairable && option_on(in, OPT_NOTIFY_REPAIR)) {
        repairable_data repairable = { details, result.malware };
        scan_details_data report = { 0, 2, &repairable };
        call(in, CB_SCAN_DETAILS, &report);
    }
    for (int i = 0; i < 4; i++) free(strings[i]);
    free(wide);
    return found;
}

static int scan_path(instance *in, const char *path)
{
    size_t length;
    unsigned char *data = read_file(path, &length);
    if (!data) {
        wchar16 *wide = to_utf16(path);
        error_data error = { { wide, FT_REGULAR, 0 }, 0 /* Io */, 0 /* Error */, errno, NULL };
        log_message(LOG_ERROR, "%s: %s", path, strerror(errno));
        call(in, CB_ERROR, &error);
        free(wide);
        return ST_FILE_OPEN;
    }
    int status = ST_SUCCESS;
    scan_object(in, data, length, path, FT_REGULAR, 0, &status);
    free(data);
    return status;
}

EXPORT int SAVAPI_scan(instance *in, const wchar16 *file)
{
    if (!in || !file) return ST_INVALID_PARAMETER;
    in->abort = 0;
    char *path = to_utf8(file, 1);
    int status = scan_path(in, path);
    free(path);
    return status;
}

EXPORT int SAVAPI_send_signal(instance *in, uint32_t id, void *data)
{
    (void)data;
    if (!in) return ST_INVALID_PARAMETER;
    if (id != 1) return ST_NOT_SUPPORTED;
    in->abort = 1;
    return ST_SUCCESS;
}

/* ---- global ---- */
EXPORT int SAVAPI_get_version(savapi_version *version)
{
    if (!version) return ST_INVALID_PARAMETER;
    *version = (savapi_version){ 5, 3, 4, 12 };
    return ST_SUCCESS;
}

EXPORT int SAVAPI_set_log_callback(log_fn callback, int level, void *user_data)
{
    (void)user_data;
    log_level = level;
    log_callback = callback;
    return ST_SUCCESS;
}

EXPORT int SAVAPI_initialize(global_init *init)
{
    if (!init || !init->engine_dir) return ST_INVALID_PARAMETER;
    if (init->api_major != 5) return ST_NOT_SUPPORTED;
    char *engine = to_utf8(init->engine_dir, 1), *vdf = to_utf8(init->vdf_dir ? init->vdf_dir : init->engine_dir, 1);
    int status = ST_SUCCESS;
    pthread_mutex_lock(&lock);
    if (initialized) status = ST_ALREADY_INITIALIZED;
    else if (!is_directory(engine)) status = ST_ENGINE_NOT_FOUND;
    else if (!(current_db = load_db(vdf))) status = ST_VDF_NOT_FOUND;
    else initialized = 1;
    pthread_mutex_unlock(&lock);
    if (initialized && status == ST_SUCCESS) log_message(LOG_INFO, "initialized from %s, VDF %s", engine, current_db->version);
    free(engine);
    free(vdf);
    return status;
}

EXPORT int SAVAPI_uninitialize(void)
{
    pthread_mutex_lock(&lock);
    if (!initialized) { pthread_mutex_unlock(&lock); return ST_NOT_INITIALIZED; }
    release_db(current_db);
    current_db = NULL;
    initialized = apc_initialized = oa_initialized = 0;
    pthread_mutex_unlock(&lock);
    log_message(LOG_INFO, "uninitialized");
    return ST_SUCCESS;
}

EXPORT int SAVAPI_extract_malware_names(const wchar16 *directory)
{
    if (!directory) return ST_INVALID_PARAMETER;
    char *dir = to_utf8(directory, 1), path[4096];
    int status = ST_SUCCESS;
    FILE *f = NULL;
    snprintf(path, sizeof path, "%s/malware_names.dat", dir);
    pthread_mutex_lock(&lock);
    if (!initialized) status = ST_NOT_INITIALIZED;
    else if (!is_directory(dir)) status = ST_DIR_NOT_EXISTS;
    else if (!(f = fopen(path, "w"))) status = ST_FILE_CREATE;
    else for (int i = 0; i < current_db->count; i++) fprintf(f, "%s\n", current_db->sigs[i].name);
    pthread_mutex_unlock(&lock);
    if (f) fclose(f);
    free(dir);
    return status;
}

EXPORT int SAVAPI_APC_initialize(void *data)
{
    (void)data;
    if (!initialized) return ST_NOT_INITIALIZED;
    if (apc_initialized) return ST_APC_ALREADY_INITIALIZED;
    apc_initialized = 1;
    return ST_SUCCESS;
}

EXPORT int SAVAPI_APC_uninitialize(void)
{
    if (!apc_initialized) return ST_APC_NOT_INITIALIZED;
    apc_initialized = 0;
    return ST_SUCCESS;
}

/* ---- on-access ---- */
typedef int (*instance_callback)(instance *in);
typedef struct { const wchar16 *filename; uint32_t pid; const char *sid; uint64_t sid_len; } oa_file_result;
enum { OA_ALLOW, OA_DENY, OA_DELETE, OA_RENAME, OA_WIPE };

static instance **oa_instances;
static uint32_t oa_count, oa_next;
static instance_callback oa_uninit;
static int oa_scanning, oa_stop_pipe[2];
static pthread_t oa_thread;

/* Scans a file written or moved into a watched folder with one of the on-access instances and
   applies the verdict of its OnAccessFileResult callback to a detection. */
static void oa_scan(const char *path)
{
    size_t length, n = strlen(path);
    if (n > 9 && !strcmp(path + n - 9, ".infected")) return;
    unsigned char *data = read_file(path, &length);
    if (!data) return;
    instance *in = oa_instances[oa_next++ % oa_count];
    int status = ST_SUCCESS;
    const signature *found = scan_object(in, data, length, path, FT_REGULAR, 0, &status);
    free(data);
    if (!found) return;
    wchar16 *wide = to_utf16(path);
    oa_file_result result = { wide, 0, NULL, 0 };
    int verdict = call(in, CB_OA_FILE_RESULT, &result);
    free(wide);
    if (verdict == OA_DELETE) unlink(path);
    else if (verdict == OA_RENAME) {
        char *renamed = malloc(n + 10);
        rename(path, strcat(strcpy(renamed, path), ".infected"));
        free(renamed);
    } else if (verdict == OA_WIPE) {
        FILE *f = fopen(path, "r+b");
        if (f) {
            for (size_t i = 0; i < length; i++) fputc(0, f);
            fclose(f);
        }
        unlink(path);
    } else log_message(LOG_WARNING, "%s: %s, access %s", path, found->name, verdict == OA_DENY ? "denied" : "allowed");
}

/* There is no file-system filter driver here: the folders named in SAVAPI_OA_WATCH (separated
   by ':') are watched with inotify, from the start of the scan on. */
static char *oa_folders, *oa_names[64];
static int oa_inotify, oa_watches[64], oa_watch_count;

static void oa_add_watches(void)
{
    oa_folders = strdup(getenv("SAVAPI_OA_WATCH") ? getenv("SAVAPI_OA_WATCH") : "");
    oa_inotify = inotify_init1(0);
    oa_watch_count = 0;
    for (char *folder = strtok(oa_folders, ":"); folder && oa_watch_count < 64; folder = strtok(NULL, ":")) {
        oa_names[oa_watch_count] = folder;
        oa_watches[oa_watch_count++] = inotify_add_watch(oa_inotify, folder, IN_CLOSE_WRITE | IN_MOVED_TO);
    }
}

static void *oa_watch(void *unused)
{
    (void)unused;
    struct pollfd fds[2] = { { oa_inotify, POLLIN, 0 }, { oa_stop_pipe[0], POLLIN, 0 } };
    char buffer[65536] __attribute__((aligned(8))), path[8192];
    while (poll(fds, 2, -1) > 0 && !(fds[1].revents & POLLIN)) {
        ssize_t n = read(oa_inotify, buffer, sizeof buffer);
        for (char *p = buffer; n > 0 && p < buffer + n; p += sizeof(struct inotify_event) + ((struct inotify_event *)p)->len) {
            struct inotify_event *event = (struct inotify_event *)p;
            for (int i = 0; i < oa_watch_count; i++)
                if (oa_watches[i] == event->wd && event->len) {
                    snprintf(path, sizeof path, "%s/%s", oa_names[i], event->name);
                    oa_scan(path);
                }
        }
    }
    return NULL;
}

EXPORT int SAVAPI_OA_initialize(oa_init_data *data)
{
    if (!data) return ST_INVALID_PARAMETER;
    if (!initialized) return ST_NOT_INITIALIZED;
    if (oa_initialized) return ST_OA_INITIALIZED;
    oa_threads = data->threads_number;
    oa_initialized = 1;
    return ST_SUCCESS;
}

EXPORT int SAVAPI_OA_create_instances(instance_callback init, instance_callback uninit)
{
    if (!oa_initialized) return ST_OA_NOT_INITIALIZED;
    if (oa_instances) return ST_OA_INSTANCES_CREATED;
    oa_count = oa_threads ? oa_threads : 1;
    oa_instances = calloc(oa_count, sizeof *oa_instances);
    oa_uninit = uninit;
    for (uint32_t i = 0; i < oa_count; i++) {
        SAVAPI_create_instance(NULL, &oa_instances[i]);
        if (init) init(oa_instances[i]);
    }
    return ST_SUCCESS;
}

EXPORT int SAVAPI_OA_start_scan(void)
{
    if (!oa_initialized) return ST_OA_NOT_INITIALIZED;
    if (!oa_instances) return ST_OA_NO_INSTANCES_CREATED;
    if (oa_scanning) return ST_OA_SCAN_IN_PROGRESS;
    if (pipe(oa_stop_pipe)) return ST_OA_ERROR;
    oa_add_watches();
    pthread_create(&oa_thread, NULL, oa_watch, NULL);
    oa_scanning = 1;
    log_message(LOG_INFO, "on-access scanning started");
    return ST_SUCCESS;
}

EXPORT int SAVAPI_OA_stop_scan(void)
{
    if (!oa_initialized) return ST_OA_NOT_INITIALIZED;
    if (!oa_scanning) return ST_OA_NO_SCAN_IN_PROGRESS;
    if (write(oa_stop_pipe[1], "", 1) != 1) return ST_OA_ERROR;
    pthread_join(oa_thread, NULL);
    close(oa_stop_pipe[0]);
    close(oa_stop_pipe[1]);
    close(oa_inotify);
    free(oa_folders);
    oa_scanning = 0;
    log_message(LOG_INFO, "on-access scanning stopped");
    return ST_SUCCESS;
}

EXPORT int SAVAPI_OA_uninitialize(void)
{
    if (!oa_initialized) return ST_OA_NOT_INITIALIZED;
    if (oa_scanning) SAVAPI_OA_stop_scan();
    for (uint32_t i = 0; oa_instances && i < oa_count; i++) {
        if (oa_uninit) oa_uninit(oa_instances[i]);
        SAVAPI_release_instance(&oa_instances[i]);
    }
    free(oa_instances);
    oa_instances = NULL;
    oa_initialized = 0;
    return ST_SUCCESS;
}

/* Loads the signatures from the given folder; instances created before keep the ones they were
   created with, instances created after get the new ones. */
EXPORT int SAVAPI_reload_engine_ex(global_init *init)
{
    if (!init || !init->engine_dir) return ST_INVALID_PARAMETER;
    char *vdf = to_utf8(init->vdf_dir ? init->vdf_dir : init->engine_dir, 1);
    sigdb *db = load_db(vdf);
    int status = ST_SUCCESS;
    pthread_mutex_lock(&lock);
    if (!initialized) status = ST_NOT_INITIALIZED;
    else if (!db) status = ST_VDF_NOT_FOUND;
    else {
        release_db(current_db);
        current_db = db;
        db = NULL;
    }
    release_db(db);
    pthread_mutex_unlock(&lock);
    if (status == ST_SUCCESS) log_message(LOG_INFO, "engine reloaded from %s", vdf);
    free(vdf);
    return status;
}
