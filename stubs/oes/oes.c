/*
 * Stand-in for oes.dll, the OES seal module that HxOES.HxOESAPI imports. It serves the calls
 * MakeSignature makes: OES_GetSignMethod, OES_SetSignParam, OES_GetSignDateTime, OES_Sign,
 * OES_Sign_Mobile_cert (the 14-argument form) and OES_Create_SES_SIGNATURE_byTbs.
 *
 * It builds the GM/T 0031-2014 (v1) seal signature:
 *   SES_Signature ::= SEQUENCE { toSign TBS_Sign, signature BIT STRING }   -- DER SEQUENCE{r, s}
 *   TBS_Sign ::= SEQUENCE {
 *     version INTEGER (1), eseal SESeal (the seal DER handed to OES_SetSignParam),
 *     timeInfo BIT STRING (DER of a UTCTime, or of the RFC 3161 TimeStampToken when a
 *       time-stamp address was set), dataHash BIT STRING (the digest handed to OES_Sign),
 *     propertyInfo IA5String (the document property JSON), cert OCTET STRING (the signer
 *     certificate), signatureAlgorithm OBJECT IDENTIFIER (1.2.156.10197.1.501) }
 * and signs TBS_Sign with SM2/SM3 (ID 1234567812345678) using the software key that belongs to
 * the signer certificate: the first PEM private key in $HXSKF_DIR (else "skf" beside this
 * library) whose public key is the certificate's. A remote seal's key stays on the seal server:
 * when no local key fits, TBS_Sign is POSTed (application/octet-stream) to $HXOES_REMOTE_URL,
 * which answers with the SM2 signature DER. The time stamp is asked for over HTTP
 * (application/timestamp-query) with the SM3 of the digest as message imprint, the TSA app id
 * and secret as Basic credentials when an app id is set.
 *
 * Byte arrays from C# carry no length and the callers pass 0 as the capacity of the output
 * buffers; Mono passes a pointer to the array's first element and keeps the element count in
 * the word before it (bounds = NULL, max_length), which is where the sizes are read from.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <curl/curl.h>
#include <openssl/core_names.h>
#include <openssl/ec.h>
#include <openssl/ecdsa.h>
#include <openssl/err.h>
#include <openssl/evp.h>
#include <openssl/objects.h>
#include <openssl/pem.h>
#include <openssl/rand.h>
#include <openssl/ts.h>
#include <openssl/x509.h>

#define OES_OK 0
#define OES_ERR_PARAM 1     /* missing or malformed input, OES_SetSignParam not done */
#define OES_ERR_BUFFER 2    /* output buffer too small */
#define OES_ERR_METHOD 3    /* sign method other than SM2 */
#define OES_ERR_KEY 4       /* no private key for the signer certificate */
#define OES_ERR_SIGN 5      /* signing failed */
#define OES_ERR_TSA 6       /* no time stamp from the time-stamp server */

#define SM2_SIGN_OID "1.2.156.10197.1.501"
#define SM2_ID "1234567812345678"

/* What OES_SetSignParam hands on to the signing calls. */
static unsigned char *g_seal, *g_cert;
static size_t g_seal_len, g_cert_len;
static char *g_tsa_appid, *g_tsa_secret, *g_tsa_url;

static size_t byte_array_len(const unsigned char *p, size_t fallback)
{
    const uintptr_t *w = (const uintptr_t *)p;
    if (p && w[-2] == 0 && w[-1] < ((uintptr_t)1 << 31))
        return (size_t)w[-1];
    return fallback;
}

/* The room in an output buffer: the length passed in if any, never more than the array. */
static size_t out_capacity(const unsigned char *p, const int *len)
{
    size_t arr = byte_array_len(p, len && *len > 0 ? (size_t)*len : 0);
    return len && *len > 0 && (size_t)*len < arr ? (size_t)*len : arr;
}

static int put_out(unsigned char *out, int *out_len, const unsigned char *data, size_t n)
{
    if (!out || !out_len)
        return OES_ERR_PARAM;
    if (n > out_capacity(out, out_len)) {
        *out_len = (int)n;
        return OES_ERR_BUFFER;
    }
    memcpy(out, data, n);
    *out_len = (int)n;
    return OES_OK;
}

