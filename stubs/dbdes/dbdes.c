/*
 * dbdes - plain stand-in for the native report designer and renderer "libdbdes" that
 * Utils.LibDBDes loads (outside code that is not rebuilt). DES_Load registers the InternalCall
 * methods of Utils.LibDBDes that the program reaches; the stand-in keeps the loaded form and its
 * parameters (GetParameter returns what SetParameter stored) and draws nothing.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/loader.h>
#include <mono/metadata/object.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct Param { char *name, *value; struct Param *next; } Param;

static Param *params;
static char *form;
static int level;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static Param *find(const char *name) {
    for (Param *p = params; p; p = p->next) if (!strcasecmp(p->name, name)) return p;
    return NULL;
}

static void ClearParameter(void) {
    pthread_mutex_lock(&lock);
    while (params) { Param *n = params->next; free(params->name); free(params->value); free(params); params = n; }
    pthread_mutex_unlock(&lock);
}

static void SetParameter(MonoString *name, MonoString *value) {
    char *n = mono_string_to_utf8(name), *v = value ? mono_string_to_utf8(value) : NULL;
    pthread_mutex_lock(&lock);
    Param *p = find(n);
    if (!p) { p = calloc(1, sizeof(Param)); p->name = strdup(n); p->next = params; params = p; }
    free(p->value);
    p->value = strdup(v ? v : "");
    pthread_mutex_unlock(&lock);
    mono_free(n);
    if (v) mono_free(v);
}

static MonoString *GetParameter(MonoString *name) {
    char *n = mono_string_to_utf8(name);
    pthread_mutex_lock(&lock);
    Param *p = find(n);
    MonoString *r = mono_string_new(mono_domain_get(), p ? p->value : "");
    pthread_mutex_unlock(&lock);
    mono_free(n);
    return r;
}

static MonoBoolean CheckParameter(MonoString *name) {
    char *n = mono_string_to_utf8(name);
    pthread_mutex_lock(&lock);
    int r = find(n) != NULL;
    pthread_mutex_unlock(&lock);
    mono_free(n);
    return r;
}

/* the form comes as bytes; the stand-in keeps it but does not lay it out */
static void OpenBuf(MonoArray *buf, MonoString *titel) {
    pthread_mutex_lock(&lock);
    free(form);
    form = NULL;
    if (buf) {
        int l = (int)mono_array_length(buf);
        form = malloc(l + 1);
        memcpy(form, mono_array_addr_with_size(buf, 1, 0), l);
        form[l] = 0;
    }
    pthread_mutex_unlock(&lock);
}

static void Nichts(void) { }
static void PlatzhalterInfo(MonoString *info) { }
static void PrintPart2(double vOffset, double hOffset, int seite) { }
static void Anwender(MonoString *anwender, MonoBoolean demo) { }

EXPORT void DES_Load(void) {
    mono_add_internal_call("Utils.LibDBDes::OpenBuf", (const void *)OpenBuf);
    mono_add_internal_call("Utils.LibDBDes::ClearParameter", (const void *)ClearParameter);
    mono_add_internal_call("Utils.LibDBDes::SetParameter", (const void *)SetParameter);
    mono_add_internal_call("Utils.LibDBDes::GetParameter", (const void *)GetParameter);
    mono_add_internal_call("Utils.LibDBDes::CheckParameter", (const void *)CheckParameter);
    mono_add_internal_call("Utils.LibDBDes::PreparePrint", (const void *)Nichts);
    mono_add_internal_call("Utils.LibDBDes::Print", (const void *)Nichts);
    mono_add_internal_call("Utils.LibDBDes::PlatzhalterInfo", (const void *)PlatzhalterInfo);
    mono_add_internal_call("Utils.LibDBDes::PrintPart2", (const void *)PrintPart2);
    mono_add_internal_call("Utils.LibDBDes::Anwender", (const void *)Anwender);
}

EXPORT void DES_SetLevel(int l) { level = l; }
