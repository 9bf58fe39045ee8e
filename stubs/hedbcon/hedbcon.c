/*
 * hedbcon - replacement of the native database connector "hedbcon" (outside code that is not
 * available). It registers, with mono_add_internal_call, the InternalCall methods of
 * DBTools.Datenbank, DBTools.Recordset, DBTools.PreparedStatement, DBTools.dConv and DBTools.Cfg
 * that the program calls, and does their work against a Firebird server through Firebird's
 * client library (fbclient, legacy ISC API).
 *
 * - Value slots (dConv): per thread, type codes 0 null, 1 int, 2 float, 3 double, 4 numeric,
 *   5 date (OLE automation day number), 6 text, 7 bool, 8 bytes.
 * - Transactions: every connection holds one read-committed transaction. Outside BeginTrans (and
 *   without smart commit) each writing statement is committed at once (commit retaining);
 *   Commit/Rollback(keep) end the work since the last commit, keep = retaining. PushTrans/PopTrans
 *   use savepoints.
 * - BLOBs: a BLOB column reads as its blob id "blob:HIGH:LOW"; such an id written into a BLOB
 *   column or parameter is taken as the blob, other text becomes the blob's content. Compressed
 *   blobs (flag) are zlib streams behind a 4 byte mark.
 * - "Boolean" used as a type in DDL names the domain D_BOOLEAN (SMALLINT, -1/0), as BOOLEAN is a
 *   reserved word in Firebird 3 (FB_PatchFB5); FB_FeldType reports that domain as BOOLEAN.
 */
#include <ibase.h>
#include <iconv.h>
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <zlib.h>
#include <mono/metadata/appdomain.h>
#include <mono/metadata/class.h>
#include <mono/metadata/exception.h>
#include <mono/metadata/loader.h>
#include <mono/metadata/object.h>

#define EXPORT __attribute__((visibility("default")))

/* ------------------------------------------------------------------ values */

typedef struct Var {
    int type;          /* 0 null,1 int,2 float,3 double,4 numeric,5 date,6 text,7 bool,8 bytes */
    int i;
    double d;
    char *s;           /* text (UTF-8, 0-terminated) or bytes */
    int len;
} Var;

static void var_clear(Var *v) {
    if (v->s) free(v->s);
    memset(v, 0, sizeof(Var));
}

static void var_copy(Var *dst, const Var *src) {
    var_clear(dst);
    *dst = *src;
    if (src->s) {
        dst->s = malloc(src->len + 1);
        memcpy(dst->s, src->s, src->len);
        dst->s[src->len] = 0;
    }
}

static void var_set_text(Var *v, const char *s, int len) {
    var_clear(v);
    if (!s) return;
    if (len < 0) len = (int)strlen(s);
    v->type = 6;
    v->s = malloc(len + 1);
    memcpy(v->s, s, len);
    v->s[len] = 0;
    v->len = len;
}

static void var_set_bytes(Var *v, const void *b, int len) {
    var_set_text(v, b, len);
    v->type = 8;
}

static void var_set_int(Var *v, int i) { var_clear(v); v->type = 1; v->i = i; v->d = i; }
static void var_set_double(Var *v, int type, double d) { var_clear(v); v->type = type; v->d = d; v->i = (int)lround(d); }

/* OLE automation date <-> Firebird date (days since 1858-11-17) and time (1/10000 s) */
#define OA_BASE 15018
static double oa_from_fb(int days, unsigned int time) {
    double t = time / 864000000.0;
    int oa = days - OA_BASE;
    return oa < 0 && t > 0 ? oa - t : oa + t;
}
static void oa_to_fb(double oa, int *days, unsigned int *time) {
    double ip = trunc(oa);
    double frac = fabs(oa - ip);
    unsigned int t = (unsigned int)llround(frac * 864000000.0);
    if (t >= 864000000u) { t = 0; ip += oa < 0 ? -1 : 1; }
    *days = (int)ip + OA_BASE;
    *time = t;
}

static void civil_from_days(long z, int *y, int *m, int *d) {
    z += 719468;
    long era = (z >= 0 ? z : z - 146096) / 146097;
    unsigned doe = (unsigned)(z - era * 146097);
    unsigned yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    long yy = (long)yoe + era * 400;
    unsigned doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    unsigned mp = (5 * doy + 2) / 153;
    *d = (int)(doy - (153 * mp + 2) / 5 + 1);
    *m = (int)(mp < 10 ? mp + 3 : mp - 9);
    *y = (int)(yy + (*m <= 2));
}

/* text form of a value: what GetVarString and the Get*String calls return */
static char *var_to_text(const Var *v) {
    char buf[64];
    switch (v->type) {
    case 0: return NULL;
    case 1: case 7: snprintf(buf, sizeof buf, "%d", v->i); break;
    case 2: case 3: case 4: snprintf(buf, sizeof buf, "%.15g", v->d); break;
    case 5: {
        int days; unsigned int t; int y, m, d;
        oa_to_fb(v->d, &days, &t);
        civil_from_days(days - 40587 + 0L + 0, &y, &m, &d); /* MJD 40587 = 1970-01-01 */
        unsigned int sec = t / 10000;
        if (sec == 0) snprintf(buf, sizeof buf, "%02d.%02d.%04d", d, m, y);
        else snprintf(buf, sizeof buf, "%02d.%02d.%04d %02u:%02u:%02u", d, m, y, sec / 3600, sec / 60 % 60, sec % 60);
        break;
    }
    default: {
        char *r = malloc(v->len + 1);
        memcpy(r, v->s, v->len);
        r[v->len] = 0;
        return r;
    }
    }
    return strdup(buf);
}

static int var_to_int(const Var *v) {
    switch (v->type) {
    case 0: return 0;
    case 1: case 7: return v->i;
    case 2: case 3: case 4: case 5: return (int)lround(v->d);
    default: return v->s ? (int)lround(strtod(v->s, NULL)) : 0;
    }
}

static double var_to_double(const Var *v) {
    switch (v->type) {
    case 0: return 0;
    case 1: case 7: return v->i;
    case 2: case 3: case 4: case 5: return v->d;
    default: return v->s ? strtod(v->s, NULL) : 0;
    }
}

/* per-thread value slots of dConv */
static __thread Var *slots;
static __thread int capslots;   /* allocated */
static __thread int nslots;     /* in use: what AllocVars asked for, or up to the highest slot written */

static void slots_alloc(int n) {
    for (int i = 0; i < capslots; i++) var_clear(&slots[i]);
    if (n > capslots) {
        slots = realloc(slots, sizeof(Var) * n);
        memset(slots + capslots, 0, sizeof(Var) * (n - capslots));
        capslots = n;
    }
    nslots = n;
}

static Var *slot(int i) {
    if (i >= capslots) {
        slots = realloc(slots, sizeof(Var) * (i + 1));
        memset(slots + capslots, 0, sizeof(Var) * (i + 1 - capslots));
        capslots = i + 1;
    }
    if (i >= nslots) nslots = i + 1;
    return &slots[i];
}

/* ------------------------------------------------------------------ log */

#define LOG_MAX 65536
static char logbuf[LOG_MAX];
static int loglen;
static pthread_mutex_t logmutex = PTHREAD_MUTEX_INITIALIZER;

static void log_add(const char *fmt, ...) {
    char line[2048];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(line, sizeof line - 1, fmt, ap);
    va_end(ap);
    strcat(line, "\n");
    int l = (int)strlen(line);
    pthread_mutex_lock(&logmutex);
    if (loglen + l > LOG_MAX) {
        int drop = loglen + l - LOG_MAX + LOG_MAX / 4;
        if (drop > loglen) drop = loglen;
        memmove(logbuf, logbuf + drop, loglen - drop);
        loglen -= drop;
    }
    memcpy(logbuf + loglen, line, l);
    loglen += l;
    pthread_mutex_unlock(&logmutex);
    if (getenv("HEDBCON_LOG")) fputs(line, stderr);
}

/* ------------------------------------------------------------------ mono helpers */

static char *mstr(MonoString *s) { return s ? mono_string_to_utf8(s) : NULL; }
static void mfree(char *s) { if (s) mono_free(s); }
static MonoString *newstr(const char *s) { return s ? mono_string_new(mono_domain_get(), s) : NULL; }

static MonoArray *newbytes(const void *b, int len) {
    MonoArray *a = mono_array_new(mono_domain_get(), mono_get_byte_class(), len);
    if (len) memcpy(mono_array_addr_with_size(a, 1, 0), b, len);
    return a;
}

__attribute__((noreturn)) static void raise_msg(const char *msg) {
    log_add("Exception: %s", msg);
    mono_raise_exception(mono_exception_from_name_msg(mono_get_corlib(), "System", "Exception", msg));
    __builtin_unreachable();
}

/* ------------------------------------------------------------------ connection */

typedef struct Dom { char *key; char *domain; struct Dom *next; } Dom;

typedef struct Conn {
    isc_db_handle db;
    isc_tr_handle tr;
    int explicit_tx;       /* inside BeginTrans */
    int smart;             /* smart commit: commit only through DoSmartCommit */
    int sp_depth;          /* PushTrans depth */
    int sp_saved[64];
    int utf8;
    iconv_t to_db, from_db;
    char name[512], host[256], path[400];
    Dom *dom;
    unsigned char *buf; long buflen;   /* bLoadFromFile / bSave */
    pthread_mutex_t lock;
} Conn;

static __thread char errbuf[2048];
static __thread char terr[2048];

/* keeps Firebird's last message (and the statement, if given) in errbuf, before cleanup can
   overwrite terr */
static void fb_fehler(const char *sql) {
    if (sql) snprintf(errbuf, sizeof errbuf, "%s\n%s", terr, sql);
    else snprintf(errbuf, sizeof errbuf, "%s", terr);
}

/* raises Firebird's last message */
__attribute__((noreturn)) static void raise_fb(void) {
    fb_fehler(NULL);
    raise_msg(errbuf);
}

/* Firebird's message of a failed call into terr; returns 1 if the status holds an error */
static int fb_failed(ISC_STATUS *st) {
    if (st[0] == 1 && st[1]) {
        const ISC_STATUS *p = st;
        char part[512];
        terr[0] = 0;
        while (fb_interpret(part, sizeof part, &p)) {
            if (terr[0]) strncat(terr, " - ", sizeof terr - strlen(terr) - 1);
            strncat(terr, part, sizeof terr - strlen(terr) - 1);
        }
        return 1;
    }
    return 0;
}

static char *conv(iconv_t cd, const char *s, int len, int *outlen) {
    size_t inl = len, outl = len * 4 + 4;
    char *out = malloc(outl), *o = out;
    char *in = (char *)s;
    if (cd == (iconv_t)-1 || iconv(cd, &in, &inl, &o, &outl) == (size_t)-1) {
        memcpy(out, s, len);
        o = out + len;
    }
    *o = 0;
    *outlen = (int)(o - out);
    return out;
}

/* text from the program (UTF-8) into the connection's character set, and back */
static char *to_db(Conn *c, const char *s, int *len) {
    int l = (int)strlen(s);
    if (c->utf8) { *len = l; return strdup(s); }
    return conv(c->to_db, s, l, len);
}
static char *from_db(Conn *c, const char *s, int len) {
    int l;
    if (c->utf8) { char *r = malloc(len + 1); memcpy(r, s, len); r[len] = 0; return r; }
    return conv(c->from_db, s, len, &l);
}

static const char TPB[] = { isc_tpb_version3, isc_tpb_write, isc_tpb_read_committed, isc_tpb_rec_version,
                            isc_tpb_wait, isc_tpb_lock_timeout, 4, 30, 0, 0, 0 };

