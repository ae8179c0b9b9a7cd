/* Stand-in for the Windows INI functions the code imports from kernel32, built into
 * libkernel32.so. Sections and keys match without regard to case; a missing key gives the
 * default; a write creates the file, section or key; a null key deletes the section. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    long n;
    char *text;
    if (f == NULL)
        return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    text = calloc(n + 1, 1);
    if (fread(text, 1, n, f) != (size_t)n)
        text[0] = 0;
    fclose(f);
    return text;
}

static const char *line_end(const char *p)
{
    while (*p && *p != '\n')
        p++;
    return *p ? p + 1 : p;
}

/* Compares the text between from and to, spaces trimmed, with name. */
static int same_name(const char *from, const char *to, const char *name)
{
    while (from < to && (*from == ' ' || *from == '\t'))
        from++;
    while (to > from && (to[-1] == ' ' || to[-1] == '\t' || to[-1] == '\r' || to[-1] == '\n'))
        to--;
    return (size_t)(to - from) == strlen(name) && strncasecmp(from, name, to - from) == 0;
}

/* Finds [section]: head is its line, body the first line after it, end the next section or the
 * end of the text. */
static int find_section(const char *text, const char *section, const char **head, const char **body, const char **end)
{
    const char *p = text, *close;
    *head = NULL;
    for (; *p; p = line_end(p)) {
        const char *s = p;
        while (*s == ' ' || *s == '\t')
            s++;
        if (*s != '[')
            continue;
        if (*head != NULL) {
            *end = p;
            return 1;
        }
        close = strchr(s, ']');
        if (close != NULL && close < line_end(s) && same_name(s + 1, close, section)) {
            *head = p;
            *body = line_end(p);
        }
    }
    *end = p;
    return *head != NULL;
}

/* Finds key in a section's lines; last is set to the end of its last non-blank line. */
static const char *find_key(const char *body, const char *end, const char *key, const char **value, const char **last)
{
    const char *p, *eq;
    *last = body;
    for (p = body; p < end; p = line_end(p)) {
        const char *next = line_end(p);
        if (same_name(p, next, ""))
            continue;
        *last = next;
        eq = memchr(p, '=', next - p);
        if (eq != NULL && same_name(p, eq, key)) {
            *value = eq + 1;
            return p;
        }
    }
    return NULL;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def, char *result, unsigned int size, const char *path)
{
    char *text = read_file(path);
    const char *head, *body, *end, *value, *last, *stop;
    size_t n;
    if (def == NULL)
        def = "";
    value = def;
    stop = def + strlen(def);
    if (find_section(text, section, &head, &body, &end) && find_key(body, end, key, &value, &last)) {
        while (*value == ' ' || *value == '\t')
            value++;
        stop = line_end(value);
        while (stop > value && (stop[-1] == '\n' || stop[-1] == '\r' || stop[-1] == ' ' || stop[-1] == '\t'))
            stop--;
    }
    n = stop - value;
    if (size == 0)
        n = 0;
    else if (n > size - 1)
        n = size - 1;
    if (size > 0) {
        memcpy(result, value, n);
        result[n] = 0;
    }
    free(text);
    return (unsigned int)n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char *text = read_file(path);
    const char *head, *body, *end, *value, *last, *cut_from, *cut_to, *line;
    char added[1024] = "";
    FILE *f;
    if (!find_section(text, section, &head, &body, &end)) {
        if (key == NULL) {
            free(text);
            return 1;
        }
        cut_from = cut_to = text + strlen(text);
        snprintf(added, sizeof added, "%s[%s]\r\n%s=%s\r\n", cut_from > text && cut_from[-1] != '\n' ? "\r\n" : "", section, key, val);
    } else if (key == NULL) {
        cut_from = head;
        cut_to = end;
    } else if ((line = find_key(body, end, key, &value, &last)) != NULL) {
        cut_from = line;
        cut_to = line_end(line);
        snprintf(added, sizeof added, "%s=%s\r\n", key, val);
    } else {
        cut_from = cut_to = last;
        snprintf(added, sizeof added, "%s%s=%s\r\n", last > text && last[-1] != '\n' ? "\r\n" : "", key, val);
    }
    f = fopen(path, "wb");
    if (f == NULL) {
        free(text);
        return 0;
    }
    fwrite(text, 1, cut_from - text, f);
    fputs(added, f);
    fputs(cut_to, f);
    fclose(f);
    free(text);
    return 1;
}
