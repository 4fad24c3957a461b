/* Stand-in for the Windows user32/kernel32 functions the program calls
   (Global/Declare.cs), for running under Mono on Linux.
   Auto_Tuning.exe.config maps kernel32/user32 to this library with <dllmap>. */
#include <ctype.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <time.h>

typedef uint16_t wchar;  /* UTF-16 unit, as Mono passes CharSet.Unicode strings */
typedef void *P;         /* opaque Mono pointer */

/* ---- kernel32: performance counter, in 100 ns ticks ---- */

#define QPF 10000000LL

short QueryPerformanceFrequency(long long *f) { *f = QPF; return 1; }

short QueryPerformanceCounter(long long *c)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    *c = t.tv_sec * QPF + t.tv_nsec / 100;
    return 1;
}

/* ---- kernel32: GetPrivateProfileString ---- */

/* UTF-16 -> UTF-8 into out[n]; NULL stays NULL. */
static char *to_utf8(const wchar *s, char *out, size_t n)
{
    static const unsigned char lead[] = { 0, 0, 0xC0, 0xE0, 0xF0 };
    size_t o = 0;
    if (!s) return NULL;
    for (; *s && o + 5 < n; s++) {
        uint32_t c = *s;
        int len, i;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        len = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        for (i = len - 1; i > 0; i--, c >>= 6) out[o + i] = 0x80 | (c & 0x3F);
        out[o] = lead[len] | c;
        o += len;
    }
    out[o] = 0;
    return out;
}

/* UTF-8 -> UTF-16 into out[n], truncated and NUL-terminated; returns units written. */
static int to_utf16(const char *s, wchar *out, int n)
{
    const unsigned char *p = (const unsigned char *)s;
    int o = 0;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        for (; more && (*p & 0xC0) == 0x80; more--) c = c << 6 | (*p++ & 0x3F);
        if (o + 1 + (c >= 0x10000) > n - 1) break;
        if (c >= 0x10000) {
            out[o++] = 0xD800 + ((c - 0x10000) >> 10);
            c = 0xDC00 + (c & 0x3FF);
        }
        out[o++] = c;
    }
    out[o] = 0;
    return o;
}