static char *dup_text(const unsigned char *p, int len)
{
    size_t n = p ? strnlen((const char *)p, byte_array_len(p, len > 0 ? (size_t)len : 0)) : 0;
    char *s = malloc(n + 1);
    if (s) {
        if (n)
            memcpy(s, p, n);
        s[n] = 0;
    }
    return s;
}

/* ---- DER writing ---- */

typedef struct { unsigned char *p; size_t len, cap; int failed; } der_buf;

static void put_bytes(der_buf *b, const void *data, size_t n)
{
    if (b->failed)
        return;
    if (b->len + n > b->cap) {
        size_t cap = (b->len + n) * 2 + 64;
        unsigned char *p = realloc(b->p, cap);
        if (!p) {
            b->failed = 1;
            return;
        }
        b->p = p;
        b->cap = cap;
    }
    memcpy(b->p + b->len, data, n);
    b->len += n;
}

static void put_header(der_buf *b, unsigned char tag, size_t n)
{
    unsigned char h[10];
    int k = 0;
    h[k++] = tag;
    if (n < 0x80) {
        h[k++] = (unsigned char)n;
    } else {
        int bytes = 0;
        for (size_t m = n; m; m >>= 8)
            bytes++;
        h[k++] = (unsigned char)(0x80 | bytes);
        while (bytes--)
            h[k++] = (unsigned char)(n >> (8 * bytes));
    }
    put_bytes(b, h, k);
}

static void put_tlv(der_buf *b, unsigned char tag, const void *data, size_t n)
{
    put_header(b, tag, n);
    put_bytes(b, data, n);
}

static void put_bit_string(der_buf *b, const unsigned char *data, size_t n)
{
    put_header(b, 0x03, n + 1);
    put_bytes(b, "", 1); /* no unused bits */
    put_bytes(b, data, n);
}

static void put_oid(der_buf *b, const char *oid)
{
    ASN1_OBJECT *obj = OBJ_txt2obj(oid, 1);
    unsigned char *der = NULL;
    int n = obj ? i2d_ASN1_OBJECT(obj, &der) : -1;
    if (n > 0)
        put_bytes(b, der, n);
    else
        b->failed = 1;
    OPENSSL_free(der);
    ASN1_OBJECT_free(obj);
}

/* Wraps the contents of *inner in a SEQUENCE written to *outer. */
static void put_sequence(der_buf *outer, der_buf *inner)
{
    if (inner->failed)
        outer->failed = 1;
    put_tlv(outer, 0x30, inner->p, inner->len);
}

/* One whole DER element, tagged SEQUENCE. */
static int is_der_sequence(const unsigned char *p, size_t n)
{
    const unsigned char *q = p;
    long len;
    int tag, cls;
    if (!p || !n || (ASN1_get_object(&q, &len, &tag, &cls, (long)n) & 0x80) || tag != V_ASN1_SEQUENCE)
        return 0;
    return (size_t)(q - p) + (size_t)len == n;
}

/* ---- keys and SM2 ---- */

static void key_dir(char *out, size_t n)
{
    const char *dir = getenv("HXSKF_DIR");
    if (dir && *dir) {
        snprintf(out, n, "%s", dir);
        return;
    }
    Dl_info info;
    char self[PATH_MAX] = ".";
    if (dladdr((void *)key_dir, &info) && info.dli_fname)
        snprintf(self, sizeof(self), "%s", info.dli_fname);
    snprintf(out, n, "%s/skf", dirname(self));
}

static int public_point(EVP_PKEY *k, unsigned char pub[65])
{
    size_t len = 0;
    return k && EVP_PKEY_get_octet_string_param(k, OSSL_PKEY_PARAM_PUB_KEY, pub, 65, &len) && len == 65;
}

