/*
 * Shared by the native stand-ins: where their data file lies, and trimming its lines.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
        s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return s;
}

/* The path the environment variable gives, or the file of this name beside the library. */
static const char *data_path(const char *variable, const char *name)
{
    static char path[4096];
    const char *set = getenv(variable);
    if (set && *set)
        return set;
    Dl_info info;
    if (!dladdr((void *)data_path, &info) || !info.dli_fname)
        return name;
    snprintf(path, sizeof path, "%s", info.dli_fname);
    char *slash = strrchr(path, '/');
    size_t folder = slash ? (size_t)(slash + 1 - path) : 0;
    snprintf(path + folder, sizeof path - folder, "%s", name);
    return path;
}
