/*
 * Stand-in for HxSKFAtlHelper.dll, the USB-key (SKF) helper that HxSKF.HxSKFHelper imports.
 * It serves the calls the program makes: Hx_SM2ExprotCertificateV2 (export the key's signing
 * certificate), Hx_SM2Sign (SM2 signature with the key that belongs to a certificate) and
 * Hx_SMCheck (check that the key is present and signs).
 *
 * The "key" is a pair of files in one folder: cert.der (the signing certificate, DER or PEM)
 * and key.pem (its SM2 private key, PEM). The folder is $HXSKF_DIR, or else "skf" beside this
 * library.
 *
 * Byte arrays from C# carry no length; Mono passes a pointer to the array's first element and
 * keeps the element count in the word before it (bounds = NULL, max_length), which is where
 * the capacity of an output buffer is read from.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <libgen.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/core_names.h>
#include <openssl/ecdsa.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/x509.h>

#define SM2_ID "1234567812345678"

static size_t byte_array_len(const unsigned char *p, size_t fallback)
{
    const uintptr_t *w = (const uintptr_t *)p;
    if (p && w[-2] == 0 && w[-1] < ((uintptr_t)1 << 31))
        return (size_t)w[-1];
    return fallback;
}

static void key_path(char *out, size_t n, const char *file)
{
    const char *dir = getenv("HXSKF_DIR");
    if (dir && *dir) {
        snprintf(out, n, "%s/%s", dir, file);
        return;
    }
    Dl_info info;
    char self[PATH_MAX] = ".";
    if (dladdr((void *)key_path, &info) && info.dli_fname)
        snprintf(self, sizeof(self), "%s", info.dli_fname);
    snprintf(out, n, "%s/skf/%s", dirname(self), file);
}

static X509 *load_cert(void)
{
    char path[PATH_MAX];
    key_path(path, sizeof(path), "cert.der");
    BIO *bio = BIO_new_file(path, "rb");
    if (!bio)
        return NULL;
    X509 *cert = d2i_X509_bio(bio, NULL);
    if (!cert && BIO_reset(bio) == 0)
        cert = PEM_read_bio_X509(bio, NULL, NULL, NULL);
    BIO_free(bio);
    return cert;
}

static EVP_PKEY *load_key(void)
{
    char path[PATH_MAX];
    key_path(path, sizeof(path), "key.pem");
    BIO *bio = BIO_new_file(path, "rb");
    if (!bio)
        return NULL;
    EVP_PKEY *key = PEM_read_bio_PrivateKey(bio, NULL, NULL, NULL);
    BIO_free(bio);
    return key;
}

/* The same public point in both keys. */
static int same_public_key(EVP_PKEY *a, EVP_PKEY *b)
{
    unsigned char pa[133], pb[133];
    size_t la = 0, lb = 0;
    return a && b
        && EVP_PKEY_get_octet_string_param(a, OSSL_PKEY_PARAM_PUB_KEY, pa, sizeof(pa), &la)
        && EVP_PKEY_get_octet_string_param(b, OSSL_PKEY_PARAM_PUB_KEY, pb, sizeof(pb), &lb)
        && la == lb && memcmp(pa, pb, la) == 0;
}

/* SM2 signature (SM3 over Z || data, ID 1234567812345678) as raw r || s, 32 bytes each. */
static int sm2_sign_raw(EVP_PKEY *key, const unsigned char *data, size_t len, unsigned char rs[64])
{
    int ok = 0;
    unsigned char der[80];
    size_t derlen = sizeof(der);
    EVP_MD_CTX *md = EVP_MD_CTX_new();
    EVP_PKEY_CTX *pctx = EVP_PKEY_CTX_new(key, NULL);
    if (md && pctx && EVP_PKEY_CTX_set1_id(pctx, SM2_ID, strlen(SM2_ID)) > 0) {
        EVP_MD_CTX_set_pkey_ctx(md, pctx);
        if (EVP_DigestSignInit(md, NULL, EVP_sm3(), NULL, key) > 0
            && EVP_DigestSign(md, der, &derlen, data, len) > 0) {
            const unsigned char *p = der;
            ECDSA_SIG *sig = d2i_ECDSA_SIG(NULL, &p, (long)derlen);
            if (sig) {
                const BIGNUM *r, *s;
                ECDSA_SIG_get0(sig, &r, &s);
                ok = BN_bn2binpad(r, rs, 32) == 32 && BN_bn2binpad(s, rs + 32, 32) == 32;
                ECDSA_SIG_free(sig);
            }
        }
    }
    EVP_MD_CTX_free(md);
    EVP_PKEY_CTX_free(pctx);
    return ok;
}