static int start_tr(Conn *c, ISC_STATUS *st) {
    c->tr = 0;
    isc_start_transaction(st, &c->tr, 1, &c->db, (unsigned short)sizeof TPB, TPB);
    return !fb_failed(st);
}

/* after a writing statement outside an explicit transaction */
static void autocommit(Conn *c) {
    ISC_STATUS st[20];
    if (!c->explicit_tx && !c->smart && c->sp_depth == 0) {
        isc_commit_retaining(st, &c->tr);
        if (fb_failed(st)) log_add("commit: %s", terr);
    }
}

static void split_name(Conn *c, const char *name) {
    strncpy(c->name, name[0] == ':' ? name + 1 : name, sizeof c->name - 1);
    const char *colon = strchr(name, ':');
    c->host[0] = 0;
    if (colon && colon - name > 1 && !(colon - name == 1 && isalpha((unsigned char)name[0]) && colon[1] == '\\')) {
        int hl = (int)(colon - name);
        if (hl > (int)sizeof c->host - 1) hl = sizeof c->host - 1;
        memcpy(c->host, name, hl);
        c->host[hl] = 0;
        strncpy(c->path, colon + 1, sizeof c->path - 1);
    } else {
        strncpy(c->path, colon == name ? name + 1 : name, sizeof c->path - 1);
    }
}

static void add_dpb(char *dpb, int *n, char tag, const char *val) {
    int l = (int)strlen(val);
    if (l > 255) l = 255;
    dpb[(*n)++] = tag;
    dpb[(*n)++] = (char)l;
    memcpy(dpb + *n, val, l);
    *n += l;
}

static Conn *conn_new(const char *name, const char *charset) {
    Conn *c = calloc(1, sizeof(Conn));
    pthread_mutex_init(&c->lock, NULL);
    split_name(c, name);
    c->utf8 = !charset || !*charset || !strcasecmp(charset, "UTF8") || !strcasecmp(charset, "UTF-8");
    c->to_db = c->from_db = (iconv_t)-1;
    if (!c->utf8) {
        char cs[64];
        snprintf(cs, sizeof cs, "%s", !strncasecmp(charset, "WIN", 3) ? charset + 3 : charset);
        char iconvname[80];
        snprintf(iconvname, sizeof iconvname, "CP%s", cs);
        c->to_db = iconv_open(iconvname, "UTF-8");
        c->from_db = iconv_open("UTF-8", iconvname);
    }
    return c;
}

static void conn_free(Conn *c) {
    Dom *d = c->dom;
    while (d) { Dom *n = d->next; free(d->key); free(d->domain); free(d); d = n; }
    if (c->to_db != (iconv_t)-1) iconv_close(c->to_db);
    if (c->from_db != (iconv_t)-1) iconv_close(c->from_db);
    free(c->buf);
    free(c);
}

static Conn *do_connect(const char *name, const char *user, const char *pw, const char *charset, int cache) {
    Conn *c = conn_new(name, charset);
    char dpb[1024];
    int n = 0;
    ISC_STATUS st[20];
    dpb[n++] = isc_dpb_version1;
    if (user && *user) add_dpb(dpb, &n, isc_dpb_user_name, user);
    if (pw && *pw) add_dpb(dpb, &n, isc_dpb_password, pw);
    add_dpb(dpb, &n, isc_dpb_lc_ctype, c->utf8 ? "UTF8" : charset);
    if (cache > 0) {
        dpb[n++] = isc_dpb_num_buffers; dpb[n++] = 4;
        memcpy(dpb + n, &cache, 4); n += 4;
    }
    isc_attach_database(st, 0, c->name, &c->db, (short)n, dpb);
    if (fb_failed(st)) {
        log_add("Connect %s: %s", c->name, terr);
        conn_free(c);
        return NULL;
    }
    if (!start_tr(c, st)) {
        log_add("Transaktion %s: %s", c->name, terr);
        isc_detach_database(st, &c->db);
        conn_free(c);
        return NULL;
    }
    log_add("Connect %s", c->name);
    return c;
}

static void conn_close(Conn *c, int drop) {
    ISC_STATUS st[20];
    if (c->tr) { isc_commit_transaction(st, &c->tr); if (fb_failed(st)) isc_rollback_transaction(st, &c->tr); }
    if (drop) isc_drop_database(st, &c->db);
    else isc_detach_database(st, &c->db);
    conn_free(c);
}

/* ------------------------------------------------------------------ SQL text */

/* "Boolean" used as a type becomes the domain D_BOOLEAN; text in quotes stays */
static char *patch_sql(const char *sql) {
    const char *p = sql;
    while (*p == ' ' || *p == '\t' || *p == '\n' || *p == '\r') p++;
    int ddl = !strncasecmp(p, "CREATE", 6) || !strncasecmp(p, "ALTER", 5) || !strncasecmp(p, "RECREATE", 8) || !strncasecmp(p, "DECLARE", 7);
    size_t l = strlen(sql);
    char *r = malloc(l * 2 + 16), *o = r;
    char q = 0;
    for (const char *s = sql; *s; s++) {
        if (q) { if (*s == q) q = 0; *o++ = *s; continue; }
        if (*s == '\'' || *s == '"') { q = *s; *o++ = *s; continue; }
        if (ddl && !strncasecmp(s, "BOOLEAN", 7) && (s == sql || !(isalnum((unsigned char)s[-1]) || s[-1] == '_' || s[-1] == '$'))
            && !(isalnum((unsigned char)s[7]) || s[7] == '_' || s[7] == '$')) {
            memcpy(o, "D_BOOLEAN", 9); o += 9; s += 6; continue;
        }
        *o++ = *s;
    }
    /* trailing ';' and blanks are not part of a DSQL statement */
    while (o > r && (o[-1] == ';' || o[-1] == ' ' || o[-1] == '\n' || o[-1] == '\r' || o[-1] == '\t')) o--;
    *o = 0;
    return r;
}

/* ------------------------------------------------------------------ statements */

typedef struct Col {
    char name[68], rel[68], field[68];
    int sqltype, sqlscale, sqllen, sqlsubtype;
    int isbool;
} Col;

typedef struct Stmt {
    Conn *c;
    isc_stmt_handle h;
    XSQLDA *in, *out;
    int stype;
    Var *params; int nparams;
    XSQLVAR *pdesc;     /* the parameters as described */
    Col *cols;
    int cursor;         /* cursor open */
    int single;         /* exec procedure / returning: one row waiting */
    int havecol;        /* meta data of the columns read */
} Stmt;

static XSQLDA *sqlda_new(int n) {
    XSQLDA *d = calloc(1, XSQLDA_LENGTH(n < 1 ? 1 : n));
    d->version = SQLDA_VERSION1;
    d->sqln = (short)(n < 1 ? 1 : n);
    return d;
}

static void sqlda_free_data(XSQLDA *d) {
    if (!d) return;
    for (int i = 0; i < d->sqld && i < d->sqln; i++) {
        free(d->sqlvar[i].sqldata); d->sqlvar[i].sqldata = NULL;
        free(d->sqlvar[i].sqlind); d->sqlvar[i].sqlind = NULL;
    }
}

static int type_size(XSQLVAR *v) {
    switch (v->sqltype & ~1) {
    case SQL_VARYING: return v->sqllen + 2;
    case SQL_TEXT: return v->sqllen + 1;
    case SQL_SHORT: return 2;
    case SQL_LONG: case SQL_FLOAT: case SQL_TYPE_DATE: case SQL_TYPE_TIME: return 4;
    case SQL_BOOLEAN: return 1;
    case SQL_NULL: return 1;
    default: return 8;
    }
}

static void stmt_free(Stmt *s) {
    ISC_STATUS st[20];
    if (s->h) isc_dsql_free_statement(st, &s->h, DSQL_drop);
    sqlda_free_data(s->in); free(s->in);
    sqlda_free_data(s->out); free(s->out);
    for (int i = 0; i < s->nparams; i++) var_clear(&s->params[i]);
    free(s->params);
    free(s->pdesc);
    free(s->cols);
    memset(s, 0, sizeof *s);
}

static const char *domain_of(Conn *c, const char *rel, const char *field);

/* prepares sql; on failure the message is in terr and 0 is returned */
static int stmt_prepare(Stmt *s, Conn *c, const char *sql) {
    ISC_STATUS st[20];
    stmt_free(s);
    s->c = c;
    char *p = patch_sql(sql);
    int len;
    char *dbsql = to_db(c, p, &len);
    free(p);
    isc_dsql_allocate_statement(st, &c->db, &s->h);
    if (fb_failed(st)) { free(dbsql); return 0; }
    s->out = sqlda_new(20);
    isc_dsql_prepare(st, &c->tr, &s->h, (unsigned short)(len > 65535 ? 0 : len), dbsql, SQL_DIALECT_V6, s->out);
    free(dbsql);
    if (fb_failed(st)) { char keep[2048]; strcpy(keep, terr); stmt_free(s); strcpy(terr, keep); return 0; }
    if (s->out->sqld > s->out->sqln) {
        int n = s->out->sqld;
        free(s->out);
        s->out = sqlda_new(n);
        isc_dsql_describe(st, &s->h, SQL_DIALECT_V6, s->out);
    }
    for (int i = 0; i < s->out->sqld; i++) {
        XSQLVAR *v = &s->out->sqlvar[i];
        v->sqldata = calloc(1, type_size(v));
        v->sqlind = calloc(1, sizeof(short));
    }
    char item = isc_info_sql_stmt_type, res[16];
    isc_dsql_sql_info(st, &s->h, 1, &item, sizeof res, res);
    s->stype = res[0] == isc_info_sql_stmt_type ? isc_vax_integer(res + 3, (short)isc_vax_integer(res + 1, 2)) : 0;
    s->in = sqlda_new(10);
    isc_dsql_describe_bind(st, &s->h, SQL_DIALECT_V6, s->in);
    if (s->in->sqld > s->in->sqln) {
        int n = s->in->sqld;
        free(s->in);
        s->in = sqlda_new(n);
        isc_dsql_describe_bind(st, &s->h, SQL_DIALECT_V6, s->in);
    }
    s->nparams = s->in->sqld;
    s->params = calloc(s->nparams < 1 ? 1 : s->nparams, sizeof(Var));
    s->pdesc = malloc(sizeof(XSQLVAR) * (s->nparams < 1 ? 1 : s->nparams));
    memcpy(s->pdesc, s->in->sqlvar, sizeof(XSQLVAR) * s->nparams);
    return 1;
}

static void stmt_colinfo(Stmt *s) {
    if (s->havecol) return;
    int n = s->out->sqld;
    s->cols = calloc(n < 1 ? 1 : n, sizeof(Col));
    for (int i = 0; i < n; i++) {
        XSQLVAR *v = &s->out->sqlvar[i];
        Col *c = &s->cols[i];
        snprintf(c->name, sizeof c->name, "%.*s", v->aliasname_length, v->aliasname);
        snprintf(c->rel, sizeof c->rel, "%.*s", v->relname_length, v->relname);
        snprintf(c->field, sizeof c->field, "%.*s", v->sqlname_length, v->sqlname);
        c->sqltype = v->sqltype & ~1; c->sqlscale = v->sqlscale; c->sqllen = v->sqllen; c->sqlsubtype = v->sqlsubtype;
        if (c->sqltype == SQL_BOOLEAN) c->isbool = 1;
        else if (c->sqltype == SQL_SHORT && c->rel[0] && c->field[0]) {
            const char *d = domain_of(s->c, c->rel, c->field);
            c->isbool = d && !strcmp(d, "D_BOOLEAN");
        }
    }
    s->havecol = 1;
}

