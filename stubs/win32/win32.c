/* Stand-in for the Windows calls that HyperVRemoteTools makes (advapi32, kernel32, userenv, ole32),
   for running it under Mono on Linux. No sign-in, integrity level or console session: a process runs
   as this process's own user, started through Mono's System.Diagnostics.Process so that Mono can wait
   on its handle. The firewall is a rule list in memory that prints what is added. The trailing HRESULT*
   that Mono passes to a COM method without [PreserveSig] is not read. */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <mono/jit/jit.h>
#include <mono/metadata/assembly.h>

typedef uint16_t u16;
extern char **environ;

static int tokens;

int LogonUserW(u16 *user, u16 *domain, u16 *password, int type, int provider, void **token)
{
    if (!user || !*user) {
        errno = 1326; /* ERROR_LOGON_FAILURE */
        return 0;
    }
    *token = (void *)(intptr_t)__sync_add_and_fetch(&tokens, 1);
    return 1;
}

int SetTokenInformation(void *token, int cls, void *info, unsigned len) { return 1; }

unsigned WTSGetActiveConsoleSessionId(void) { return 1; }

int CreateEnvironmentBlock(u16 **block, void *token, int inherit)
{
    size_t n = 2;
    for (char **e = environ; *e; e++)
        n += strlen(*e) + 1;
    u16 *p = *block = calloc(n, sizeof(u16));
    for (char **e = environ; *e; e++, p++)
        for (char *c = *e; *c; c++)
            *p++ = (unsigned char)*c;
    return 1;
}

int DestroyEnvironmentBlock(void *block)
{
    free(block);
    return 1;
}

/* Processes: Mono's handle of each started System.Diagnostics.Process, kept alive by a GC handle. */
typedef struct Proc { void *handle; uint32_t gc; int terminated; unsigned code; struct Proc *next; } Proc;
static Proc *procs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static Proc *find(void *handle, int unlink)
{
    pthread_mutex_lock(&lock);
    Proc **p = &procs, *found;
    while (*p && (*p)->handle != handle)
        p = &(*p)->next;
    if ((found = *p) && unlink)
        *p = found->next;
    pthread_mutex_unlock(&lock);
    return found;
}

static MonoObject *call(MonoObject *o, const char *name, int n, void *arg, MonoObject **exc)
{
    MonoMethod *m = mono_class_get_method_from_name(mono_object_get_class(o), name, n);
    return mono_runtime_invoke(m, o, &arg, exc);
}

#define UNBOX(type, o) (*(type *)mono_object_unbox(o))

typedef struct { void *hProcess, *hThread; uint32_t dwProcessId, dwThreadId; } PROCESS_INFORMATION;

int CreateProcessAsUserW(void *token, u16 *app, u16 *cmd, void *pa, void *ta, int inherit, unsigned flags,
                         void *env, u16 *dir, void *si, PROCESS_INFORMATION *pi)
{
    static MonoClass *cls;
    MonoDomain *domain = mono_domain_get();
    MonoObject *exc = NULL;
    MonoBoolean no = 0;
    if (!cls)
        cls = mono_class_from_name(mono_assembly_get_image(mono_assembly_load_with_partial_name("System", NULL)),
                                   "System.Diagnostics", "Process");

    int quoted = *cmd == '"';
    u16 *file = cmd + quoted, *args = file;
    while (*args && (quoted ? *args != '"' : *args != ' ' && *args != '\t'))
        args++;
    MonoString *name = mono_string_new_utf16(domain, file, args - file);
    if (*args == '"')
        args++;
    while (*args == ' ' || *args == '\t')
        args++;
    int len = 0;
    while (args[len])
        len++;

    MonoObject *o = mono_object_new(domain, cls);
    mono_runtime_object_init(o);
    MonoObject *info = call(o, "get_StartInfo", 0, NULL, &exc);
    call(info, "set_FileName", 1, name, &exc);
    call(info, "set_Arguments", 1, mono_string_new_utf16(domain, args, len), &exc);
    call(info, "set_UseShellExecute", 1, &no, &exc);
    call(o, "Start", 0, NULL, &exc);
    if (exc) {
        MonoMethod *m = mono_class_get_method_from_name(mono_object_get_class(exc), "get_NativeErrorCode", 0);
        errno = m ? UNBOX(int, mono_runtime_invoke(m, exc, NULL, NULL)) : EINVAL;
        return 0;
    }

    Proc *p = calloc(1, sizeof(Proc));
    p->handle = pi->hProcess = UNBOX(void *, call(o, "get_Handle", 0, NULL, &exc));
    pi->hThread = NULL;
    pi->dwProcessId = UNBOX(int, call(o, "get_Id", 0, NULL, &exc));
    pi->dwThreadId = 0;
    p->gc = mono_gchandle_new(o, 0);
    pthread_mutex_lock(&lock);
    p->next = procs;
    procs = p;
    pthread_mutex_unlock(&lock);
    return 1;
}

