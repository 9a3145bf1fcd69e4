/*
 * Stand-in for sm4c.dll, the SM4 block cipher library that PdfSigner.HxSM4CHelper imports
 * (sm4_setkey_enc, sm4_setkey_dec, sm4_crypt_ecb). SM4 (GB/T 32907) ECB over whole 16-byte
 * blocks; the PKCS#7 padding is done by the C# caller. The cipher itself is OpenSSL 3's
 * "SM4-ECB". The context the caller holds (int mode; uint32 sk[32]) keeps the mode and the
 * 16-byte key in its first four words.
 */
#include <stdint.h>
#include <string.h>
#include <openssl/evp.h>

#define SM4_ENCRYPT 1
#define SM4_DECRYPT 0

typedef struct {
    int mode;          /* 1 encrypt, 0 decrypt */
    uint32_t sk[32];   /* sk[0..3]: the key bytes */
} sm4_context;

static void setkey(sm4_context *ctx, const unsigned char *key, int mode)
{
    memset(ctx->sk, 0, sizeof(ctx->sk));
    memcpy(ctx->sk, key, 16);
    ctx->mode = mode;
}

void sm4_setkey_enc(sm4_context *ctx, const unsigned char *key)
{
    setkey(ctx, key, SM4_ENCRYPT);
}

void sm4_setkey_dec(sm4_context *ctx, const unsigned char *key)
{
    setkey(ctx, key, SM4_DECRYPT);
}

/* The direction comes from the key set on ctx; the mode argument names the same direction. */
void sm4_crypt_ecb(sm4_context *ctx, int mode, int length, const unsigned char *input,
                   unsigned char *output)
{
    (void)mode;
    int n = length - length % 16, outl = 0;
    if (n <= 0)
        return;
    EVP_CIPHER_CTX *c = EVP_CIPHER_CTX_new();
    EVP_CIPHER *sm4 = EVP_CIPHER_fetch(NULL, "SM4-ECB", NULL);
    if (c && sm4 && EVP_CipherInit_ex(c, sm4, NULL, (const unsigned char *)ctx->sk, NULL,
                                      ctx->mode == SM4_ENCRYPT)) {
        EVP_CIPHER_CTX_set_padding(c, 0);
        EVP_CipherUpdate(c, output, &outl, input, n);
    }
    EVP_CIPHER_free(sm4);
    EVP_CIPHER_CTX_free(c);
}