static void blob_id_text(ISC_QUAD *q, char *buf) {
    snprintf(buf, 40, "blob:%X:%X", (unsigned)q->gds_quad_high, (unsigned)q->gds_quad_low);
}

static int blob_id_parse(const char *s, ISC_QUAD *q) {
    unsigned h, l;
    if (!s || strncmp(s, "blob:", 5) || sscanf(s + 5, "%X:%X", &h, &l) != 2) return 0;
    q->gds_quad_high = (ISC_LONG)h;
    q->gds_quad_low = l;
    return 1;
}

/* value of output column i of the current row */
static void col_value(Stmt *s, int i, Var *r) {
    XSQLVAR *v = &s->out->sqlvar[i];
    Col *c = &s->cols[i];
    var_clear(r);
    if ((v->sqltype & 1) && *v->sqlind < 0) return;
    switch (c->sqltype) {
    case SQL_VARYING: {
        short l = *(short *)v->sqldata;
        char *t = from_db(s->c, v->sqldata + 2, l);
        var_set_text(r, t, -1); free(t);
        if (c->sqlsubtype == 1) r->type = 8, r->len = l;
        break;
    }
    case SQL_TEXT: {
        int l = v->sqllen;
        if (c->sqlsubtype != 1) while (l > 0 && v->sqldata[l - 1] == ' ') l--;
        if (c->sqlsubtype == 1) { var_set_bytes(r, v->sqldata, l); break; }
        char *t = from_db(s->c, v->sqldata, l);
        var_set_text(r, t, -1); free(t);
        break;
    }
    case SQL_SHORT: case SQL_LONG: case SQL_INT64: {
        int64_t x = c->sqltype == SQL_SHORT ? *(short *)v->sqldata : c->sqltype == SQL_LONG ? *(ISC_LONG *)v->sqldata : *(ISC_INT64 *)v->sqldata;
        if (c->sqlscale < 0) {
            double d = (double)x;
            for (int k = 0; k < -c->sqlscale; k++) d /= 10;
            var_set_double(r, 4, d);
        } else if (c->isbool) { var_set_int(r, x != 0 ? -1 : 0); r->type = 7; }
        else if (x >= INT32_MIN && x <= INT32_MAX) var_set_int(r, (int)x);
        else var_set_double(r, 3, (double)x);
        break;
    }
    case SQL_FLOAT: var_set_double(r, 2, *(float *)v->sqldata); break;
    case SQL_DOUBLE: case SQL_D_FLOAT: var_set_double(r, 3, *(double *)v->sqldata); break;
    case SQL_TIMESTAMP: { ISC_TIMESTAMP *t = (ISC_TIMESTAMP *)v->sqldata; var_set_double(r, 5, oa_from_fb(t->timestamp_date, t->timestamp_time)); break; }
    case SQL_TYPE_DATE: var_set_double(r, 5, oa_from_fb(*(ISC_DATE *)v->sqldata, 0)); break;
    case SQL_TYPE_TIME: var_set_double(r, 5, oa_from_fb(OA_BASE, *(ISC_TIME *)v->sqldata)); break;
    case SQL_BOOLEAN: var_set_int(r, *(unsigned char *)v->sqldata ? -1 : 0); r->type = 7; break;
    case SQL_BLOB: { char b[40]; blob_id_text((ISC_QUAD *)v->sqldata, b); var_set_text(r, b, -1); break; }
    default: break;
    }
}

/* writes data into a new blob; returns 0 on failure (terr) */
static int blob_write(Conn *c, const void *data, long len, int compress, ISC_QUAD *q) {
    ISC_STATUS st[20];
    isc_blob_handle bh = 0;
    unsigned char *buf = (unsigned char *)data;
    unsigned char *zbuf = NULL;
    if (compress && len > 0) {
        uLongf zl = compressBound(len);
        zbuf = malloc(zl + 8);
        memcpy(zbuf, "\0HZ\1", 4);
        zbuf[4] = (unsigned char)(len & 0xff); zbuf[5] = (unsigned char)((len >> 8) & 0xff);
        zbuf[6] = (unsigned char)((len >> 16) & 0xff); zbuf[7] = (unsigned char)((len >> 24) & 0xff);
        compress2(zbuf + 8, &zl, buf, len, Z_DEFAULT_COMPRESSION);
        buf = zbuf; len = (long)zl + 8;
    }
    isc_create_blob2(st, &c->db, &c->tr, &bh, q, 0, NULL);
    if (fb_failed(st)) { free(zbuf); return 0; }
    for (long off = 0; off < len; off += 32000) {
        long n = len - off > 32000 ? 32000 : len - off;
        isc_put_segment(st, &bh, (unsigned short)n, (char *)buf + off);
        if (fb_failed(st)) { ISC_STATUS s2[20]; isc_cancel_blob(s2, &bh); free(zbuf); return 0; }
    }
    isc_close_blob(st, &bh);
    free(zbuf);
    return !fb_failed(st);
}

/* reads a blob; *out is malloc'ed; returns 0 on failure (terr) */
static int blob_read(Conn *c, ISC_QUAD *q, int compress, unsigned char **out, long *outlen) {
    ISC_STATUS st[20];
    isc_blob_handle bh = 0;
    long cap = 65536, len = 0;
    unsigned char *buf = malloc(cap);
    isc_open_blob2(st, &c->db, &c->tr, &bh, q, 0, NULL);
    if (fb_failed(st)) { free(buf); return 0; }
    for (;;) {
        unsigned short got = 0;
        if (cap - len < 65535) { cap *= 2; buf = realloc(buf, cap); }
        ISC_STATUS r = isc_get_segment(st, &bh, &got, 65535, (char *)buf + len);
        if (r && r != isc_segment) break;
        len += got;
    }
    isc_close_blob(st, &bh);
    if (compress && len >= 8 && !memcmp(buf, "\0HZ\1", 4)) {
        uLongf ol = buf[4] | (buf[5] << 8) | (buf[6] << 16) | ((uLongf)buf[7] << 24);
        unsigned char *o = malloc(ol + 1);
        if (uncompress(o, &ol, buf + 8, len - 8) == Z_OK) { free(buf); buf = o; len = (long)ol; }
        else free(o);
    }
    *out = buf;
    *outlen = len;
    return 1;
}

/* fills the input parameters from s->params, coercing to the described types */
static int stmt_bind(Stmt *s) {
    XSQLDA *in = s->in;
    sqlda_free_data(in);
    for (int i = 0; i < in->sqld; i++) {
        XSQLVAR *v = &in->sqlvar[i];
        Var *p = &s->params[i];
        *v = s->pdesc[i];
        int desc = v->sqltype & ~1;
        v->sqlind = calloc(1, sizeof(short));
        if (p->type == 0) {
            *v->sqlind = -1;
            v->sqltype = desc | 1;
            v->sqldata = calloc(1, type_size(v));
            continue;
        }
        if (desc == SQL_NULL) { v->sqldata = calloc(1, 1); v->sqltype = SQL_NULL | 1; continue; }
        if (desc == SQL_BLOB) {
            ISC_QUAD q;
            v->sqltype = SQL_BLOB | 1;
            v->sqldata = calloc(1, 8);
            if (p->type == 6 && blob_id_parse(p->s, &q)) { memcpy(v->sqldata, &q, 8); continue; }
            int ok;
            if (p->type == 8) ok = blob_write(s->c, p->s, p->len, 0, &q);
            else {
                char *t = var_to_text(p);
                size_t tl = strlen(t);
                char *b = malloc(tl + 3);
                memcpy(b, "\xef\xbb\xbf", 3); memcpy(b + 3, t, tl);
                ok = blob_write(s->c, b, (long)tl + 3, 0, &q);
                free(b); free(t);
            }
            if (!ok) return 0;
            memcpy(v->sqldata, &q, 8);
            continue;
        }
        if (desc == SQL_BOOLEAN || (p->type == 7 && desc != SQL_VARYING && desc != SQL_TEXT)) {
            int b;
            if (p->type == 6) b = !strcasecmp(p->s, "true") || (atoi(p->s) != 0);
            else b = var_to_int(p) != 0;
            if (desc == SQL_BOOLEAN) { v->sqltype = SQL_BOOLEAN | 1; v->sqldata = calloc(1, 1); *(unsigned char *)v->sqldata = (unsigned char)b; }
            else { v->sqltype = SQL_LONG | 1; v->sqlscale = 0; v->sqllen = 4; v->sqldata = calloc(1, 4); *(ISC_LONG *)v->sqldata = b ? -1 : 0; }
            continue;
        }
        switch (p->type) {
        case 1: case 7:
            v->sqltype = SQL_LONG | 1; v->sqlscale = 0; v->sqllen = 4;
            v->sqldata = calloc(1, 4); *(ISC_LONG *)v->sqldata = p->i; break;
        case 2: case 3: case 4:
            v->sqltype = SQL_DOUBLE | 1; v->sqlscale = 0; v->sqllen = 8;
            v->sqldata = calloc(1, 8); *(double *)v->sqldata = p->d; break;
        case 5: {
            int days; unsigned int t;
            oa_to_fb(p->d, &days, &t);
            v->sqltype = SQL_TIMESTAMP | 1; v->sqlscale = 0; v->sqllen = 8;
            v->sqldata = calloc(1, 8);
            ((ISC_TIMESTAMP *)v->sqldata)->timestamp_date = days;
            ((ISC_TIMESTAMP *)v->sqldata)->timestamp_time = t;
            break;
        }
        default: {
            int l;
            char *t;
            if (p->type == 8) { t = malloc(p->len + 1); memcpy(t, p->s, p->len); l = p->len; }
            else t = to_db(s->c, p->s, &l);
            if (desc != SQL_TEXT && desc != SQL_VARYING) v->sqlsubtype = p->type == 8 ? 1 : (s->c->utf8 ? 4 : 0);
            else if (p->type == 8) v->sqlsubtype = 1;
            v->sqltype = SQL_VARYING | 1; v->sqlscale = 0; v->sqllen = (short)(l > 32765 ? 32765 : l);
            v->sqldata = calloc(1, v->sqllen + 2);
            *(short *)v->sqldata = v->sqllen;
            memcpy(v->sqldata + 2, t, v->sqllen);
            free(t);
        }
        }
    }
    return 1;
}

static void stmt_close_cursor(Stmt *s) {
    ISC_STATUS st[20];
    if (s->cursor) isc_dsql_free_statement(st, &s->h, DSQL_close);
    s->cursor = 0;
    s->single = 0;
}

static int is_select(Stmt *s) { return s->stype == isc_info_sql_stmt_select || s->stype == isc_info_sql_stmt_select_for_upd; }

/* executes; a SELECT opens a cursor. Returns 0 on failure (terr). */
static int stmt_exec(Stmt *s) {
    ISC_STATUS st[20];
    stmt_close_cursor(s);
    if (!stmt_bind(s)) return 0;
    stmt_colinfo(s);
    if (is_select(s)) {
        isc_dsql_execute(st, &s->c->tr, &s->h, SQL_DIALECT_V6, s->in->sqld ? s->in : NULL);
        if (fb_failed(st)) return 0;
        s->cursor = 1;
    } else if (s->out->sqld > 0) {
        isc_dsql_execute2(st, &s->c->tr, &s->h, SQL_DIALECT_V6, s->in->sqld ? s->in : NULL, s->out);
        if (fb_failed(st)) return 0;
        s->single = 1;
        autocommit(s->c);
    } else {
        isc_dsql_execute(st, &s->c->tr, &s->h, SQL_DIALECT_V6, s->in->sqld ? s->in : NULL);
        if (fb_failed(st)) return 0;
        if (s->stype != isc_info_sql_stmt_commit && s->stype != isc_info_sql_stmt_rollback) autocommit(s->c);
    }
    return 1;
}