/* The private key among the PEM files of the key folder whose public key is the certificate's. */
static EVP_PKEY *key_for_cert(X509 *cert)
{
    unsigned char want[65], have[65];
    char dir[PATH_MAX], path[PATH_MAX * 2];
    EVP_PKEY *found = NULL;
    if (!public_point(X509_get0_pubkey(cert), want))
        return NULL;
    key_dir(dir, sizeof(dir));
    DIR *d = opendir(dir);
    struct dirent *e;
    while (d && !found && (e = readdir(d))) {
        size_t l = strlen(e->d_name);
        if (l < 4 || strcmp(e->d_name + l - 4, ".pem"))
            continue;
        snprintf(path, sizeof(path), "%s/%s", dir, e->d_name);
        BIO *bio = BIO_new_file(path, "rb");
        EVP_PKEY *k = bio ? PEM_read_bio_PrivateKey(bio, NULL, NULL, NULL) : NULL;
        BIO_free(bio);
        if (k && public_point(k, have) && !memcmp(want, have, 65))
            found = k;
        else
            EVP_PKEY_free(k);
    }
    if (d)
        closedir(d);
    ERR_clear_error();
    return found;
}

/* SM2 signature over data (SM3 with Z, ID 1234567812345678), DER SEQUENCE{r, s}. */
static int sm2_sign(EVP_PKEY *key, const unsigned char *data, size_t len, unsigned char *sig, size_t *siglen)
{
    int ok = 0;
    EVP_MD_CTX *md = EVP_MD_CTX_new();
    EVP_PKEY_CTX *pctx = EVP_PKEY_CTX_new(key, NULL);
    if (md && pctx && EVP_PKEY_CTX_set1_id(pctx, SM2_ID, strlen(SM2_ID)) > 0) {
        EVP_MD_CTX_set_pkey_ctx(md, pctx);
        ok = EVP_DigestSignInit(md, NULL, EVP_sm3(), NULL, key) > 0
            && EVP_DigestSign(md, sig, siglen, data, len) > 0;
    }
    EVP_MD_CTX_free(md);
    EVP_PKEY_CTX_free(pctx);
    return ok;
}

/* e = SM3(Z || data), Z = SM3(ENTL || ID || a || b || xG || yG || xA || yA), for the cert's key. */
static int sm2_e_hash(X509 *cert, const unsigned char *data, size_t len, unsigned char e[32])
{
    unsigned char pub[65], buf[32 * 4 + 65], z[32], entl[2] = { 0, (unsigned char)(strlen(SM2_ID) * 8) };
    int ok = 0;
    EC_GROUP *g = EC_GROUP_new_by_curve_name(NID_sm2);
    BIGNUM *p = BN_new(), *a = BN_new(), *b = BN_new();
    if (g && p && a && b && public_point(X509_get0_pubkey(cert), pub)
        && EC_GROUP_get_curve(g, p, a, b, NULL)
        && BN_bn2binpad(a, buf, 32) == 32 && BN_bn2binpad(b, buf + 32, 32) == 32
        && EC_POINT_point2oct(g, EC_GROUP_get0_generator(g), POINT_CONVERSION_UNCOMPRESSED, buf + 64, 65, NULL) == 65) {
        EVP_MD_CTX *md = EVP_MD_CTX_new();
        ok = md && EVP_DigestInit_ex(md, EVP_sm3(), NULL)
            && EVP_DigestUpdate(md, entl, 2) && EVP_DigestUpdate(md, SM2_ID, strlen(SM2_ID))
            && EVP_DigestUpdate(md, buf, 64) && EVP_DigestUpdate(md, buf + 65, 64)
            && EVP_DigestUpdate(md, pub + 1, 64) && EVP_DigestFinal_ex(md, z, NULL)
            && EVP_DigestInit_ex(md, EVP_sm3(), NULL) && EVP_DigestUpdate(md, z, 32)
            && EVP_DigestUpdate(md, data, len) && EVP_DigestFinal_ex(md, e, NULL);
        EVP_MD_CTX_free(md);
    }
    BN_free(p);
    BN_free(a);
    BN_free(b);
    EC_GROUP_free(g);
    return ok;
}

/* ---- time ---- */

static size_t on_data(char *data, size_t size, size_t nmemb, void *user)
{
    put_bytes(user, data, size * nmemb);
    return size * nmemb;
}

/* POSTs data with the content_type header line (Basic credentials userpwd unless NULL); 1 when
   the answer is 200 and its body is all in *reply. */
