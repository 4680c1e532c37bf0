/* Stand-in for the closed grid library libmgrid.dylib: fetches one file at a time over HTTP
   with libcurl (which honours http_proxy) in a background thread, appending to the local file. */
#include <curl/curl.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

enum { ST_IDLE, ST_CONNECTING, ST_RECEIVING, ST_COMPLETE, ST_STOPPED, ST_FAILED };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static pthread_t worker;
static int has_worker;          /* a thread was started and not joined yet */
static int running;             /* the thread is still transferring */
static int stop_asked;
static int state;
static double speed;            /* KB/s */
static long long start_size, received;
static double sample_time;
static long long sample_bytes;
static CURL *curl;
static int out_fd = -1;
static char info[256];

static void global_init(void)
{
    curl_global_init(CURL_GLOBAL_DEFAULT);
}

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* ---- minimal reader for a flat JSON object ---- */

static int hex4(const char *s)
{
    int v = 0;
    for (int i = 0; i < 4; i++)
    {
        char c = s[i];
        int d = c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
        if (d < 0)
            return -1;
        v = v * 16 + d;
    }
    return v;
}

static char *put_utf8(char *o, unsigned c)
{
    if (c < 0x80)
        *o++ = (char)c;
    else if (c < 0x800)
    {
        *o++ = (char)(0xC0 | c >> 6);
        *o++ = (char)(0x80 | (c & 0x3F));
    }
    else if (c < 0x10000)
    {
        *o++ = (char)(0xE0 | c >> 12);
        *o++ = (char)(0x80 | (c >> 6 & 0x3F));
        *o++ = (char)(0x80 | (c & 0x3F));
    }
    else
    {
        *o++ = (char)(0xF0 | c >> 18);
        *o++ = (char)(0x80 | (c >> 12 & 0x3F));
        *o++ = (char)(0x80 | (c >> 6 & 0x3F));
        *o++ = (char)(0x80 | (c & 0x3F));
    }
    return o;
}

/* *p points just after an opening quote; returns the decoded text (malloc'd) and moves *p past the closing quote */
static char *read_string(const char **p)
{
    const char *s = *p;
    char *out = malloc(strlen(s) + 1), *o = out;
    if (!out)
        return NULL;
    while (*s && *s != '"')
    {
        if (*s != '\\')
        {
            *o++ = *s++;
            continue;
        }
        s++;
        switch (*s)
        {
        case 'b': *o++ = '\b'; break;
        case 'f': *o++ = '\f'; break;
        case 'n': *o++ = '\n'; break;
        case 'r': *o++ = '\r'; break;
        case 't': *o++ = '\t'; break;
        case 'u':
        {
            int c = hex4(s + 1);
            if (c < 0)
                goto bad;
            s += 4;
            if (c >= 0xD800 && c < 0xDC00 && s[1] == '\\' && s[2] == 'u')
            {
                int lo = hex4(s + 3);
                if (lo >= 0xDC00 && lo < 0xE000)
                {
                    c = 0x10000 + ((c - 0xD800) << 10) + (lo - 0xDC00);
                    s += 6;
                }
            }
            o = put_utf8(o, (unsigned)c);
            break;
        }
        case '\0': goto bad;
        default: *o++ = *s; break;      /* \" \\ \/ */
        }
        s++;
    }
    if (*s != '"')
        goto bad;
    *o = '\0';
    *p = s + 1;
    return out;
bad:
    free(out);
    return NULL;
}

static const char *skip_ws(const char *s)
{
    while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n')
        s++;
    return s;
}

/* value of <key> in a flat JSON object (malloc'd), or NULL */
static char *json_get(const char *json, const char *key)
{
    const char *s = skip_ws(json);
    if (*s++ != '{')
        return NULL;
    for (;;)
    {
        s = skip_ws(s);
        if (*s++ != '"')
            return NULL;
        char *name = read_string(&s);
        if (!name)
            return NULL;
        s = skip_ws(s);
        if (*s++ != ':')
        {
            free(name);
            return NULL;
        }
        s = skip_ws(s);
        char *value;
        if (*s == '"')
        {
            s++;
            value = read_string(&s);
        }
        else
        {
            size_t n = strcspn(s, ",}");
            while (n > 0 && (s[n - 1] == ' ' || s[n - 1] == '\t' || s[n - 1] == '\r' || s[n - 1] == '\n'))
                n--;
            value = strndup(s, n);
            s += strcspn(s, ",}");
        }
        int found = value && strcmp(name, key) == 0;
        free(name);
        if (found)
            return value;
        free(value);
        s = skip_ws(s);
        if (*s++ != ',')
            return NULL;
    }
}

/* ---- transfer ---- */

static size_t on_data(char *data, size_t size, size_t count, void *user)
{
    size_t total = size * count, done = 0;
    (void)user;
    while (done < total)
    {
        ssize_t n = write(out_fd, data + done, total - done);
        if (n <= 0)
            return 0;
        done += (size_t)n;
    }
    pthread_mutex_lock(&lock);
    received += (long long)total;
    state = ST_RECEIVING;
    int stop = stop_asked;
    pthread_mutex_unlock(&lock);
    return stop ? 0 : total;
}