/* next row: 1 row, 0 end, -1 error (terr) */
static int stmt_fetch(Stmt *s) {
    ISC_STATUS st[20];
    if (s->single == 1) { s->single = 2; return 1; }
    if (s->single == 2) { s->single = 0; return 0; }
    if (!s->cursor) return 0;
    ISC_STATUS r = isc_dsql_fetch(st, &s->h, SQL_DIALECT_V6, s->out);
    if (r == 100) { stmt_close_cursor(s); return 0; }
    if (fb_failed(st)) { stmt_close_cursor(s); return -1; }
    return 1;
}

/* one-off statement on a connection with parameters taken from the first np slots */
static int run_sql(Stmt *s, Conn *c, const char *sql, int np) {
    if (!stmt_prepare(s, c, sql)) return 0;
    for (int i = 0; i < s->nparams && i < np; i++) var_copy(&s->params[i], slot(i));
    return stmt_exec(s);
}

/* ------------------------------------------------------------------ metadata */

static int meta_count(Conn *c, const char *sql, const char *a, const char *b) {
    Stmt s = {0};
    int n = 0;
    if (stmt_prepare(&s, c, sql)) {
        if (a) var_set_text(&s.params[0], a, -1);
        if (b && s.nparams > 1) var_set_text(&s.params[1], b, -1);
        if (stmt_exec(&s) && stmt_fetch(&s) == 1) { Var v = {0}; col_value(&s, 0, &v); n = var_to_int(&v); var_clear(&v); }
    }
    stmt_free(&s);
    return n;
}

static char *meta_text(Conn *c, const char *sql, const char *a, const char *b) {
    Stmt s = {0};
    char *r = NULL;
    if (stmt_prepare(&s, c, sql)) {
        if (a) var_set_text(&s.params[0], a, -1);
        if (b && s.nparams > 1) var_set_text(&s.params[1], b, -1);
        if (stmt_exec(&s) && stmt_fetch(&s) == 1) { Var v = {0}; col_value(&s, 0, &v); r = var_to_text(&v); var_clear(&v); }
    }
    stmt_free(&s);
    return r;
}

static char *upper(const char *s) {
    char *r = strdup(s ? s : "");
    for (char *p = r; *p; p++) *p = (char)toupper((unsigned char)*p);
    return r;
}

static const char *domain_of(Conn *c, const char *rel, const char *field) {
    char key[160];
    snprintf(key, sizeof key, "%s.%s", rel, field);
    for (Dom *d = c->dom; d; d = d->next) if (!strcmp(d->key, key)) return d->domain;
    char *dom = meta_text(c, "SELECT TRIM(RDB$FIELD_SOURCE) FROM RDB$RELATION_FIELDS WHERE RDB$RELATION_NAME=? AND RDB$FIELD_NAME=?", rel, field);
    Dom *d = calloc(1, sizeof(Dom));
    d->key = strdup(key);
    d->domain = dom ? dom : strdup("");
    d->next = c->dom;
    c->dom = d;
    return d->domain;
}

static void reload_meta(Conn *c) {
    Dom *d = c->dom;
    while (d) { Dom *n = d->next; free(d->key); free(d->domain); free(d); d = n; }
    c->dom = NULL;
}

/* name of the domain of a field; for fields without an own domain the type, e.g. VARCHAR(50) */
static char *feld_type(Conn *c, const char *t, const char *f) {
    char *T = upper(t), *F = upper(f);
    char *dom = meta_text(c, "SELECT TRIM(RDB$FIELD_SOURCE) FROM RDB$RELATION_FIELDS WHERE RDB$RELATION_NAME=? AND RDB$FIELD_NAME=?", T, F);
    free(T); free(F);
    if (!dom) return strdup("");
    if (!strcmp(dom, "D_BOOLEAN")) { free(dom); return strdup("BOOLEAN"); }
    if (strncmp(dom, "RDB$", 4)) return dom;
    char *r = meta_text(c, "SELECT CASE f.RDB$FIELD_TYPE WHEN 7 THEN 'SMALLINT' WHEN 8 THEN 'INTEGER' WHEN 16 THEN 'BIGINT' WHEN 10 THEN 'FLOAT' "
                           "WHEN 27 THEN 'DOUBLE PRECISION' WHEN 12 THEN 'DATE' WHEN 13 THEN 'TIME' WHEN 35 THEN 'TIMESTAMP' WHEN 23 THEN 'BOOLEAN' "
                           "WHEN 261 THEN 'BLOB' WHEN 14 THEN 'CHAR(' || f.RDB$CHARACTER_LENGTH || ')' WHEN 37 THEN 'VARCHAR(' || f.RDB$CHARACTER_LENGTH || ')' "
                           "ELSE 'UNBEKANNT' END FROM RDB$FIELDS f WHERE f.RDB$FIELD_NAME=?", dom, NULL);
    free(dom);
    return r ? r : strdup("");
}

/* object names prefix+table+suffix (Firebird 3: at most 31 characters; a long table name is
   shortened and marked with a hash, prefix and suffix stay) */
static void short_name(char *out, const char *prefix, const char *table, const char *suffix) {
    char t[128];
    snprintf(t, sizeof t, "%s%s%s", prefix, table, suffix);
    if (strlen(t) <= 31) { strcpy(out, t); return; }
    unsigned h = 5381;
    for (const char *p = table; *p; p++) h = h * 33 + (unsigned char)*p;
    snprintf(out, 32, "%s%.*s_%06X%s", prefix, (int)(31 - 8 - strlen(prefix) - strlen(suffix)), table, h & 0xFFFFFF, suffix);
}

/* id trigger T_<table>_ID (and generator G_<table>_ID) for every table with an ID column that has none */
static int create_id_trigger(Conn *c) {
    ISC_STATUS st[20];
    Stmt s = {0};
    char **tabs = NULL;
    int n = 0;
    if (!stmt_prepare(&s, c, "SELECT TRIM(r.RDB$RELATION_NAME) FROM RDB$RELATIONS r INNER JOIN RDB$RELATION_FIELDS f ON f.RDB$RELATION_NAME=r.RDB$RELATION_NAME "
                            "WHERE f.RDB$FIELD_NAME='ID' AND r.RDB$VIEW_BLR IS NULL AND COALESCE(r.RDB$SYSTEM_FLAG,0)=0 AND COALESCE(r.RDB$RELATION_TYPE,0) IN (0,4,5)")
        || !stmt_exec(&s)) { stmt_free(&s); return 0; }
    while (stmt_fetch(&s) == 1) {
        Var v = {0};
        col_value(&s, 0, &v);
        tabs = realloc(tabs, sizeof(char *) * (n + 1));
        tabs[n++] = var_to_text(&v);
        var_clear(&v);
    }
    stmt_free(&s);
    int ok = 1;
    for (int i = 0; i < n && ok; i++) {
        char trg[40], gen[40], sql[1024];
        short_name(trg, "T_", tabs[i], "_ID");
        short_name(gen, "G_", tabs[i], "_ID");
        if (!meta_count(c, "SELECT COUNT(*) FROM RDB$TRIGGERS WHERE RDB$TRIGGER_NAME=?", trg, NULL)) {
            if (!meta_count(c, "SELECT COUNT(*) FROM RDB$GENERATORS WHERE RDB$GENERATOR_NAME=?", gen, NULL)) {
                snprintf(sql, sizeof sql, "CREATE GENERATOR %s", gen);
                ok = run_sql(&s, c, sql, 0); stmt_free(&s);
                if (!ok) break;
                isc_commit_retaining(st, &c->tr);
            }
            snprintf(sql, sizeof sql, "SELECT COALESCE(MAX(ID),0) FROM \"%s\"", tabs[i]);
            char *mx = meta_text(c, sql, NULL, NULL);
            snprintf(sql, sizeof sql, "SET GENERATOR %s TO %s", gen, mx ? mx : "0");
            free(mx);
            ok = run_sql(&s, c, sql, 0); stmt_free(&s);
            snprintf(sql, sizeof sql, "CREATE TRIGGER %s FOR \"%s\" ACTIVE BEFORE INSERT POSITION 0 AS BEGIN IF (NEW.ID IS NULL OR NEW.ID=0) THEN NEW.ID=GEN_ID(%s,1); END", trg, tabs[i], gen);
            if (ok) { ok = run_sql(&s, c, sql, 0); stmt_free(&s); }
            if (ok) isc_commit_retaining(st, &c->tr);
        }
    }
    for (int i = 0; i < n; i++) free(tabs[i]);
    free(tabs);
    return ok;
}

/* ------------------------------------------------------------------ Datenbank */

#define CONN(p) ((Conn *)(p))
#define NEEDCONN(c) do { if (!(c)) raise_msg("Keine Datenbankverbindung"); } while (0)

static void *db_open(MonoString *name, MonoString *user, MonoString *pw, MonoString *cs, int cache, int create, int forced) {
    char *n = mstr(name), *u = mstr(user), *p = mstr(pw), *c = mstr(cs);
    Conn *r = NULL;
    if (create) {
        ISC_STATUS st[20];
        isc_db_handle db = 0;
        isc_tr_handle tr = 0;
        char sql[1200];
        const char *dbn = n[0] == ':' ? n + 1 : n;
        snprintf(sql, sizeof sql, "CREATE DATABASE '%s' USER '%s' PASSWORD '%s' PAGE_SIZE 8192 DEFAULT CHARACTER SET %s",
                 dbn, u ? u : "", p ? p : "", (c && *c) ? c : "UTF8");
        isc_dsql_execute_immediate(st, &db, &tr, 0, sql, SQL_DIALECT_V6, NULL);
        if (fb_failed(st)) log_add("CreateDB %s: %s", dbn, terr);
        else {
            if (!forced) {
                /* forced writes are the default; only switched off on request */
            }
            isc_detach_database(st, &db);
            r = do_connect(n, u, p, c, cache);
        }
    } else r = do_connect(n, u, p, c, cache);
    mfree(n); mfree(u); mfree(p); mfree(c);
    return r;
}

static void *FB_Connect(MonoString *n, MonoString *u, MonoString *p, MonoString *cs, MonoString *crypt, int cache) { return db_open(n, u, p, cs, cache, 0, 1); }
static void *FB_CreateDB(MonoString *n, MonoString *u, MonoString *p, MonoString *cs, MonoString *crypt, int cache) { return db_open(n, u, p, cs, cache, 1, 1); }
static void *FB_CreateDB2(MonoString *n, MonoString *u, MonoString *p, MonoString *cs, MonoString *crypt, int cache, MonoBoolean fw) { return db_open(n, u, p, cs, cache, 1, fw); }
static void FB_Disconnect(void *c) { if (c) conn_close(CONN(c), 0); }
static void FB_DropDB(void *c) { if (c) conn_close(CONN(c), 1); }

static MonoString *FB_GetHostVersion(void *p) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    ISC_STATUS st[20];
    char item = isc_info_firebird_version, res[512];
    isc_database_info(st, &c->db, 1, &item, sizeof res, res);
    if (fb_failed(st) || res[0] != isc_info_firebird_version) return newstr("");
    /* count, then length-prefixed strings; the last one is the server version */
    int cnt = (unsigned char)res[3];
    char *q = res + 4, out[256] = "";
    for (int i = 0; i < cnt; i++) { int l = (unsigned char)*q++; snprintf(out, sizeof out, "%.*s", l, q); q += l; }
    return newstr(out);
}

static void FB_Execute(void *p, MonoString *sql) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    char *q = mstr(sql);
    Stmt s = {0};
    int ok = run_sql(&s, c, q, 0);
    if (!ok) fb_fehler(q);
    stmt_free(&s);
    log_add("Execute: %s", q);
    mfree(q);
    if (!ok) raise_msg(errbuf);
}