static int http_post(const char *url, const char *content_type, const void *data, size_t len,
                     const char *userpwd, der_buf *reply)
{
    long status = 0;
    int ok;
    CURL *curl = curl_easy_init();
    if (!curl)
        return 0;
    struct curl_slist *headers = curl_slist_append(NULL, content_type);
    curl_easy_setopt(curl, CURLOPT_URL, url);
    curl_easy_setopt(curl, CURLOPT_HTTPHEADER, headers);
    curl_easy_setopt(curl, CURLOPT_POSTFIELDS, (const char *)data);
    curl_easy_setopt(curl, CURLOPT_POSTFIELDSIZE, (long)len);
    if (userpwd) {
        curl_easy_setopt(curl, CURLOPT_HTTPAUTH, (long)CURLAUTH_BASIC);
        curl_easy_setopt(curl, CURLOPT_USERPWD, userpwd);
    }
    curl_easy_setopt(curl, CURLOPT_TIMEOUT, 60L);
    curl_easy_setopt(curl, CURLOPT_NOSIGNAL, 1L);
    curl_easy_setopt(curl, CURLOPT_WRITEFUNCTION, on_data);
    curl_easy_setopt(curl, CURLOPT_WRITEDATA, reply);
    ok = curl_easy_perform(curl) == CURLE_OK
        && curl_easy_getinfo(curl, CURLINFO_RESPONSE_CODE, &status) == CURLE_OK && status == 200
        && !reply->failed;
    curl_slist_free_all(headers);
    curl_easy_cleanup(curl);
    return ok;
}

/* RFC 3161 time stamp over SM3(digest) from g_tsa_url; the TimeStampToken DER into *token. */
static int get_timestamp(const unsigned char *digest, size_t n, der_buf *token)
{
    unsigned char imprint[32], nonce_bytes[8];
    unsigned char *req_der = NULL;
    int req_len = -1, ok = 0;
    der_buf reply = { 0 };
    TS_REQ *req = TS_REQ_new();
    TS_MSG_IMPRINT *mi = TS_MSG_IMPRINT_new();
    X509_ALGOR *alg = X509_ALGOR_new();
    ASN1_INTEGER *nonce = NULL;
    BIGNUM *nonce_bn = NULL;
    TS_RESP *resp = NULL;

    if (EVP_Digest(digest, n, imprint, NULL, EVP_sm3(), NULL) && RAND_bytes(nonce_bytes, 8) > 0
        && (nonce_bn = BN_bin2bn(nonce_bytes, 8, NULL)) && (nonce = BN_to_ASN1_INTEGER(nonce_bn, NULL))
        && req && mi && alg && X509_ALGOR_set0(alg, OBJ_nid2obj(NID_sm3), V_ASN1_NULL, NULL)
        && TS_MSG_IMPRINT_set_algo(mi, alg) && TS_MSG_IMPRINT_set_msg(mi, imprint, 32)
        && TS_REQ_set_version(req, 1) && TS_REQ_set_msg_imprint(req, mi)
        && TS_REQ_set_nonce(req, nonce) && TS_REQ_set_cert_req(req, 1))
        req_len = i2d_TS_REQ(req, &req_der);

    char userpwd[1024];
    if (g_tsa_appid && *g_tsa_appid)
        snprintf(userpwd, sizeof(userpwd), "%s:%s", g_tsa_appid, g_tsa_secret ? g_tsa_secret : "");
    if (req_len > 0 && http_post(g_tsa_url, "Content-Type: application/timestamp-query", req_der, (size_t)req_len,
                                 g_tsa_appid && *g_tsa_appid ? userpwd : NULL, &reply)) {
        const unsigned char *p = reply.p;
        resp = d2i_TS_RESP(NULL, &p, (long)reply.len);
    }
    if (resp) {
        long granted = ASN1_INTEGER_get(TS_STATUS_INFO_get0_status(TS_RESP_get_status_info(resp)));
        TS_TST_INFO *info = TS_RESP_get_tst_info(resp);
        PKCS7 *tok = TS_RESP_get_token(resp);
        ASN1_OCTET_STRING *got = info ? TS_MSG_IMPRINT_get_msg(TS_TST_INFO_get_msg_imprint(info)) : NULL;
        const ASN1_INTEGER *got_nonce = info ? TS_TST_INFO_get_nonce(info) : NULL;
        unsigned char *tok_der = NULL;
        int tok_len;
        if ((granted == 0 || granted == 1) && tok && got && ASN1_STRING_length(got) == 32
            && !memcmp(ASN1_STRING_get0_data(got), imprint, 32)
            && got_nonce && !ASN1_INTEGER_cmp(got_nonce, nonce)
            && (tok_len = i2d_PKCS7(tok, &tok_der)) > 0) {
            put_bytes(token, tok_der, tok_len);
            ok = !token->failed;
        }
        OPENSSL_free(tok_der);
    }
    TS_RESP_free(resp);
    free(reply.p);
    OPENSSL_free(req_der);
    ASN1_INTEGER_free(nonce);
    BN_free(nonce_bn);
    X509_ALGOR_free(alg);
    TS_MSG_IMPRINT_free(mi);
    TS_REQ_free(req);
    return ok;
}