static char *trim(char *s)
{
    char *e = s + strlen(s);
    while (isspace((unsigned char)*s)) s++;
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Finds key= in [section] (case-insensitive, trimmed) and copies its value,
   else the default, into ret[size]; returns the chars copied. */
int GetPrivateProfileString(const wchar *section, const wchar *key, const wchar *def,
                            wchar *ret, int size, const wchar *file)
{
    char sec[1024], k[1024], path[4096], line[4096], *val = NULL;
    int in = 0, n = 0;
    FILE *f = NULL;
    if (!ret || size <= 0) return 0;
    if (to_utf8(section, sec, sizeof sec) && to_utf8(key, k, sizeof k) &&
        to_utf8(file, path, sizeof path) && (f = fopen(path, "r"))) {
        trim(sec);
        trim(k);
        while (!val && fgets(line, sizeof line, f)) {
            char *s = trim(line), *e;
            if (!strncmp(s, "\xEF\xBB\xBF", 3)) s += 3;  /* UTF-8 BOM */
            if (*s == '[') {
                if ((e = strchr(s, ']'))) *e = 0;
                in = !strcasecmp(trim(s + 1), sec);
            } else if (in && (e = strchr(s, '='))) {
                *e = 0;
                if (!strcasecmp(trim(s), k)) val = trim(e + 1);
            }
        }
        fclose(f);
    }
    if (val) {
        size_t len = strlen(val);  /* Windows drops one pair of enclosing quotes */
        if (len >= 2 && (*val == '"' || *val == '\'') && val[len - 1] == *val) {
            val[len - 1] = 0;
            val++;
        }
        return to_utf16(val, ret, size);
    }
    while (def && def[n] && n < size - 1) ret[n] = def[n], n++;
    while (n > 0 && ret[n - 1] == ' ') n--;  /* as Windows, trailing blanks of the default go */
    ret[n] = 0;
    return n;
}

/* ---- user32: SendMessage ----
   Runs Mono's internal XplatUI.SendMessage through Control.FromHandle(hWnd).Invoke,
   so the window's WndProc handles the message on the UI thread while the caller
   waits, as on Windows. Mono's embedding API is found in the mono executable. */

#define MONO_FUNCS(X)                                                  \
    X(P, mono_threads_enter_gc_unsafe_region, (P *))                   \
    X(void, mono_threads_exit_gc_unsafe_region, (P, P *))              \
    X(P, mono_domain_get, (void))                                      \
    X(P, mono_image_loaded, (const char *))                            \
    X(P, mono_get_corlib, (void))                                      \
    X(P, mono_get_object_class, (void))                                \
    X(P, mono_get_intptr_class, (void))                                \
    X(P, mono_class_from_name, (P, const char *, const char *))        \
    X(P, mono_class_get_method_from_name, (P, const char *, int))      \
    X(P, mono_method_get_object, (P, P, P))                            \
    X(P, mono_reflection_type_from_name, (char *, P))                  \
    X(P, mono_type_get_object, (P, P))                                 \
    X(P, mono_runtime_invoke, (P, P, void **, P *))                    \
    X(uint32_t, mono_gchandle_new, (P, int))                           \
    X(P, mono_gchandle_get_target, (uint32_t))                         \
    X(P, mono_value_box, (P, P, void *))                               \
    X(P, mono_array_new, (P, P, uintptr_t))                            \
    X(char *, mono_array_addr_with_size, (P, int, uintptr_t))          \
    X(void, mono_gc_wbarrier_set_arrayref, (P, void *, P))             \
    X(void *, mono_object_unbox, (P))

#define DECLARE(r, name, args) static r(*name) args;
MONO_FUNCS(DECLARE)

static pthread_once_t load_once = PTHREAD_ONCE_INIT;
static pthread_mutex_t init_lock = PTHREAD_MUTEX_INITIALIZER;
static int loaded;
static P domain, msg_class, from_handle, invoke;
static uint32_t sender;  /* GC handle of the Func<IntPtr, Msg, IntPtr, IntPtr, IntPtr> over XplatUI.SendMessage */

static void load(void)
{
#define LOAD(r, name, args) if (!(*(void **)&name = dlsym(RTLD_DEFAULT, #name))) return;
    MONO_FUNCS(LOAD)
    loaded = 1;
}

static void init(void)
{
    char func[] = "System.Func`5[[System.IntPtr],[System.Windows.Forms.Msg, System.Windows.Forms],"
                  "[System.IntPtr],[System.IntPtr],[System.IntPtr]]";
    P swf, xplat, control, create, type, args[2], d, exc = NULL;
    domain = mono_domain_get();
    sender = 0;
    if (!(swf = mono_image_loaded("System.Windows.Forms"))) return;
    xplat = mono_class_from_name(swf, "System.Windows.Forms", "XplatUI");
    control = mono_class_from_name(swf, "System.Windows.Forms", "Control");
    msg_class = mono_class_from_name(swf, "System.Windows.Forms", "Msg");
    from_handle = mono_class_get_method_from_name(control, "FromHandle", 1);
    invoke = mono_class_get_method_from_name(control, "Invoke", 2);
    create = mono_class_get_method_from_name(
        mono_class_from_name(mono_get_corlib(), "System", "Delegate"), "CreateDelegate", 2);
    type = mono_reflection_type_from_name(func, NULL);
    if (!xplat || !msg_class || !from_handle || !invoke || !create || !type) return;
    /* Delegate.CreateDelegate(typeof(Func<...>), XplatUI.SendMessage) */
    args[0] = mono_type_get_object(domain, type);
    args[1] = mono_method_get_object(domain, mono_class_get_method_from_name(xplat, "SendMessage", 4), xplat);
    d = mono_runtime_invoke(create, NULL, args, &exc);
    if (d && !exc) sender = mono_gchandle_new(d, 1);
}

/* Control.FromHandle(hwnd).Invoke(sender, hwnd, msg, w, l) */
static int send(P hwnd, int msg, intptr_t w, intptr_t l)
{
    P ctl, arr, res, vals[4], args[2], exc = NULL;
    int i;
    args[0] = &hwnd;
    ctl = mono_runtime_invoke(from_handle, NULL, args, &exc);
    if (!ctl || exc) return 0;
    vals[0] = mono_value_box(domain, mono_get_intptr_class(), &hwnd);
    vals[1] = mono_value_box(domain, msg_class, &msg);
    vals[2] = mono_value_box(domain, mono_get_intptr_class(), &w);
    vals[3] = mono_value_box(domain, mono_get_intptr_class(), &l);
    arr = mono_array_new(domain, mono_get_object_class(), 4);
    for (i = 0; i < 4; i++)
        mono_gc_wbarrier_set_arrayref(arr, mono_array_addr_with_size(arr, sizeof(P), i), vals[i]);
    args[0] = mono_gchandle_get_target(sender);
    args[1] = arr;
    res = mono_runtime_invoke(invoke, ctl, args, &exc);
    return res && !exc ? (int)*(intptr_t *)mono_object_unbox(res) : 0;
}

int SendMessage(P hwnd, int msg, int wparam, intptr_t lparam)
{
    P stack, cookie;
    int r;
    pthread_once(&load_once, load);
    if (!loaded) return 0;
    /* P/Invoke callers arrive GC-safe; the embedding API must run GC-unsafe */
    cookie = mono_threads_enter_gc_unsafe_region(&stack);
    pthread_mutex_lock(&init_lock);  /* once per application domain (the test runner has its own) */
    if (mono_domain_get() != domain) init();
    pthread_mutex_unlock(&init_lock);
    r = sender ? send(hwnd, msg, wparam, lparam) : 0;
    mono_threads_exit_gc_unsafe_region(cookie, &stack);
    return r;
}