/* runs a query and hands each row to f; raises on errors */
typedef void (*RowFn)(Stmt *s, void *ctx, int row);
static int query_rows(Conn *c, MonoString *sql, RowFn f, void *ctx, int maxrows) {
    char *q = mstr(sql);
    Stmt s = {0};
    int rows = 0, ok = run_sql(&s, c, q, 0);
    if (ok) {
        int r;
        while ((maxrows < 0 || rows < maxrows) && (r = stmt_fetch(&s)) == 1) f(&s, ctx, rows++);
        if (r < 0) ok = 0;
    }
    if (!ok) fb_fehler(q);
    stmt_free(&s);
    mfree(q);
    if (!ok) raise_msg(errbuf);
    return rows;
}

static void first_col(Stmt *s, void *ctx, int row) { col_value(s, 0, (Var *)ctx); }

static int FB_DoSQL_i(void *p, MonoString *sql, int def) {
    NEEDCONN(p);
    Var v = {0};
    query_rows(CONN(p), sql, first_col, &v, 1);
    int r = v.type ? var_to_int(&v) : def;
    var_clear(&v);
    return r;
}

static double FB_DoSQL_d(void *p, MonoString *sql, double def) {
    NEEDCONN(p);
    Var v = {0};
    query_rows(CONN(p), sql, first_col, &v, 1);
    double r = v.type ? var_to_double(&v) : def;
    var_clear(&v);
    return r;
}

static MonoString *FB_DoSQL_s(void *p, MonoString *sql, MonoString *def) {
    NEEDCONN(p);
    Var v = {0};
    query_rows(CONN(p), sql, first_col, &v, 1);
    if (!v.type) return def;
    char *t = var_to_text(&v);
    MonoString *r = newstr(t);
    free(t);
    var_clear(&v);
    return r;
}

static void row_to_slots(Stmt *s, void *ctx, int row) {
    int n = s->out->sqld;
    for (int i = 0; i < n; i++) col_value(s, i, slot(row * n + i));
    if (ctx) *(int *)ctx = n;
}
static void col0_to_slot(Stmt *s, void *ctx, int row) { col_value(s, 0, slot(row)); }

static int FB_xDoSQL(void *p, MonoString *sql) {
    NEEDCONN(p);
    int n = 0;
    slots_alloc(0);
    query_rows(CONN(p), sql, row_to_slots, &n, 1);
    return n;
}

static int FB_aDoSQL(void *p, MonoString *sql) {
    NEEDCONN(p);
    slots_alloc(0);
    return query_rows(CONN(p), sql, col0_to_slot, NULL, -1);
}

static void FB_mDoSQL(void *p, MonoString *sql, int *rows, int *cols) {
    NEEDCONN(p);
    int n = 0;
    slots_alloc(0);
    *rows = query_rows(CONN(p), sql, row_to_slots, &n, -1);
    *cols = n;
    if (*rows == 0) *cols = 0;
}

static void tr_call(Conn *c, int commit, int keep) {
    ISC_STATUS st[20];
    if (commit) { if (keep) isc_commit_retaining(st, &c->tr); else isc_commit_transaction(st, &c->tr); }
    else { if (keep) isc_rollback_retaining(st, &c->tr); else isc_rollback_transaction(st, &c->tr); }
    int failed = fb_failed(st);
    if (failed) fb_fehler(NULL);
    if (!keep) {
        c->explicit_tx = 0;
        c->sp_depth = 0;
        if (!c->tr || !failed) start_tr(c, st);
    }
    if (failed) raise_msg(errbuf);
}

static void FB_BeginTrans(void *p) { NEEDCONN(p); CONN(p)->explicit_tx = 1; }
static void FB_Commit(void *p, MonoBoolean keep) { NEEDCONN(p); tr_call(CONN(p), 1, keep); }
static void FB_Rollback(void *p, MonoBoolean keep) { NEEDCONN(p); tr_call(CONN(p), 0, keep); }

static void sp_exec(Conn *c, const char *fmt, int n) {
    char sql[64];
    snprintf(sql, sizeof sql, fmt, n);
    Stmt s = {0};
    int ok = run_sql(&s, c, sql, 0);
    if (!ok) fb_fehler(NULL);
    stmt_free(&s);
    if (!ok) raise_msg(errbuf);
}

static void FB_PushTrans(void *p) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    if (c->sp_depth >= 64) raise_msg("Zu viele geschachtelte Transaktionen");
    c->sp_saved[c->sp_depth++] = c->explicit_tx;
    c->explicit_tx = 1;
    sp_exec(c, "SAVEPOINT HE_SP%d", c->sp_depth);
}

static void FB_PopTrans(void *p, MonoBoolean commit) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    if (c->sp_depth <= 0) return;
    int d = c->sp_depth;
    if (!commit) sp_exec(c, "ROLLBACK TO SAVEPOINT HE_SP%d", d);
    sp_exec(c, "RELEASE SAVEPOINT HE_SP%d", d);
    c->sp_depth--;
    c->explicit_tx = c->sp_saved[c->sp_depth];
    autocommit(c);
}

/* replication (REP$ tables and triggers) is not part of this replacement; DatabaseUpdateHelper
   reaches this only for a database that already carries replication triggers */
static void FB_ReplikationsTrigger(void *p) {
    NEEDCONN(CONN(p));
    raise_msg("Replikation wird nicht unterstützt");
}

static void FB_SetSmartCommit(void *p, MonoBoolean sc) { NEEDCONN(p); CONN(p)->smart = sc; }
static MonoBoolean FB_GetSmartCommit(void *p) { return p && CONN(p)->smart; }
static MonoBoolean FB_GetAutoCommit(void *p) { return p && !CONN(p)->explicit_tx && CONN(p)->sp_depth == 0; }
static void FB_DoSmartCommit(void *p) { NEEDCONN(p); tr_call(CONN(p), 1, 1); }

static int FB_ConCount(void *p) { return 1; }

static MonoString *FB_bPutBLOB_s(void *p, MonoArray *buf, MonoBoolean compress) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    ISC_QUAD q;
    int len = buf ? (int)mono_array_length(buf) : 0;
    if (!blob_write(c, len ? mono_array_addr_with_size(buf, 1, 0) : "", len, compress, &q)) raise_fb();
    char id[40];
    blob_id_text(&q, id);
    return newstr(id);
}

static MonoArray *FB_bGetBLOBBytes(void *p, MonoString *bid, MonoBoolean compress) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    char *id = mstr(bid);
    ISC_QUAD q;
    unsigned char *data;
    long len;
    int ok = blob_id_parse(id, &q);
    mfree(id);
    if (!ok) return newbytes("ungueltige BLOB-Id 000", 22);
    if (!blob_read(c, &q, compress, &data, &len)) raise_fb();
    MonoArray *r = newbytes(data, (int)len);
    free(data);
    return r;
}

static void FB_bLoadFromFile(void *p, MonoString *fname) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    char *f = mstr(fname);
    FILE *fp = fopen(f, "rb");
    if (!fp) { snprintf(errbuf, sizeof errbuf, "Datei kann nicht gelesen werden: %s", f); mfree(f); raise_msg(errbuf); }
    mfree(f);
    fseek(fp, 0, SEEK_END);
    long l = ftell(fp);
    fseek(fp, 0, SEEK_SET);
    free(c->buf);
    c->buf = malloc(l + 1);
    c->buflen = (long)fread(c->buf, 1, l, fp);
    fclose(fp);
}

static MonoString *FB_bSave(void *p, MonoBoolean compress) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    ISC_QUAD q;
    if (!blob_write(c, c->buf ? (void *)c->buf : (void *)"", c->buflen, compress, &q)) raise_fb();
    char id[40];
    blob_id_text(&q, id);
    return newstr(id);
}

static void FB_ReloadMetaData(void *p) { if (p) reload_meta(CONN(p)); }
static int FB_dbIsLocal(void *p) { return p && CONN(p)->host[0] == 0; }
static MonoBoolean FB_dbIs25(void *p) { return 0; }
static MonoBoolean FB_Is25(void) { return 0; }
static MonoString *FB_dbHost(void *p) { NEEDCONN(p); return newstr(CONN(p)->host); }
static MonoString *FB_dbName(void *p) { NEEDCONN(p); return newstr(CONN(p)->path); }

static void FB_CreateIdTrigger(void *p) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    if (!create_id_trigger(c)) { snprintf(errbuf, sizeof errbuf, "CreateIdTrigger: %s", terr); raise_msg(errbuf); }
    autocommit(c);
}

static MonoString *FB_FeldType(void *p, MonoString *t, MonoString *f) {
    NEEDCONN(p);
    char *tt = mstr(t), *ff = mstr(f);
    char *r = feld_type(CONN(p), tt, ff);
    mfree(tt); mfree(ff);
    MonoString *m = newstr(r);
    free(r);
    return m;
}

static MonoString *FB_PatchFB5(void *p, MonoString *sql) {
    char *q = mstr(sql);
    char *r = patch_sql(q);
    mfree(q);
    MonoString *m = newstr(r);
    free(r);
    return m;
}

static int name_count(void *p, const char *sql, MonoString *a, MonoString *b) {
    NEEDCONN(p);
    char *x = mstr(a), *y = b ? mstr(b) : NULL;
    char *X = upper(x), *Y = y ? upper(y) : NULL;
    int n = meta_count(CONN(p), sql, X, Y);
    mfree(x); mfree(y); free(X); free(Y);
    return n;
}

static MonoBoolean FB_GibtFeld(void *p, MonoString *t, MonoString *f) {
    return name_count(p, "SELECT COUNT(*) FROM RDB$RELATION_FIELDS WHERE RDB$RELATION_NAME=? AND RDB$FIELD_NAME=?", t, f) > 0;
}
static MonoBoolean FB_GibtTabelle(void *p, MonoString *t) {
    return name_count(p, "SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME=?", t, NULL) > 0;
}
static MonoBoolean FB_IstView(void *p, MonoString *t) {
    return name_count(p, "SELECT COUNT(*) FROM RDB$RELATIONS WHERE RDB$RELATION_NAME=? AND RDB$VIEW_BLR IS NOT NULL", t, NULL) > 0;
}
static int FB_CurrentConnection(void *p) {
    NEEDCONN(p);
    return meta_count(CONN(p), "SELECT CURRENT_CONNECTION FROM RDB$DATABASE", NULL, NULL);
}

/* ------------------------------------------------------------------ PreparedStatement */

#define STMT(p) ((Stmt *)(p))

static void *PS_Create(void *db) {
    Stmt *s = calloc(1, sizeof(Stmt));
    s->c = CONN(db);
    return s;
}

static void PS_Close(void *p) { if (p) { stmt_free(STMT(p)); free(p); } }

static void PS_Prepare(void *p, MonoString *sql, MonoBoolean hat) {
    Stmt *s = STMT(p);
    if (!s->c) raise_msg("Keine Datenbankverbindung");
    char *q = mstr(sql);
    int ok = stmt_prepare(s, s->c, q);
    if (!ok) fb_fehler(q);
    mfree(q);
    if (!ok) raise_msg(errbuf);
}

static Var *param(Stmt *s, int n) {
    if (!s->h) raise_msg("Anweisung ist nicht vorbereitet");
    if (n < 0 || n >= s->nparams) { snprintf(errbuf, sizeof errbuf, "Parameter %d gibt es nicht (%d Parameter)", n, s->nparams); raise_msg(errbuf); }
    return &s->params[n];
}