/* "yyyy-MM-dd HH:mm:ss" local time (as OES_GetSignDateTime writes it) to DER UTCTime; now if unreadable. */
static int put_utc_time(der_buf *b, const unsigned char *text, int len)
{
    struct tm tm = { 0 };
    char s[64];
    time_t t = time(NULL);
    snprintf(s, sizeof(s), "%.*s", text && len > 0 ? (len < 63 ? len : 63) : 0, text ? (const char *)text : "");
    if (strptime(s, "%Y-%m-%d %H:%M:%S", &tm)) {
        tm.tm_isdst = -1;
        t = mktime(&tm);
    }
    ASN1_UTCTIME *ut = ASN1_UTCTIME_set(NULL, t);
    unsigned char *der = NULL;
    int n = ut ? i2d_ASN1_UTCTIME(ut, &der) : -1;
    if (n > 0)
        put_bytes(b, der, n);
    OPENSSL_free(der);
    ASN1_UTCTIME_free(ut);
    return n > 0;
}

/* ---- TBS_Sign ---- */

static unsigned int build_tbs(const unsigned char *doc_property, int doc_property_len,
                              const unsigned char *digest, int digest_len,
                              const unsigned char *method, int method_len,
                              const unsigned char *date_time, int date_time_len,
                              der_buf *tbs)
{
    if (!g_seal || !g_cert || !digest || digest_len <= 0 || doc_property_len < 0)
        return OES_ERR_PARAM;
    if (method && method_len > 0
        && ((size_t)method_len != strlen(SM2_SIGN_OID) || memcmp(method, SM2_SIGN_OID, method_len)))
        return OES_ERR_METHOD;

    der_buf time_info = { 0 }, body = { 0 };
    unsigned int ret = OES_OK;
    if (g_tsa_url && *g_tsa_url) {
        if (!get_timestamp(digest, (size_t)digest_len, &time_info))
            ret = OES_ERR_TSA;
    } else if (!put_utc_time(&time_info, date_time, date_time_len)) {
        ret = OES_ERR_PARAM;
    }
    if (ret == OES_OK) {
        put_tlv(&body, 0x02, "\x01", 1);                    /* version */
        put_bytes(&body, g_seal, g_seal_len);               /* eseal */
        put_bit_string(&body, time_info.p, time_info.len);  /* timeInfo */
        put_bit_string(&body, digest, (size_t)digest_len);  /* dataHash */
        put_tlv(&body, 0x16, doc_property, (size_t)doc_property_len); /* propertyInfo */
        put_tlv(&body, 0x04, g_cert, g_cert_len);           /* cert */
        put_oid(&body, SM2_SIGN_OID);                       /* signatureAlgorithm */
        body.failed |= time_info.failed;
        put_sequence(tbs, &body);
        if (tbs->failed)
            ret = OES_ERR_PARAM;
    }
    free(time_info.p);
    free(body.p);
    return ret;
}

static void put_ses_signature(der_buf *out, const unsigned char *tbs, size_t tbs_len,
                              const unsigned char *sig, size_t sig_len)
{
    der_buf body = { 0 };
    put_bytes(&body, tbs, tbs_len);
    put_bit_string(&body, sig, sig_len);
    put_sequence(out, &body);
    free(body.p);
}

static X509 *signer_cert(void)
{
    const unsigned char *p = g_cert;
    return g_cert ? d2i_X509(NULL, &p, (long)g_cert_len) : NULL;
}

/* ---- exports ---- */

unsigned int OES_GetSignMethod(unsigned char *puchSignMethod, int *piSignMethodLen)
{
    return put_out(puchSignMethod, piSignMethodLen, (const unsigned char *)SM2_SIGN_OID, strlen(SM2_SIGN_OID));
}