static int on_progress(void *user, curl_off_t dltotal, curl_off_t dlnow, curl_off_t ultotal, curl_off_t ulnow)
{
    (void)user; (void)dltotal; (void)dlnow; (void)ultotal; (void)ulnow;
    double t = now();
    pthread_mutex_lock(&lock);
    if (t - sample_time >= 0.5)
    {
        speed = (received - sample_bytes) / (t - sample_time) / 1024.0;
        sample_time = t;
        sample_bytes = received;
    }
    int stop = stop_asked;
    pthread_mutex_unlock(&lock);
    return stop;
}

static void *run(void *arg)
{
    (void)arg;
    CURLcode rc = curl_easy_perform(curl);
    curl_easy_cleanup(curl);
    curl = NULL;
    close(out_fd);
    out_fd = -1;
    pthread_mutex_lock(&lock);
    state = rc == CURLE_OK ? ST_COMPLETE : stop_asked ? ST_STOPPED : ST_FAILED;
    speed = 0;
    running = 0;
    pthread_mutex_unlock(&lock);
    return NULL;
}

int startDownload(const char *json)
{
    pthread_once(&once, global_init);
    pthread_mutex_lock(&lock);
    if (running)
    {
        pthread_mutex_unlock(&lock);
        return -2;
    }
    if (has_worker)
    {
        pthread_join(worker, NULL);     /* already finished */
        has_worker = 0;
    }

    int result = -1;
    char *server = json ? json_get(json, "server") : NULL;
    char *name = json ? json_get(json, "serverfilename") : NULL;
    char *local = json ? json_get(json, "localfilename") : NULL;
    char *size = json ? json_get(json, "filesize") : NULL;
    long long filesize = size ? atoll(size) : 0;
    struct stat st;
    if (!server || !name || !local || !*server || !*name || !*local)
        goto done;
    out_fd = open(local, O_WRONLY | O_APPEND | O_CREAT, 0644);
    if (out_fd < 0 || fstat(out_fd, &st) != 0)
        goto fail;

    start_size = st.st_size;
    received = 0;
    speed = 0;
    stop_asked = 0;
    sample_time = now();
    sample_bytes = 0;
    if (filesize > 0 && start_size >= filesize)
    {
        state = ST_COMPLETE;            /* nothing left to fetch */
        close(out_fd);
        out_fd = -1;
        result = 0;
        goto done;
    }

    curl = curl_easy_init();
    if (!curl)
        goto fail;
    char *escaped = curl_easy_escape(curl, name, 0);
    size_t len = strlen(server);
    while (len > 0 && server[len - 1] == '/')
        len--;
    char *url = malloc(len + strlen(escaped) + 2);
    sprintf(url, "%.*s/%s", (int)len, server, escaped);
    curl_free(escaped);
    curl_easy_setopt(curl, CURLOPT_URL, url);
    free(url);
    curl_easy_setopt(curl, CURLOPT_HTTPGET, 1L);
    curl_easy_setopt(curl, CURLOPT_RESUME_FROM_LARGE, (curl_off_t)start_size);
    curl_easy_setopt(curl, CURLOPT_FAILONERROR, 1L);
    curl_easy_setopt(curl, CURLOPT_USERAGENT, "mgrid/1.0");
    curl_easy_setopt(curl, CURLOPT_FOLLOWLOCATION, 1L);
    curl_easy_setopt(curl, CURLOPT_NOSIGNAL, 1L);
    curl_easy_setopt(curl, CURLOPT_CONNECTTIMEOUT, 30L);
    curl_easy_setopt(curl, CURLOPT_LOW_SPEED_LIMIT, 1L);
    curl_easy_setopt(curl, CURLOPT_LOW_SPEED_TIME, 60L);
    curl_easy_setopt(curl, CURLOPT_WRITEFUNCTION, on_data);
    curl_easy_setopt(curl, CURLOPT_NOPROGRESS, 0L);
    curl_easy_setopt(curl, CURLOPT_XFERINFOFUNCTION, on_progress);

    state = ST_CONNECTING;
    running = 1;
    if (pthread_create(&worker, NULL, run, NULL) != 0)
    {
        running = 0;
        curl_easy_cleanup(curl);
        curl = NULL;
        goto fail;
    }
    has_worker = 1;
    result = 0;
    goto done;

fail:
    if (out_fd >= 0)
        close(out_fd);
    out_fd = -1;
done:
    pthread_mutex_unlock(&lock);
    free(server);
    free(name);
    free(local);
    free(size);
    return result;
}

const char *getDownInfo(void)
{
    pthread_mutex_lock(&lock);
    long long tenths = (long long)(speed * 10 + 0.5);   /* printed by hand: always a '.' decimal point */
    snprintf(info, sizeof info, "{\"state\":%d,\"speed\":%lld.%lld,\"current_file_size\":%lld,\"receive_size\":%lld}",
             state, tenths / 10, tenths % 10, start_size + received, received);
    pthread_mutex_unlock(&lock);
    return info;
}

int stopDownload(void)
{
    pthread_mutex_lock(&lock);
    int join = has_worker;
    pthread_t thread = worker;
    if (running)
        stop_asked = 1;
    has_worker = 0;
    pthread_mutex_unlock(&lock);
    if (join)
        pthread_join(thread, NULL);
    return 0;
}