static void PS_SetParamString(void *p, int n, MonoString *w) {
    Var *v = param(STMT(p), n);
    if (!w) { var_clear(v); return; }
    char *t = mstr(w);
    var_set_text(v, t, -1);
    mfree(t);
}
static void PS_SetParamBytes(void *p, int n, MonoArray *w) {
    Var *v = param(STMT(p), n);
    if (!w) { var_clear(v); return; }
    var_set_bytes(v, mono_array_addr_with_size(w, 1, 0), (int)mono_array_length(w));
}
static void PS_SetParamInt(void *p, int n, int w) { var_set_int(param(STMT(p), n), w); }
static void PS_SetParamDouble(void *p, int n, double w) { var_set_double(param(STMT(p), n), 3, w); }
static void PS_SetParamDate(void *p, int n, double w) { var_set_double(param(STMT(p), n), 5, w); }
static void PS_SetParamNull(void *p, int n) { var_clear(param(STMT(p), n)); }

static void ps_exec(Stmt *s) {
    if (!s->h) raise_msg("Anweisung ist nicht vorbereitet");
    if (!stmt_exec(s)) raise_fb();
}

static void PS_Execute(void *p) { ps_exec(STMT(p)); }

static int PS_ExecuteCount(void *p) {
    Stmt *s = STMT(p);
    ps_exec(s);
    ISC_STATUS st[20];
    char item = isc_info_sql_records, res[64];
    isc_dsql_sql_info(st, &s->h, 1, &item, sizeof res, res);
    if (res[0] != isc_info_sql_records) return 0;
    int count = 0;
    char *q = res + 3;
    while (*q != isc_info_end) {
        char t = *q++;
        short l = (short)isc_vax_integer(q, 2); q += 2;
        int v = isc_vax_integer(q, l); q += l;
        if (t == isc_info_req_insert_count || t == isc_info_req_update_count || t == isc_info_req_delete_count) count += v;
    }
    return count;
}

static int ps_first(Stmt *s, Var *v) {
    ps_exec(s);
    int r = stmt_fetch(s);
    if (r < 0) raise_fb();
    if (r == 1) col_value(s, 0, v);
    stmt_close_cursor(s);
    return r;
}

static int PS_DoSQL_i(void *p, int def) { Var v = {0}; ps_first(STMT(p), &v); int r = v.type ? var_to_int(&v) : def; var_clear(&v); return r; }
static double PS_DoSQL_d(void *p, double def) { Var v = {0}; ps_first(STMT(p), &v); double r = v.type ? var_to_double(&v) : def; var_clear(&v); return r; }
static MonoString *PS_DoSQL_s(void *p, MonoString *def) {
    Var v = {0};
    ps_first(STMT(p), &v);
    if (!v.type) return def;
    char *t = var_to_text(&v);
    MonoString *r = newstr(t);
    free(t); var_clear(&v);
    return r;
}

static int ps_rows(Stmt *s, RowFn f, void *ctx, int max) {
    ps_exec(s);
    int rows = 0, r = 0;
    slots_alloc(0);
    while ((max < 0 || rows < max) && (r = stmt_fetch(s)) == 1) f(s, ctx, rows++);
    stmt_close_cursor(s);
    if (r < 0) raise_fb();
    return rows;
}

static int PS_xDoSQL(void *p) { int n = 0; ps_rows(STMT(p), row_to_slots, &n, 1); return n; }
static int PS_aDoSQL(void *p) { return ps_rows(STMT(p), col0_to_slot, NULL, -1); }
static void PS_mDoSQL(void *p, int *rows, int *cols) { int n = 0; *rows = ps_rows(STMT(p), row_to_slots, &n, -1); *cols = *rows ? n : 0; }

static int PS_Fetch(void *p) {
    Stmt *s = STMT(p);
    int r = stmt_fetch(s);
    if (r < 0) raise_fb();
    return r == 1;
}

static void ps_col(Stmt *s, int c, Var *v) {
    if (!s->havecol || c < 0 || c >= s->out->sqld) { snprintf(errbuf, sizeof errbuf, "Spalte %d gibt es nicht", c); raise_msg(errbuf); }
    col_value(s, c, v);
}

static void PS_GetVal(void *p, int c) { slots_alloc(1); ps_col(STMT(p), c, slot(0)); }
static MonoString *PS_GetValString(void *p, int c) { Var v = {0}; ps_col(STMT(p), c, &v); char *t = var_to_text(&v); MonoString *r = newstr(t); free(t); var_clear(&v); return r; }
static int PS_GetValInt(void *p, int c) { Var v = {0}; ps_col(STMT(p), c, &v); int r = var_to_int(&v); var_clear(&v); return r; }
static int PS_GetValNull(void *p, int c) { Var v = {0}; ps_col(STMT(p), c, &v); int r = v.type == 0; var_clear(&v); return r; }
static double PS_GetValDouble(void *p, int c) { Var v = {0}; ps_col(STMT(p), c, &v); double r = var_to_double(&v); var_clear(&v); return r; }
static double PS_GetValDate(void *p, int c) { return PS_GetValDouble(p, c); }

/* fType of DBTools: ftVariant, ftString, ftFloat, ftInteger, ftDate, ftBlob, ftBoolean, ftCurrency */
static int ftype(int sqltype, int scale, int isbool) {
    if (isbool) return 6;
    switch (sqltype & ~1) {
    case SQL_TEXT: case SQL_VARYING: return 1;
    case SQL_SHORT: case SQL_LONG: case SQL_INT64: return scale < 0 ? 7 : 3;
    case SQL_FLOAT: case SQL_DOUBLE: case SQL_D_FLOAT: return 2;
    case SQL_TIMESTAMP: case SQL_TYPE_DATE: case SQL_TYPE_TIME: return 4;
    case SQL_BLOB: return 5;
    case SQL_BOOLEAN: return 6;
    default: return 0;
    }
}

static void PS_ColInfo(void *p, int c, MonoString **name, MonoString **table, int *type, int *size) {
    Stmt *s = STMT(p);
    stmt_colinfo(s);
    if (c < 0 || c >= s->out->sqld) raise_msg("Spalte gibt es nicht");
    Col *k = &s->cols[c];
    *name = newstr(k->name); *table = newstr(k->rel);
    *type = ftype(k->sqltype, k->sqlscale, k->isbool);
    *size = k->sqllen;
}
static int PS_ColCount(void *p) { return STMT(p)->out ? STMT(p)->out->sqld : 0; }
static void PS_ParamInfo(void *p, int c, MonoString **name, MonoString **table, int *type, int *size) {
    Stmt *s = STMT(p);
    if (c < 0 || c >= s->nparams) raise_msg("Parameter gibt es nicht");
    XSQLVAR *v = &s->in->sqlvar[c];
    *name = newstr(""); *table = newstr("");
    *type = ftype(v->sqltype, v->sqlscale, 0);
    *size = v->sqllen;
}
static int PS_ParamCount(void *p) { return STMT(p)->nparams; }
static void PS_CloseCursor(void *p) { stmt_close_cursor(STMT(p)); }

/* ------------------------------------------------------------------ Recordset */

typedef struct RS {
    Conn *c;
    int ncols;
    Col *cols;
    int nrows, cap;
    Var **rows;
    int pos;
    Var *edit;          /* edit buffer */
    char *dirty;
    int editnew;
    char table[68];
    int idcol;
} RS;

#define RSP(p) ((RS *)(p))

static int rs_find(RS *r, const char *name) {
    for (int i = 0; i < r->ncols; i++) if (!strcasecmp(r->cols[i].name, name)) return i;
    return -1;
}

static void rs_setup(RS *r) {
    r->idcol = rs_find(r, "ID");
    r->table[0] = 0;
    for (int i = 0; i < r->ncols; i++) if (r->cols[i].rel[0]) { strcpy(r->table, r->cols[i].rel); break; }
}

static void rs_addrow(RS *r, Var *row) {
    if (r->nrows == r->cap) { r->cap = r->cap ? r->cap * 2 : 16; r->rows = realloc(r->rows, sizeof(Var *) * r->cap); }
    r->rows[r->nrows++] = row;
}

static void rs_free_row(RS *r, Var *row) {
    if (!row) return;
    for (int i = 0; i < r->ncols; i++) var_clear(&row[i]);
    free(row);
}

static void rs_cancel(RS *r) {
    rs_free_row(r, r->edit);
    r->edit = NULL;
    free(r->dirty);
    r->dirty = NULL;
    r->editnew = 0;
}

static void *FB_OpenRecordset_(void *p, MonoString *sql, MonoBoolean lazy, int pcount) {
    Conn *c = CONN(p);
    NEEDCONN(c);
    char *q = mstr(sql);
    Stmt s = {0};
    RS *r = calloc(1, sizeof(RS));
    r->c = c;
    int ok = run_sql(&s, c, q, pcount), f = 0;
    if (ok) {
        r->ncols = s.out->sqld;
        r->cols = malloc(sizeof(Col) * (r->ncols ? r->ncols : 1));
        memcpy(r->cols, s.cols, sizeof(Col) * r->ncols);
        while ((f = stmt_fetch(&s)) == 1) {
            Var *row = calloc(r->ncols ? r->ncols : 1, sizeof(Var));
            for (int i = 0; i < r->ncols; i++) col_value(&s, i, &row[i]);
            rs_addrow(r, row);
        }
        if (f < 0) ok = 0;
    }
    if (!ok) fb_fehler(q);
    stmt_free(&s);
    mfree(q);
    if (!ok) { free(r->cols); for (int i = 0; i < r->nrows; i++) free(r->rows[i]); free(r->rows); free(r); raise_msg(errbuf); }
    rs_setup(r);
    return r;
}

static void *RS_Init(void) {
    RS *r = calloc(1, sizeof(RS));
    int n = nslots;   /* the column names are in the value slots */
    r->ncols = n;
    r->cols = calloc(n ? n : 1, sizeof(Col));
    for (int i = 0; i < n; i++) {
        char *t = var_to_text(&slots[i]);
        snprintf(r->cols[i].name, sizeof r->cols[i].name, "%s", t ? t : "");
        free(t);
        r->cols[i].sqltype = SQL_VARYING;
        r->cols[i].sqllen = 255;
    }
    rs_setup(r);
    return r;
}

static void *RS_Clone(void *p) {
    RS *o = RSP(p), *r = calloc(1, sizeof(RS));
    *r = *o;
    r->rows = NULL; r->nrows = r->cap = 0; r->edit = NULL; r->dirty = NULL; r->editnew = 0;
    r->cols = malloc(sizeof(Col) * (o->ncols ? o->ncols : 1));
    memcpy(r->cols, o->cols, sizeof(Col) * o->ncols);
    for (int i = 0; i < o->nrows; i++) {
        Var *row = calloc(o->ncols ? o->ncols : 1, sizeof(Var));
        for (int k = 0; k < o->ncols; k++) var_copy(&row[k], &o->rows[i][k]);
        rs_addrow(r, row);
    }
    r->pos = 0;
    return r;
}

static void RS_Close(void *p) {
    RS *r = RSP(p);
    if (!r) return;
    rs_cancel(r);
    for (int i = 0; i < r->nrows; i++) rs_free_row(r, r->rows[i]);
    free(r->rows);
    free(r->cols);
    free(r);
}

static int RS_Count(void *p) { return RSP(p)->nrows; }
static int RS_ColumnCount(void *p) { return RSP(p)->ncols; }

static int rs_col(RS *r, MonoString *name) {
    char *n = mstr(name);
    int c = rs_find(r, n);
    if (c < 0) { snprintf(errbuf, sizeof errbuf, "Unbekannter Feldname: %s", n); mfree(n); raise_msg(errbuf); }
    mfree(n);
    return c;
}