unsigned int OES_GetSignDateTime(unsigned char *puchSignDateTime, int *piSignDateTimeLen)
{
    char s[32];
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    size_t n = strftime(s, sizeof(s), "%Y-%m-%d %H:%M:%S", &tm);
    return put_out(puchSignDateTime, piSignDateTimeLen, (const unsigned char *)s, n);
}

unsigned int OES_SetSignParam(const unsigned char *puchSealData, int *piSealDataLen,
                              const unsigned char *puszCertData, int *piCertDataLen,
                              const unsigned char *puszTsaAppid, int *piTsaAppidLen,
                              const unsigned char *puszTsaSec, int *piTsaSecLen,
                              const unsigned char *puszTsaSvrUrl, int *piTsaSvrUrlLen)
{
    if (!puchSealData || !piSealDataLen || *piSealDataLen <= 0 || !puszCertData || !piCertDataLen
        || *piCertDataLen <= 0 || !is_der_sequence(puchSealData, (size_t)*piSealDataLen))
        return OES_ERR_PARAM;
    const unsigned char *p = puszCertData;
    X509 *cert = d2i_X509(NULL, &p, *piCertDataLen);
    if (!cert)
        return OES_ERR_PARAM;
    X509_free(cert);

    free(g_seal);
    free(g_cert);
    free(g_tsa_appid);
    free(g_tsa_secret);
    free(g_tsa_url);
    g_seal_len = (size_t)*piSealDataLen;
    g_cert_len = (size_t)*piCertDataLen;
    g_seal = malloc(g_seal_len);
    g_cert = malloc(g_cert_len);
    g_tsa_appid = dup_text(puszTsaAppid, piTsaAppidLen ? *piTsaAppidLen : 0);
    g_tsa_secret = dup_text(puszTsaSec, piTsaSecLen ? *piTsaSecLen : 0);
    g_tsa_url = dup_text(puszTsaSvrUrl, piTsaSvrUrlLen ? *piTsaSvrUrlLen : 0);
    if (!g_seal || !g_cert || !g_tsa_appid || !g_tsa_secret || !g_tsa_url) {
        free(g_seal);
        free(g_cert);
        g_seal = g_cert = NULL;
        return OES_ERR_PARAM;
    }
    memcpy(g_seal, puchSealData, g_seal_len);
    memcpy(g_cert, puszCertData, g_cert_len);
    return OES_OK;
}

/* The seal server's SM2 signature (DER) over TBS_Sign, for a signer whose key it holds. */
static int remote_sign(const der_buf *tbs, unsigned char *sig, size_t *siglen)
{
    const char *url = getenv("HXOES_REMOTE_URL");
    der_buf reply = { 0 };
    int ok = url && *url && http_post(url, "Content-Type: application/octet-stream", tbs->p, tbs->len, NULL, &reply)
        && reply.len <= *siglen && is_der_sequence(reply.p, reply.len);
    if (ok) {
        memcpy(sig, reply.p, reply.len);
        *siglen = reply.len;
    }
    free(reply.p);
    return ok;
}

/* Builds TBS_Sign, signs it with the signer's key and writes the SES_Signature DER. */
unsigned int OES_Sign(const unsigned char *puchSealId, int iSealIdLen,
                      const unsigned char *puchDocProperty, int iDocPropertyLen,
                      const unsigned char *puchDigestData, int iDigestDataLen,
                      const unsigned char *puchSignMethod, int iSignMethodLen,
                      const unsigned char *puchSignDateTime, int iSignDateTimeLen,
                      unsigned char *puchSignValue, int *piSignValueLen)
{
    (void)puchSealId;
    (void)iSealIdLen;
    der_buf tbs = { 0 }, ses = { 0 };
    unsigned char sig[80];
    size_t sig_len = sizeof(sig);
    X509 *cert = signer_cert();
    EVP_PKEY *key = cert ? key_for_cert(cert) : NULL;
    unsigned int ret = !cert ? OES_ERR_PARAM
        : build_tbs(puchDocProperty, iDocPropertyLen, puchDigestData, iDigestDataLen,
                    puchSignMethod, iSignMethodLen, puchSignDateTime, iSignDateTimeLen, &tbs);
    if (ret == OES_OK && !key && !remote_sign(&tbs, sig, &sig_len))
        ret = OES_ERR_KEY;
    else if (ret == OES_OK && key && !sm2_sign(key, tbs.p, tbs.len, sig, &sig_len))
        ret = OES_ERR_SIGN;
    if (ret == OES_OK) {
        put_ses_signature(&ses, tbs.p, tbs.len, sig, sig_len);
        ret = ses.failed ? OES_ERR_PARAM : put_out(puchSignValue, piSignValueLen, ses.p, ses.len);
    }
    free(tbs.p);
    free(ses.p);
    EVP_PKEY_free(key);
    X509_free(cert);
    return ret;
}

