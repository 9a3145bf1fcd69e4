/*
 * Stand-in for hxcurl.dll, the HTTP client that HxPdfSignLibCurl.HxCurl imports
 * (Hx_CallSvrByCurlEx). Sends the request with libcurl and copies the reply body into the
 * caller's buffer.
 *
 * The C# caller hands over its strings as byte arrays with no terminating NUL and no length
 * (Encoding.UTF8.GetBytes(...)). Mono passes a byte[] as a pointer to the array's first
 * element, and its array object keeps the element count in the word just before that
 * (MonoArray: ..., bounds = NULL for a vector, max_length, then the elements). The length is
 * read from there; if the words do not look like a Mono vector the data is taken as
 * NUL-terminated.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <curl/curl.h>

static size_t byte_array_len(const unsigned char *p)
{
    if (!p)
        return 0;
    const uintptr_t *w = (const uintptr_t *)p;
    if (w[-2] == 0 && w[-1] < ((uintptr_t)1 << 31))
        return (size_t)w[-1];
    return strlen((const char *)p);
}

static char *to_cstr(const unsigned char *p)
{
    size_t n = byte_array_len(p);
    char *s = malloc(n + 1);
    if (s) {
        if (n)
            memcpy(s, p, n);
        s[n] = 0;
    }
    return s;
}

struct reply { unsigned char *buf; size_t cap, len; };

static size_t on_data(char *data, size_t size, size_t nmemb, void *user)
{
    struct reply *r = user;
    size_t n = size * nmemb, room = r->cap - r->len;
    memcpy(r->buf + r->len, data, n < room ? n : room);
    r->len += n < room ? n : room;
    return n;
}

/*
 * p_RequestType 1 posts p_szParam, any other value sends a GET. p_szContent_type is a whole
 * header line ("Content-Type: application/json"). p_nTimeOut is in seconds, 0 = no limit.
 * The reply body goes into p_szRet (at most its size less one, so it stays NUL-terminated).
 * Returns the number of bytes written, or -1 when the request fails.
 */
int Hx_CallSvrByCurlEx(const unsigned char *p_szurl, const unsigned char *p_szParam,
                       const unsigned char *p_szContent_type, int p_RequestType,
                       unsigned char *p_szRet, int p_nTimeOut)
{
    struct reply r = { p_szRet, byte_array_len(p_szRet), 0 };
    if (r.cap == 0)
        return -1;
    r.cap--;
    char *url = to_cstr(p_szurl), *param = to_cstr(p_szParam), *ctype = to_cstr(p_szContent_type);
    size_t param_len = byte_array_len(p_szParam);
    struct curl_slist *headers = NULL;
    int ret = -1;
    CURL *curl = curl_easy_init();
    if (curl && url && param && ctype) {
        curl_easy_setopt(curl, CURLOPT_URL, url);
        if (*ctype)
            headers = curl_slist_append(headers, ctype);
        curl_easy_setopt(curl, CURLOPT_HTTPHEADER, headers);
        if (p_RequestType == 1) {
            curl_easy_setopt(curl, CURLOPT_POSTFIELDS, param);
            curl_easy_setopt(curl, CURLOPT_POSTFIELDSIZE, (long)param_len);
        }
        curl_easy_setopt(curl, CURLOPT_TIMEOUT, (long)p_nTimeOut);
        curl_easy_setopt(curl, CURLOPT_NOSIGNAL, 1L);
        curl_easy_setopt(curl, CURLOPT_WRITEFUNCTION, on_data);
        curl_easy_setopt(curl, CURLOPT_WRITEDATA, &r);
        if (curl_easy_perform(curl) == CURLE_OK)
            ret = (int)r.len;
        p_szRet[r.len] = 0;
    }
    curl_slist_free_all(headers);
    if (curl)
        curl_easy_cleanup(curl);
    free(url);
    free(param);
    free(ctype);
    return ret;
}