/* the value of column c in the current row (or in the edit buffer) */
static Var *rs_cell(RS *r, int c) {
    if (c < 0 || c >= r->ncols) raise_msg("Spalte gibt es nicht");
    if (r->edit) return &r->edit[c];
    if (r->pos < 0 || r->pos >= r->nrows) raise_msg("Kein aktueller Datensatz");
    return &r->rows[r->pos][c];
}

/* a cell to write: starts editing the current row if needed */
static Var *rs_wcell(RS *r, int c) {
    if (c < 0 || c >= r->ncols) raise_msg("Spalte gibt es nicht");
    if (!r->edit) {
        if (r->pos < 0 || r->pos >= r->nrows) raise_msg("Kein aktueller Datensatz");
        r->edit = calloc(r->ncols ? r->ncols : 1, sizeof(Var));
        r->dirty = calloc(r->ncols ? r->ncols : 1, 1);
        for (int i = 0; i < r->ncols; i++) var_copy(&r->edit[i], &r->rows[r->pos][i]);
    }
    r->dirty[c] = 1;
    return &r->edit[c];
}

static MonoString *cell_string(Var *v) { char *t = var_to_text(v); MonoString *m = newstr(t); free(t); return m; }

static MonoString *RS_GetFieldString(void *p, MonoString *n) { RS *r = RSP(p); return cell_string(rs_cell(r, rs_col(r, n))); }
static int RS_GetFieldInt(void *p, MonoString *n) { RS *r = RSP(p); return var_to_int(rs_cell(r, rs_col(r, n))); }
static int RS_GetFieldNull(void *p, MonoString *n) { RS *r = RSP(p); return rs_cell(r, rs_col(r, n))->type == 0; }
static double RS_GetFieldDouble(void *p, MonoString *n) { RS *r = RSP(p); return var_to_double(rs_cell(r, rs_col(r, n))); }
static double RS_GetFieldDate(void *p, MonoString *n) { return RS_GetFieldDouble(p, n); }
static void RS_GetField(void *p, MonoString *n) { RS *r = RSP(p); Var *v = rs_cell(r, rs_col(r, n)); slots_alloc(1); var_copy(slot(0), v); }

static void set_text(Var *v, MonoString *w) { char *t = mstr(w); var_set_text(v, t, -1); mfree(t); }

static void RS_SetFieldString(void *p, MonoString *n, MonoString *w) { RS *r = RSP(p); set_text(rs_wcell(r, rs_col(r, n)), w); }
static void RS_SetFieldInt(void *p, MonoString *n, int w) { RS *r = RSP(p); var_set_int(rs_wcell(r, rs_col(r, n)), w); }
static void RS_SetFieldDouble(void *p, MonoString *n, double w) { RS *r = RSP(p); var_set_double(rs_wcell(r, rs_col(r, n)), 3, w); }
static void RS_SetFieldDate(void *p, MonoString *n, double w) { RS *r = RSP(p); var_set_double(rs_wcell(r, rs_col(r, n)), 5, w); }
static void RS_SetFieldNull(void *p, MonoString *n) { RS *r = RSP(p); var_clear(rs_wcell(r, rs_col(r, n))); }

static MonoString *RS_GetColString(void *p, int c) { return cell_string(rs_cell(RSP(p), c)); }
static double RS_GetColDouble(void *p, int c) { return var_to_double(rs_cell(RSP(p), c)); }
static double RS_GetColDate(void *p, int c) { return var_to_double(rs_cell(RSP(p), c)); }
static int RS_GetColInt(void *p, int c) { return var_to_int(rs_cell(RSP(p), c)); }
static int RS_GetColNull(void *p, int c) { return rs_cell(RSP(p), c)->type == 0; }
static void RS_GetCol(void *p, int c) { Var *v = rs_cell(RSP(p), c); slots_alloc(1); var_copy(slot(0), v); }

static void RS_SetColString(void *p, int c, MonoString *w) { set_text(rs_wcell(RSP(p), c), w); }
static void RS_SetColInt(void *p, int c, int w) { var_set_int(rs_wcell(RSP(p), c), w); }
static void RS_SetColDouble(void *p, int c, double w) { var_set_double(rs_wcell(RSP(p), c), 3, w); }
static void RS_SetColDate(void *p, int c, double w) { var_set_double(rs_wcell(RSP(p), c), 5, w); }
static void RS_SetColNull(void *p, int c) { var_clear(rs_wcell(RSP(p), c)); }

static void RS_ColInfo(void *p, int c, MonoString **name, MonoString **table, int *type, int *size) {
    RS *r = RSP(p);
    if (c < 0 || c >= r->ncols) raise_msg("Spalte gibt es nicht");
    Col *k = &r->cols[c];
    char *u = upper(k->name);
    *name = newstr(u); free(u);
    *table = newstr(k->rel);
    *type = ftype(k->sqltype, k->sqlscale, k->isbool);
    *size = k->sqllen;
}

static int RS_FindField(void *p, MonoString *n) { char *t = mstr(n); int c = rs_find(RSP(p), t); mfree(t); return c; }

static int row_bm(RS *r, int i) { return r->idcol >= 0 ? var_to_int(&r->rows[i][r->idcol]) : i + 1; }

static void RS_SetPos(void *p, int pos) { RS *r = RSP(p); rs_cancel(r); r->pos = pos < -1 ? -1 : pos; }
static int RS_GetPos(void *p) { return RSP(p)->pos; }
static int RS_FindBM(void *p, int bm) { RS *r = RSP(p); for (int i = 0; i < r->nrows; i++) if (row_bm(r, i) == bm) return i; return -1; }
static void RS_SetBM(void *p, int bm) { RS *r = RSP(p); int i = RS_FindBM(p, bm); rs_cancel(r); r->pos = i < 0 ? r->nrows : i; }
static int RS_GetBM(void *p) {
    RS *r = RSP(p);
    if (r->edit && r->idcol >= 0) return var_to_int(&r->edit[r->idcol]);
    if (r->pos < 0 || r->pos >= r->nrows) return 0;
    return row_bm(r, r->pos);
}
static int RS_AllBM(void *p) { RS *r = RSP(p); slots_alloc(0); for (int i = 0; i < r->nrows; i++) var_set_int(slot(i), row_bm(r, i)); return r->nrows; }
static void RS_MoveNext(void *p) { RS *r = RSP(p); rs_cancel(r); if (r->pos < r->nrows) r->pos++; }
static int RS_eof(void *p) { RS *r = RSP(p); return r->pos < 0 || r->pos >= r->nrows; }

static void RS_AddNew(void *p) {
    RS *r = RSP(p);
    rs_cancel(r);
    r->edit = calloc(r->ncols ? r->ncols : 1, sizeof(Var));
    r->dirty = calloc(r->ncols ? r->ncols : 1, 1);
    r->editnew = 1;
}

static void RS_AddNew2(void *p, int id) {
    RS *r = RSP(p);
    RS_AddNew(p);
    if (r->idcol >= 0) { var_set_int(&r->edit[r->idcol], id); r->dirty[r->idcol] = 1; }
}

static int writable(RS *r, int i) { return r->table[0] && !strcmp(r->cols[i].rel, r->table) && r->cols[i].field[0]; }

/* writes the edit buffer: INSERT ... RETURNING ID or UPDATE ... WHERE ID=? */
static int RS_Update(void *p) {
    RS *r = RSP(p);
    if (!r->edit) return 1;
    if (r->c) {
        char *sql = malloc(64 + r->ncols * 140), *o = sql;
        int np = 0;
        slots_alloc(0);
        if (r->editnew) {
            o += sprintf(o, "INSERT INTO \"%s\" (", r->table);
            for (int i = 0; i < r->ncols; i++) if (r->dirty[i] && writable(r, i)) { o += sprintf(o, "%s\"%s\"", np ? "," : "", r->cols[i].field); var_copy(slot(np++), &r->edit[i]); }
            if (np == 0) o += sprintf(o, ") VALUES (DEFAULT");
            else { o += sprintf(o, ") VALUES ("); for (int i = 0; i < np; i++) o += sprintf(o, "%s?", i ? "," : ""); }
            o += sprintf(o, ")%s", r->idcol >= 0 ? " RETURNING \"ID\"" : "");
            if (np == 0 && r->idcol < 0) { free(sql); raise_msg("Leerer Datensatz"); }
            if (np == 0) sprintf(sql, "INSERT INTO \"%s\" DEFAULT VALUES RETURNING \"ID\"", r->table);
        } else {
            if (r->idcol < 0) { free(sql); raise_msg("Ändern nur mit ID-Spalte möglich"); }
            o += sprintf(o, "UPDATE \"%s\" SET ", r->table);
            for (int i = 0; i < r->ncols; i++) if (r->dirty[i] && writable(r, i) && i != r->idcol) { o += sprintf(o, "%s\"%s\"=?", np ? "," : "", r->cols[i].field); var_copy(slot(np++), &r->edit[i]); }
            if (np == 0) { free(sql); rs_cancel(r); return 1; }
            o += sprintf(o, " WHERE \"ID\"=?");
            var_copy(slot(np++), &r->rows[r->pos][r->idcol]);
        }
        Stmt s = {0};
        int ok = run_sql(&s, r->c, sql, np);
        if (ok && r->editnew && r->idcol >= 0 && stmt_fetch(&s) == 1) col_value(&s, 0, &r->edit[r->idcol]);
        if (!ok) fb_fehler(sql);
        stmt_free(&s);
        free(sql);
        if (!ok) raise_msg(errbuf);
    }
    if (r->editnew) { rs_addrow(r, r->edit); r->pos = r->nrows - 1; }
    else { rs_free_row(r, r->rows[r->pos]); r->rows[r->pos] = r->edit; }
    r->edit = NULL;
    rs_cancel(r);
    return 1;
}

static void RS_CancelUpdate(void *p) { rs_cancel(RSP(p)); }

static void RS_Delete(void *p) {
    RS *r = RSP(p);
    rs_cancel(r);
    if (r->pos < 0 || r->pos >= r->nrows) raise_msg("Kein aktueller Datensatz");
    if (r->c) {
        if (r->idcol < 0 || !r->table[0]) raise_msg("Löschen nur mit ID-Spalte möglich");
        char sql[160];
        snprintf(sql, sizeof sql, "DELETE FROM \"%s\" WHERE \"ID\"=?", r->table);
        slots_alloc(0);
        var_copy(slot(0), &r->rows[r->pos][r->idcol]);
        Stmt s = {0};
        int ok = run_sql(&s, r->c, sql, 1);
        if (!ok) fb_fehler(NULL);
        stmt_free(&s);
        if (!ok) raise_msg(errbuf);
    }
    rs_free_row(r, r->rows[r->pos]);
    memmove(r->rows + r->pos, r->rows + r->pos + 1, sizeof(Var *) * (r->nrows - r->pos - 1));
    r->nrows--;
    r->pos--;
}

static void RS_Resync(void *p) {
    RS *r = RSP(p);
    rs_cancel(r);
    if (!r->c || r->idcol < 0 || r->pos < 0 || r->pos >= r->nrows) return;
    char sql[200];
    snprintf(sql, sizeof sql, "SELECT * FROM \"%s\" WHERE \"ID\"=?", r->table);
    slots_alloc(0);
    var_copy(slot(0), &r->rows[r->pos][r->idcol]);
    Stmt s = {0};
    int ok = run_sql(&s, r->c, sql, 1);
    if (ok && stmt_fetch(&s) == 1) {
        for (int i = 0; i < s.out->sqld; i++) {
            int c = -1;
            for (int k = 0; k < r->ncols; k++) if (!strcmp(r->cols[k].field, s.cols[i].field) && writable(r, k)) c = k;
            if (c >= 0) col_value(&s, i, &r->rows[r->pos][c]);
        }
    }
    if (!ok) fb_fehler(NULL);
    stmt_free(&s);
    if (!ok) raise_msg(errbuf);
}