/*
 * For a signer whose key is elsewhere (the mobile certificate): writes TBS_Sign and the
 * digest an SM2 signer signs over it, SM3(Z || TBS_Sign) for the signer certificate's key.
 */
unsigned int OES_Sign_Mobile_cert(const unsigned char *puchSealId, int iSealIdLen,
                                  const unsigned char *puchDocProperty, int iDocPropertyLen,
                                  const unsigned char *puchDigestData, int iDigestDataLen,
                                  const unsigned char *puchSignMethod, int iSignMethodLen,
                                  const unsigned char *puchSignDateTime, int iSignDateTimeLen,
                                  unsigned char *puchTbsValue, int *piTbsValueLen,
                                  unsigned char *puchTbsHash, int *piTbsHashLen)
{
    (void)puchSealId;
    (void)iSealIdLen;
    der_buf tbs = { 0 };
    unsigned char e[32];
    X509 *cert = signer_cert();
    unsigned int ret = !cert ? OES_ERR_PARAM
        : build_tbs(puchDocProperty, iDocPropertyLen, puchDigestData, iDigestDataLen,
                    puchSignMethod, iSignMethodLen, puchSignDateTime, iSignDateTimeLen, &tbs);
    if (ret == OES_OK && !sm2_e_hash(cert, tbs.p, tbs.len, e))
        ret = OES_ERR_SIGN;
    if (ret == OES_OK)
        ret = put_out(puchTbsValue, piTbsValueLen, tbs.p, tbs.len);
    if (ret == OES_OK)
        ret = put_out(puchTbsHash, piTbsHashLen, e, 32);
    free(tbs.p);
    X509_free(cert);
    return ret;
}

/*
 * SES_Signature from a TBS_Sign (as OES_Sign_Mobile_cert wrote it) and the signer's SM2
 * signature over it, given as r || s (64 bytes) or as DER SEQUENCE{r, s}.
 */
unsigned int OES_Create_SES_SIGNATURE_byTbs(const unsigned char *puchSignData, int iSignDataLen,
                                            const unsigned char *puchTbsData, int iTbsDataLen,
                                            unsigned char *puchSesSignValue, int *piSesSignLen)
{
    if (!puchSignData || iSignDataLen <= 0 || !puchTbsData || iTbsDataLen <= 0
        || !is_der_sequence(puchTbsData, (size_t)iTbsDataLen))
        return OES_ERR_PARAM;
    unsigned char *der = NULL;
    int der_len = -1;
    if (iSignDataLen == 64) {
        ECDSA_SIG *s = ECDSA_SIG_new();
        if (s && ECDSA_SIG_set0(s, BN_bin2bn(puchSignData, 32, NULL), BN_bin2bn(puchSignData + 32, 32, NULL)))
            der_len = i2d_ECDSA_SIG(s, &der);
        ECDSA_SIG_free(s);
    } else if (is_der_sequence(puchSignData, (size_t)iSignDataLen)) {
        der = OPENSSL_memdup(puchSignData, iSignDataLen);
        der_len = der ? iSignDataLen : -1;
    }
    unsigned int ret = OES_ERR_PARAM;
    if (der_len > 0) {
        der_buf ses = { 0 };
        put_ses_signature(&ses, puchTbsData, (size_t)iTbsDataLen, der, (size_t)der_len);
        ret = ses.failed ? OES_ERR_PARAM : put_out(puchSesSignValue, piSesSignLen, ses.p, ses.len);
        free(ses.p);
    }
    OPENSSL_free(der);
    return ret;
}
