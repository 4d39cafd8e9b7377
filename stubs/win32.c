/* Stand-in for the Windows exports that this project calls, built as libkernel32.dll.so,
 * libuser32.dll.so and libshlwapi.dll.so. The Windows shell and window manager are not
 * rebuilt: foreground state is one handle kept here, and content types come from this
 * host's own file-type table, /etc/mime.types. */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/syscall.h>

#define S_OK 0
#define S_FALSE 1
#define E_POINTER ((int32_t)0x80004003)
#define HRESULT_ERROR_NO_ASSOCIATION ((int32_t)0x80070483)
#define ASSOCSTR_CONTENTTYPE 14

static uint32_t error_mode;
static void *foreground_window;

/* kernel32: keeps the mode and returns the one before. */
uint32_t SetErrorMode(uint32_t mode)
{
    uint32_t previous = error_mode;
    error_mode = mode;
    return previous;
}

/* user32: every window belongs to the thread that asks. */
void *GetForegroundWindow(void)
{
    return foreground_window;
}

int32_t SetForegroundWindow(void *window)
{
    if (window)
        foreground_window = window;
    return window != NULL;
}

int32_t GetWindowThreadProcessId(void *window, void *process_id)
{
    return window ? (int32_t)syscall(SYS_gettid) : 0;
}

int32_t AttachThreadInput(int32_t attach, int32_t attach_to, int32_t do_attach)
{
    return attach != attach_to;
}

/* Finds the type that lists the extension (without its dot); 0 when none does. */
static int find_content_type(const char *extension, char *type, size_t size)
{
    char line[1024], *word;
    int found = 0;
    FILE *table = fopen("/etc/mime.types", "r");
    while (table && !found && fgets(line, sizeof line, table)) {
        word = strtok(line, " \t\r\n");
        if (!word || word[0] == '#')
            continue;
        snprintf(type, size, "%s", word);
        while (!found && (word = strtok(NULL, " \t\r\n")))
            found = strcasecmp(word, extension) == 0;
    }
    if (table)
        fclose(table);
    return found;
}

/* shlwapi: only ASSOCSTR_CONTENTTYPE of an extension such as ".txt" is known. */
int32_t AssocQueryString(int32_t flags, int32_t str, const char *assoc, const char *extra,
                         char *out, uint32_t *out_length)
{
    char type[256];
    uint32_t needed;
    if (str != ASSOCSTR_CONTENTTYPE || !assoc || assoc[0] != '.'
        || !find_content_type(assoc + 1, type, sizeof type))
        return HRESULT_ERROR_NO_ASSOCIATION;
    needed = strlen(type) + 1;
    if (!out) {
        *out_length = needed;
        return S_FALSE;
    }
    if (*out_length < needed) {
        *out_length = needed;
        return E_POINTER;
    }
    memcpy(out, type, needed);
    *out_length = needed;
    return S_OK;
}