static void RS_AddRow(void *p) {
    RS *r = RSP(p);
    rs_cancel(r);
    Var *row = calloc(r->ncols ? r->ncols : 1, sizeof(Var));
    for (int i = 0; i < r->ncols && i < nslots; i++) var_copy(&row[i], &slots[i]);
    rs_addrow(r, row);
    r->pos = r->nrows - 1;
}

static int RS_GetRow(void *p) {
    RS *r = RSP(p);
    slots_alloc(0);
    for (int i = 0; i < r->ncols; i++) var_copy(slot(i), rs_cell(r, i));
    return r->ncols;
}

static int sort_col, sort_asc;
static int var_cmp(const Var *a, const Var *b) {
    if (!a->type || !b->type) return a->type ? 1 : (b->type ? -1 : 0);
    if (a->type == 6 || b->type == 6 || a->type == 8) {
        char *x = var_to_text(a), *y = var_to_text(b);
        int r = strcasecmp(x, y);
        free(x); free(y);
        return r;
    }
    double x = var_to_double(a), y = var_to_double(b);
    return x < y ? -1 : x > y;
}
static int row_cmp(const void *a, const void *b) {
    int r = var_cmp(&(*(Var **)a)[sort_col], &(*(Var **)b)[sort_col]);
    return sort_asc ? r : -r;
}

static void RS_Sort(void *p, MonoString *n, MonoBoolean asc) {
    static pthread_mutex_t m = PTHREAD_MUTEX_INITIALIZER;
    RS *r = RSP(p);
    int c = rs_col(r, n);
    rs_cancel(r);
    pthread_mutex_lock(&m);
    sort_col = c; sort_asc = asc;
    qsort(r->rows, r->nrows, sizeof(Var *), row_cmp);
    pthread_mutex_unlock(&m);
    r->pos = 0;
}

static void csv_cell(FILE *f, const char *t, int quote) {
    if (!quote) { fputs(t ? t : "", f); return; }
    fputc('"', f);
    for (const char *q = t ? t : ""; *q; q++) { if (*q == '"') fputc('"', f); fputc(*q, f); }
    fputc('"', f);
}

/* export as text file with ';' between the columns (UTF-8); with create a new file with header */
static void RS_Export2(void *p, MonoString *dname, MonoString *tname, MonoBoolean create, MonoBoolean convert) {
    RS *r = RSP(p);
    char *fn = mstr(dname);
    FILE *f = fopen(fn, create ? "w" : "a");
    if (!f) { snprintf(errbuf, sizeof errbuf, "Datei kann nicht geschrieben werden: %s", fn); mfree(fn); raise_msg(errbuf); }
    mfree(fn);
    if (create) {
        for (int i = 0; i < r->ncols; i++) { if (i) fputc(';', f); csv_cell(f, r->cols[i].name, 1); }
        fputc('\n', f);
    }
    for (int k = 0; k < r->nrows; k++) {
        for (int i = 0; i < r->ncols; i++) {
            if (i) fputc(';', f);
            char *t = var_to_text(&r->rows[k][i]);
            csv_cell(f, t, convert || r->rows[k][i].type == 6);
            free(t);
        }
        fputc('\n', f);
    }
    fclose(f);
}

/* ------------------------------------------------------------------ dConv, Cfg */

static void AllocVars(int n) { slots_alloc(n); }

static int GetVar(int idx, int *i, float *f, double *d, MonoString **s, MonoArray **b) {
    Var *v = slot(idx);
    *i = v->i; *f = (float)v->d; *d = v->d; *s = NULL; *b = NULL;
    if (v->type == 6) *s = newstr(v->s);
    if (v->type == 8) *b = newbytes(v->s, v->len);
    return v->type;
}
static int GetVarInt(int idx) { return var_to_int(slot(idx)); }
static MonoString *GetVarString(int idx) { return cell_string(slot(idx)); }
static MonoArray *GetVarBytes(int idx) {
    Var *v = slot(idx);
    if (v->type == 0) return NULL;
    if (v->type == 8 || v->type == 6) return newbytes(v->s, v->len);
    char *t = var_to_text(v);
    MonoArray *a = newbytes(t, (int)strlen(t));
    free(t);
    return a;
}
static void SetVarString(int c, MonoString *w) { if (!w) var_clear(slot(c)); else set_text(slot(c), w); }
static void SetVarInt(int c, int w) { var_set_int(slot(c), w); }
static void SetVarDouble(int c, double w) { var_set_double(slot(c), 3, w); }
static void SetVarDate(int c, double w) { var_set_double(slot(c), 5, w); }
static void SetVarNull(int c) { var_clear(slot(c)); }
/* the connections use UTF8 or a character set converted by iconv: no character map is needed */
static MonoString *Unicode2DB(MonoString *s) { return s; }
static MonoString *DB2Unicode(MonoString *s) { return s; }

static void DB_LogEntry(MonoString *m) { char *t = mstr(m); log_add("%s", t ? t : ""); mfree(t); }
static MonoString *DB_GetLog(void) {
    pthread_mutex_lock(&logmutex);
    char *t = malloc(loglen + 1);
    memcpy(t, logbuf, loglen);
    t[loglen] = 0;
    pthread_mutex_unlock(&logmutex);
    MonoString *r = newstr(t);
    free(t);
    return r;
}

/* ------------------------------------------------------------------ registration */

#define REG(cls, f) mono_add_internal_call("DBTools." cls "::" #f, (const void *)f)

EXPORT void DB_RegisterCalls(void) {
    REG("Datenbank", FB_Connect); REG("Datenbank", FB_CreateDB); REG("Datenbank", FB_CreateDB2);
    REG("Datenbank", FB_Disconnect); REG("Datenbank", FB_DropDB); REG("Datenbank", FB_GetHostVersion);
    REG("Datenbank", FB_Execute); REG("Datenbank", FB_DoSQL_i); REG("Datenbank", FB_DoSQL_d); REG("Datenbank", FB_DoSQL_s);
    REG("Datenbank", FB_xDoSQL); REG("Datenbank", FB_aDoSQL); REG("Datenbank", FB_mDoSQL);
    REG("Datenbank", FB_BeginTrans); REG("Datenbank", FB_Commit); REG("Datenbank", FB_Rollback);
    REG("Datenbank", FB_PushTrans); REG("Datenbank", FB_PopTrans); REG("Datenbank", FB_OpenRecordset_);
    REG("Datenbank", FB_ConCount); REG("Datenbank", FB_bPutBLOB_s); REG("Datenbank", FB_bGetBLOBBytes);
    REG("Datenbank", FB_bLoadFromFile); REG("Datenbank", FB_bSave); REG("Datenbank", FB_ReloadMetaData);
    REG("Datenbank", FB_dbIsLocal); REG("Datenbank", FB_dbIs25); REG("Datenbank", FB_Is25);
    REG("Datenbank", FB_dbHost); REG("Datenbank", FB_dbName); REG("Datenbank", FB_CreateIdTrigger);
    REG("Datenbank", FB_SetSmartCommit); REG("Datenbank", FB_GetSmartCommit); REG("Datenbank", FB_GetAutoCommit);
    REG("Datenbank", FB_DoSmartCommit); REG("Datenbank", FB_FeldType); REG("Datenbank", FB_PatchFB5);
    REG("Datenbank", FB_GibtFeld); REG("Datenbank", FB_GibtTabelle); REG("Datenbank", FB_IstView);
    REG("Datenbank", FB_CurrentConnection); REG("Datenbank", FB_ReplikationsTrigger);

    REG("PreparedStatement", PS_Create); REG("PreparedStatement", PS_Close); REG("PreparedStatement", PS_Prepare);
    REG("PreparedStatement", PS_SetParamString); REG("PreparedStatement", PS_SetParamBytes); REG("PreparedStatement", PS_SetParamInt);
    REG("PreparedStatement", PS_SetParamDouble); REG("PreparedStatement", PS_SetParamDate); REG("PreparedStatement", PS_SetParamNull);
    REG("PreparedStatement", PS_Execute); REG("PreparedStatement", PS_ExecuteCount);
    REG("PreparedStatement", PS_DoSQL_i); REG("PreparedStatement", PS_DoSQL_d); REG("PreparedStatement", PS_DoSQL_s);
    REG("PreparedStatement", PS_xDoSQL); REG("PreparedStatement", PS_aDoSQL); REG("PreparedStatement", PS_mDoSQL);
    REG("PreparedStatement", PS_Fetch); REG("PreparedStatement", PS_GetVal); REG("PreparedStatement", PS_GetValString);
    REG("PreparedStatement", PS_GetValInt); REG("PreparedStatement", PS_GetValNull); REG("PreparedStatement", PS_GetValDouble);
    REG("PreparedStatement", PS_GetValDate); REG("PreparedStatement", PS_ColInfo); REG("PreparedStatement", PS_ColCount);
    REG("PreparedStatement", PS_ParamInfo); REG("PreparedStatement", PS_ParamCount); REG("PreparedStatement", PS_CloseCursor);

    REG("Recordset", RS_Init); REG("Recordset", RS_Clone); REG("Recordset", RS_Close); REG("Recordset", RS_Count);
    REG("Recordset", RS_ColumnCount); REG("Recordset", RS_GetFieldString); REG("Recordset", RS_GetFieldInt);
    REG("Recordset", RS_GetFieldNull); REG("Recordset", RS_GetFieldDouble); REG("Recordset", RS_GetFieldDate);
    REG("Recordset", RS_GetField); REG("Recordset", RS_SetFieldString); REG("Recordset", RS_SetFieldInt);
    REG("Recordset", RS_SetFieldDouble); REG("Recordset", RS_SetFieldDate); REG("Recordset", RS_SetFieldNull);
    REG("Recordset", RS_GetColString); REG("Recordset", RS_GetColDouble); REG("Recordset", RS_GetColDate);
    REG("Recordset", RS_GetColInt); REG("Recordset", RS_GetColNull); REG("Recordset", RS_GetCol);
    REG("Recordset", RS_SetColString); REG("Recordset", RS_SetColInt); REG("Recordset", RS_SetColDouble);
    REG("Recordset", RS_SetColDate); REG("Recordset", RS_SetColNull); REG("Recordset", RS_ColInfo);
    REG("Recordset", RS_FindField); REG("Recordset", RS_SetPos); REG("Recordset", RS_SetBM); REG("Recordset", RS_GetPos);
    REG("Recordset", RS_GetBM); REG("Recordset", RS_FindBM); REG("Recordset", RS_AllBM); REG("Recordset", RS_MoveNext);
    REG("Recordset", RS_eof); REG("Recordset", RS_AddNew); REG("Recordset", RS_AddNew2); REG("Recordset", RS_AddRow);
    REG("Recordset", RS_GetRow); REG("Recordset", RS_Update); REG("Recordset", RS_CancelUpdate); REG("Recordset", RS_Delete);
    REG("Recordset", RS_Resync); REG("Recordset", RS_Sort); REG("Recordset", RS_Export2);

    REG("dConv", AllocVars); REG("dConv", GetVar); REG("dConv", GetVarInt); REG("dConv", GetVarString);
    REG("dConv", GetVarBytes); REG("dConv", SetVarString); REG("dConv", SetVarInt); REG("dConv", SetVarDouble);
    REG("dConv", SetVarDate); REG("dConv", SetVarNull); REG("dConv", Unicode2DB); REG("dConv", DB2Unicode);

    REG("Cfg", DB_LogEntry); REG("Cfg", DB_GetLog);
}
