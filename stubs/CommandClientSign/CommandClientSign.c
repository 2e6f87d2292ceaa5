/*
 * Stand-in for the native signing library CommandClientSign.dll (not available here). It exports the
 * four calls that CommandSignDllx64Connection and CommandSignDllx86Connection import (cdecl, one-byte
 * bool). It holds no identity until a test gives it one through SetTestIdentity; without one, the size
 * and read calls return false.
 */
#include <stdbool.h>
#include <stdlib.h>
#include <string.h>

static char *client_app_id;
static char *client_signature;

static void store(char **slot, const char *text)
{
    free(*slot);
    *slot = text ? strdup(text) : NULL;
}

static bool get_size(const char *text, int *size)
{
    if (!text)
        return false;
    *size = (int)strlen(text);
    return true;
}

static bool read_text(const char *text, unsigned char *dest)
{
    if (!text)
        return false;
    memcpy(dest, text, strlen(text));
    return true;
}

/* For tests only: sets the app ID and the Base64 signature text; NULL clears them. */
void SetTestIdentity(const char *app_id, const char *signature_base64)
{
    store(&client_app_id, app_id);
    store(&client_signature, signature_base64);
}

bool GetClientAppID_Size(int *size) { return get_size(client_app_id, size); }
bool ReadClientAppID(unsigned char *dest) { return read_text(client_app_id, dest); }
bool GetSignature_Size(int *size) { return get_size(client_signature, size); }
bool ReadSignature(unsigned char *dest) { return read_text(client_signature, dest); }
