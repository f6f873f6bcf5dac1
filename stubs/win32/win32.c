/*
 * Stand-in for the Windows functions that the project calls through P/Invoke, for Mono on Linux:
 * kernel32's LoadLibraryW and FreeLibrary load and release a shared library (a backslash in the
 * path counts as '/'); advapi32's SetServiceStatus stands in for the service control manager: it
 * writes each state it is given to standard error and succeeds. wintrust's WinVerifyTrust checks
 * a PE file's Authenticode signature with OpenSSL: the image digest must match the signed one
 * and the signer's signature must be valid. Whether the signer is trusted is left to the
 * caller's own certificate chain check.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/pkcs7.h>
#include <openssl/x509.h>

#define EXPORT __attribute__((visibility("default")))

/* A UTF-16 path as a UTF-8 one with '/' for '\\'; the caller frees it. */
static char *to_path(const uint16_t *fileName)
{
    size_t n = 0;
    while (fileName && fileName[n]) n++;
    char *path = malloc(n * 3 + 1), *o = path;
    for (size_t i = 0; i < n; i++) {
        uint16_t c = fileName[i] == '\\' ? '/' : fileName[i];
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return path;
}

EXPORT void *LoadLibraryW(const uint16_t *fileName)
{
    char *path = to_path(fileName);
    void *module = dlopen(path, RTLD_NOW);
    free(path);
    return module;
}

EXPORT int FreeLibrary(void *module)
{
    return module && dlclose(module) == 0;
}

/* Win32's SERVICE_STATUS. */
typedef struct { uint32_t service_type, current_state, controls_accepted, win32_exit_code, service_specific_exit_code, check_point, wait_hint; } service_status;

EXPORT int SetServiceStatus(void *handle, service_status *status)
{
    static const char *states[] = { "", "SERVICE_STOPPED", "SERVICE_START_PENDING", "SERVICE_STOP_PENDING", "SERVICE_RUNNING",
                                    "SERVICE_CONTINUE_PENDING", "SERVICE_PAUSE_PENDING", "SERVICE_PAUSED" };
    (void)handle;
    fprintf(stderr, "%s\n", status->current_state < 8 ? states[status->current_state] : "SERVICE_UNKNOWN");
    fflush(stderr);
    return 1;
}

/* wintrust's WINTRUST_FILE_INFO, and WINTRUST_DATA up to its file member. */
typedef struct { uint32_t size; const uint16_t *path; void *file, *known_subject; } wintrust_file_info;
typedef struct { uint32_t size; void *policy_data, *sip_data; uint32_t ui_choice, revocation_checks, union_choice; wintrust_file_info *file; } wintrust_data;

#define TRUST_E_NOSIGNATURE ((int32_t)0x800B0100)
#define TRUST_E_BAD_DIGEST ((int32_t)0x80096010)

static uint32_t read32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* The PKCS#7 signature in the file's certificate table signs an SpcIndirectDataContent, a
   SEQUENCE whose second item is the DigestInfo of the image: the file without its checksum, its
   certificate table entry and the table itself. */
static int32_t verify_image(const unsigned char *file, size_t size)
{
    uint32_t pe = size > 0x40 ? read32(file + 0x3c) : 0;
    if (pe == 0 || pe > size - 24 - 2 || memcmp(file + pe, "PE\0\0", 4)) return TRUST_E_NOSIGNATURE;
    size_t optional = pe + 24, checksum = optional + 64;
    size_t entry = optional + (file[optional] == 0x0b && file[optional + 1] == 0x02 ? 112 : 96) + 4 * 8;
    if (entry + 8 > size) return TRUST_E_NOSIGNATURE;
    size_t table = read32(file + entry), table_size = read32(file + entry + 4);
    if (table < entry + 8 || table_size <= 8 || table > size || table_size > size - table) return TRUST_E_NOSIGNATURE;

    const unsigned char *der = file + table + 8;
    PKCS7 *p7 = d2i_PKCS7(NULL, &der, (long)table_size - 8);
    ASN1_TYPE *content = p7 && PKCS7_type_is_signed(p7) && p7->d.sign->contents ? p7->d.sign->contents->d.other : NULL;
    int32_t status = TRUST_E_NOSIGNATURE;
    if (content && content->type == V_ASN1_SEQUENCE) {
        const unsigned char *items = content->value.sequence->data, *item;
        long length, first;
        int tag, class;
        X509_SIG *digest_info = NULL;
        status = TRUST_E_BAD_DIGEST;
        if (!(ASN1_get_object(&items, &length, &tag, &class, content->value.sequence->length) & 0x80)) {
            item = items;
            if (!(ASN1_get_object(&item, &first, &tag, &class, length) & 0x80) && first <= length - (item - items))
                item += first, digest_info = d2i_X509_SIG(NULL, &item, length - (item - items));
        }
        const X509_ALGOR *algorithm;
        const ASN1_OCTET_STRING *signed_digest;
        const EVP_MD *md = NULL;
        if (digest_info) {
            X509_SIG_get0(digest_info, &algorithm, &signed_digest);
            md = EVP_get_digestbyobj(algorithm->algorithm);
        }
        unsigned char digest[EVP_MAX_MD_SIZE];
        unsigned int digest_size = 0;
        EVP_MD_CTX *ctx = EVP_MD_CTX_new();
        if (md && EVP_DigestInit_ex(ctx, md, NULL)
            && EVP_DigestUpdate(ctx, file, checksum)
            && EVP_DigestUpdate(ctx, file + checksum + 4, entry - checksum - 4)
            && EVP_DigestUpdate(ctx, file + entry + 8, table - entry - 8)
            && EVP_DigestUpdate(ctx, file + table + table_size, size - table - table_size)
            && EVP_DigestFinal_ex(ctx, digest, &digest_size)
            && (int)digest_size == signed_digest->length && memcmp(digest, signed_digest->data, digest_size) == 0) {
            /* The signer's signature covers the SEQUENCE's contents, without its own header. */
            BIO *signed_content = BIO_new_mem_buf(items, (int)length);
            if (PKCS7_verify(p7, NULL, NULL, signed_content, NULL, PKCS7_NOVERIFY | PKCS7_BINARY) == 1) status = 0;
            BIO_free(signed_content);
        }
        EVP_MD_CTX_free(ctx);
        X509_SIG_free(digest_info);
    }
    PKCS7_free(p7);
    return status;
}

EXPORT int32_t WinVerifyTrust(void *window, void *action, wintrust_data *data)
{
    (void)window;
    (void)action;
    char *path = to_path(data->file->path);
    FILE *f = fopen(path, "rb");
    free(path);
    if (!f) return TRUST_E_NOSIGNATURE;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    unsigned char *file = malloc(size > 0 ? size : 1);
    rewind(f);
    int32_t status = size > 0 && fread(file, 1, size, f) == (size_t)size ? verify_image(file, size) : TRUST_E_NOSIGNATURE;
    fclose(f);
    free(file);
    return status;
}