static int sm2_verify_raw(EVP_PKEY *pub, const unsigned char *data, size_t len, const unsigned char rs[64])
{
    int ok = 0, derlen;
    unsigned char *der = NULL;
    ECDSA_SIG *sig = ECDSA_SIG_new();
    if (sig && ECDSA_SIG_set0(sig, BN_bin2bn(rs, 32, NULL), BN_bin2bn(rs + 32, 32, NULL))
        && (derlen = i2d_ECDSA_SIG(sig, &der)) > 0) {
        EVP_MD_CTX *md = EVP_MD_CTX_new();
        EVP_PKEY_CTX *pctx = EVP_PKEY_CTX_new(pub, NULL);
        if (md && pctx && EVP_PKEY_CTX_set1_id(pctx, SM2_ID, strlen(SM2_ID)) > 0) {
            EVP_MD_CTX_set_pkey_ctx(md, pctx);
            ok = EVP_DigestVerifyInit(md, NULL, EVP_sm3(), NULL, pub) > 0
                && EVP_DigestVerify(md, der, derlen, data, len) == 1;
        }
        EVP_MD_CTX_free(md);
        EVP_PKEY_CTX_free(pctx);
    }
    OPENSSL_free(der);
    ECDSA_SIG_free(sig);
    return ok;
}

/* Writes the key's signing certificate (DER) at the start of the buffer. 0 = done. */
int Hx_SM2ExprotCertificateV2(unsigned char *p_btExportCertList)
{
    X509 *cert = load_cert();
    if (!cert)
        return -1;
    int ret = -2, len = i2d_X509(cert, NULL);
    if (len > 0 && (size_t)len <= byte_array_len(p_btExportCertList, 4096)) {
        unsigned char *p = p_btExportCertList;
        i2d_X509(cert, &p);
        ret = 0;
    }
    X509_free(cert);
    return ret;
}

/*
 * Signs p_btForSign with the key of the certificate p_btCert; the signature goes to
 * p_btSignedData as r || s (64 bytes). 0 = done; -1 no key, -2 the key is not that
 * certificate's, -3 the signing failed.
 */
int Hx_SM2Sign(const unsigned char *p_btCert, int p_nCertLen, const unsigned char *p_btForSign,
               int p_nForsignLen, unsigned char *p_btSignedData)
{
    const unsigned char *p = p_btCert;
    X509 *cert = d2i_X509(NULL, &p, p_nCertLen);
    EVP_PKEY *key = load_key();
    int ret = !key ? -1
        : !cert || !same_public_key(key, X509_get0_pubkey(cert)) ? -2
        : sm2_sign_raw(key, p_btForSign, (size_t)p_nForsignLen, p_btSignedData) ? 0 : -3;
    EVP_PKEY_free(key);
    X509_free(cert);
    return ret;
}

/* The key is present, its certificate and private key belong together, and it signs: 0, else -1. */
int Hx_SMCheck(int p_iForce)
{
    (void)p_iForce;
    static const unsigned char probe[] = "Hx_SMCheck";
    unsigned char rs[64];
    X509 *cert = load_cert();
    EVP_PKEY *key = load_key();
    int ok = cert && key && same_public_key(key, X509_get0_pubkey(cert))
        && sm2_sign_raw(key, probe, sizeof(probe), rs)
        && sm2_verify_raw(X509_get0_pubkey(cert), probe, sizeof(probe), rs);
    EVP_PKEY_free(key);
    X509_free(cert);
    return ok ? 0 : -1;
}
