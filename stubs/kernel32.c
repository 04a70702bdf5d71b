/*
 * Stand-in for the two INI calls of Windows' kernel32 that RequireLicenseClient makes
 * (GetPrivateProfileString, WritePrivateProfileString), which Mono can't find on Linux.
 * Built by src/Sybetor.csproj into libkernel32.so beside the program; it reads and writes
 * plain INI files ("[section]" lines and "key=value" lines) for real.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *read_all(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n;
    char *text;
    if (f == NULL)
        return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = calloc(n + 1, 1);
    if (text != NULL && fread(text, 1, n, f) != (size_t)n)
        text[0] = '\0';
    fclose(f);
    return text;
}

/* Length of the line at p without its "\r\n" or "\n". */
static size_t line_length(const char *p)
{
    size_t n = strcspn(p, "\n");
    return (n > 0 && p[n - 1] == '\r') ? n - 1 : n;
}

static const char *next_line(const char *p)
{
    const char *end = strchr(p, '\n');
    return end ? end + 1 : p + strlen(p);
}

static int is_section(const char *p, size_t len, const char *section)
{
    return len == strlen(section) + 2 && p[0] == '[' && p[len - 1] == ']'
        && strncmp(p + 1, section, len - 2) == 0;
}

/* The value of key within section: start and length, or NULL; *section_end is where the
   section's lines end (or NULL when there is no such section). */
static const char *find_value(const char *text, const char *section, const char *key,
                              size_t *value_len, const char **line_start, const char **section_end)
{
    const char *p = text;
    int inside = 0;
    size_t key_len = strlen(key);
    *section_end = NULL;
    for (; *p != '\0'; p = next_line(p))
    {
        size_t len = line_length(p);
        if (len > 0 && p[0] == '[')
        {
            if (inside)
                return NULL;
            inside = is_section(p, len, section);
            if (inside)
                *section_end = next_line(p);
            continue;
        }
        if (!inside)
            continue;
        *section_end = next_line(p);
        if (len > key_len && strncmp(p, key, key_len) == 0 && p[key_len] == '=')
        {
            *line_start = p;
            *value_len = len - key_len - 1;
            return p + key_len + 1;
        }
    }
    return NULL;
}

int32_t GetPrivateProfileString(const char *section, const char *key, const char *def,
                                char *ret, int32_t size, const char *path)
{
    char *text = read_all(path);
    const char *value = def ? def : "";
    size_t len = strlen(value);
    const char *line, *end;
    if (size <= 0)
    {
        free(text);
        return 0;
    }
    if (text != NULL)
    {
        const char *found = find_value(text, section, key, &len, &line, &end);
        if (found != NULL)
            value = found;
    }
    if (len > (size_t)size - 1)
        len = size - 1;
    memcpy(ret, value, len);
    ret[len] = '\0';
    free(text);
    return (int32_t)len;
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *val,
                                  const char *path)
{
    char *text = read_all(path);
    const char *line = NULL, *end = NULL, *found;
    size_t len = 0;
    FILE *f;
    if (text == NULL)
        text = calloc(1, 1);
    found = find_value(text, section, key, &len, &line, &end);
    f = fopen(path, "wb");
    if (f == NULL)
    {
        free(text);
        return 0;
    }
    if (found != NULL)
    {
        fwrite(text, 1, line - text, f);
        fprintf(f, "%s=%s", key, val);
        fputs(found + len, f);
    }
    else if (end != NULL)
    {
        fwrite(text, 1, end - text, f);
        if (end > text && end[-1] != '\n')
            fputs("\n", f);
        fprintf(f, "%s=%s\n", key, val);
        fputs(end, f);
    }
    else
    {
        fputs(text, f);
        if (text[0] != '\0' && text[strlen(text) - 1] != '\n')
            fputs("\n", f);
        fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    }
    fclose(f);
    free(text);
    return 1;
}