int GetExitCodeProcess(void *handle, unsigned *code)
{
    Proc *p = find(handle, 0);
    MonoObject *exc = NULL;
    if (!p) {
        errno = 6; /* ERROR_INVALID_HANDLE */
        return 0;
    }
    MonoObject *o = mono_gchandle_get_target(p->gc);
    if (!UNBOX(MonoBoolean, call(o, "get_HasExited", 0, NULL, &exc)))
        *code = 259; /* STILL_ACTIVE */
    else
        *code = p->terminated ? p->code : UNBOX(int, call(o, "get_ExitCode", 0, NULL, &exc));
    return 1;
}

int TerminateProcess(void *handle, unsigned code)
{
    Proc *p = find(handle, 0);
    MonoObject *exc = NULL;
    if (p)
        call(mono_gchandle_get_target(p->gc), "Kill", 0, NULL, &exc);
    if (!p || exc) {
        errno = 5; /* ERROR_ACCESS_DENIED */
        return 0;
    }
    p->code = code;
    p->terminated = 1;
    return 1;
}

int CloseHandle(void *handle)
{
    Proc *p = find(handle, 1);
    if (p) {
        mono_gchandle_free(p->gc);
        free(p);
    }
    return 1;
}

/* Windows' firewall: HNetCfg.FwPolicy2 and HNetCfg.FWRule, with the slots that the tool calls. */
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
static const GUID policyClass = {0xE2B3C97F, 0x6AE1, 0x41AC, {0x81, 0x7A, 0xF6, 0xF9, 0x21, 0x66, 0xD7, 0xDD}};
static const GUID ruleClass = {0x2C5BC43E, 0x3369, 0x4C33, {0xAB, 0x0C, 0xBE, 0x94, 0x69, 0x67, 0x7A, 0xF4}};

typedef struct Rule { void **vtable; char *name, *ports; int protocol, direction, action, enabled, profiles; struct Rule *next; } Rule;
typedef struct { void **vtable; } Object;
static Rule *rules;

static char *narrow(u16 *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *r = malloc(n + 1);
    for (r[n] = 0; n--;)
        r[n] = s[n] < 0x80 ? s[n] : '?';
    return r;
}

static int QueryInterface(void *o, void *iid, void **out)
{
    *out = o;
    return 0;
}

static int AddRef(void *o) { return 1; }

static int putName(Rule *r, u16 *s) { free(r->name); r->name = narrow(s); return 0; }
static int putPorts(Rule *r, u16 *s) { free(r->ports); r->ports = narrow(s); return 0; }
static int putProtocol(Rule *r, int v) { r->protocol = v; return 0; }
static int putDirection(Rule *r, int v) { r->direction = v; return 0; }
static int putEnabled(Rule *r, short v) { r->enabled = v != 0; return 0; }
static int putProfiles(Rule *r, int v) { r->profiles = v; return 0; }
static int putAction(Rule *r, int v) { r->action = v; return 0; }

static int Remove(void *o, u16 *name)
{
    char *n = narrow(name);
    for (Rule **r = &rules; *r; r = &(*r)->next)
        if ((*r)->name && !strcmp((*r)->name, n)) {
            *r = (*r)->next;
            break;
        }
    free(n);
    return 0;
}

static int Add(void *o, Rule *r)
{
    r->next = rules;
    rules = r;
    printf("firewall: rule \"%s\" %s %s %s %s\n", r->name, r->action ? "allows" : "blocks",
           r->protocol == 6 ? "tcp" : r->protocol == 17 ? "udp" : "any", r->ports ? r->ports : "*",
           r->direction == 1 ? "in" : "out");
    fflush(stdout);
    return 0;
}

static void *rulesTable[10] = {QueryInterface, AddRef, AddRef, [8] = Add, [9] = Remove};
static Object rulesObject = {rulesTable};

static int getRules(void *o, Object **out)
{
    *out = &rulesObject;
    return 0;
}

static void *policyTable[19] = {QueryInterface, AddRef, AddRef, [18] = getRules};
static void *ruleTable[43] = {QueryInterface, AddRef, AddRef, [8] = putName, [16] = putProtocol, [18] = putPorts,
                              [28] = putDirection, [34] = putEnabled, [38] = putProfiles, [42] = putAction};
static Object policy = {policyTable};

int CoCreateInstance(const GUID *clsid, void *outer, unsigned context, const GUID *iid, void **out)
{
    if (!memcmp(clsid, &policyClass, sizeof(GUID))) {
        *out = &policy;
    } else if (!memcmp(clsid, &ruleClass, sizeof(GUID))) {
        Rule *r = calloc(1, sizeof(Rule));
        r->vtable = ruleTable;
        *out = r;
    } else {
        return 0x80040154; /* REGDB_E_CLASSNOTREG */
    }
    return 0;
}
