/*
 * Stand-in for the INI-file functions of Windows' kernel32, which do not exist under Mono.
 * Mono finds this library as libkernel32.so for DllImport("kernel32") and ("kernel32.dll") and
 * hands strings over as UTF-8. The rules are Windows' own: section and key names match without
 * regard to case, a write creates the file, the section and the key as needed and keeps the rest.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef struct { char **lines; int count; int crlf; } Ini;

static char *trim(char *s)
{
	char *end;
	while (isspace((unsigned char)*s)) s++;
	end = s + strlen(s);
	while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
	return s;
}

static void ini_load(Ini *ini, const char *path)
{
	char buf[4096];
	FILE *f = fopen(path, "r");
	ini->lines = NULL; ini->count = 0; ini->crlf = 1;
	if (!f) return;
	while (fgets(buf, sizeof buf, f)) {
		size_t n = strlen(buf);
		ini->crlf = n > 1 && buf[n - 2] == '\r';
		buf[strcspn(buf, "\r\n")] = '\0';
		ini->lines = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
		ini->lines[ini->count++] = strdup(buf);
	}
	fclose(f);
}

static int ini_save(Ini *ini, const char *path)
{
	int i;
	FILE *f = fopen(path, "w");
	if (!f) return 0;
	for (i = 0; i < ini->count; i++) fprintf(f, "%s%s", ini->lines[i], ini->crlf ? "\r\n" : "\n");
	fclose(f);
	return 1;
}

static void ini_free(Ini *ini)
{
	int i;
	for (i = 0; i < ini->count; i++) free(ini->lines[i]);
	free(ini->lines);
}

/* index of the line "[section]", or -1 */
static int find_section(Ini *ini, const char *section)
{
	int i;
	for (i = 0; i < ini->count; i++) {
		char *copy = strdup(ini->lines[i]), *s = trim(copy), *close = strchr(s, ']');
		int found = 0;
		if (*s == '[' && close) {
			*close = '\0';
			found = strcasecmp(trim(s + 1), section) == 0;
		}
		free(copy);
		if (found) return i;
	}
	return -1;
}

/* index after the last line of the section that starts at line start */
static int section_end(Ini *ini, int start)
{
	int i, end = start + 1;
	for (i = start + 1; i < ini->count; i++) {
		char *s = ini->lines[i];
		while (isspace((unsigned char)*s)) s++;
		if (*s == '[') break;
		if (*s) end = i + 1;
	}
	return end;
}

/* key of a line "key=value" (in buf), or NULL */
static char *line_key(const char *line, char *buf, size_t size)
{
	const char *eq = strchr(line, '=');
	size_t n = eq ? (size_t)(eq - line) : 0;
	if (!eq || n >= size) return NULL;
	memcpy(buf, line, n);
	buf[n] = '\0';
	return trim(buf);
}

static int find_key(Ini *ini, int start, const char *key)
{
	char buf[4096];
	int i, end = section_end(ini, start);
	for (i = start + 1; i < end; i++) {
		char *k = line_key(ini->lines[i], buf, sizeof buf);
		if (k && strcasecmp(k, key) == 0) return i;
	}
	return -1;
}

static void insert_line(Ini *ini, int at, char *line)
{
	ini->lines = realloc(ini->lines, (ini->count + 1) * sizeof(char *));
	memmove(ini->lines + at + 1, ini->lines + at, (ini->count - at) * sizeof(char *));
	ini->lines[at] = line;
	ini->count++;
}

static char *join(const char *a, const char *sep, const char *b)
{
	char *s = malloc(strlen(a) + strlen(sep) + strlen(b) + 1);
	sprintf(s, "%s%s%s", a, sep, b);
	return s;
}

/* the line index of the section, appended when missing */
static int ensure_section(Ini *ini, const char *section)
{
	int start = find_section(ini, section);
	if (start < 0) {
		char *header = join("[", section, "]");
		start = ini->count;
		insert_line(ini, start, join(header, "", ""));
		free(header);
	}
	return start;
}

/* the value of key in section, or NULL; it points into ini */
static const char *get_value(Ini *ini, const char *section, const char *key)
{
	int start = find_section(ini, section), line;
	if (start < 0 || (line = find_key(ini, start, key)) < 0) return NULL;
	return strchr(ini->lines[line], '=') + 1;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
	Ini ini;
	int start, line, ok;
	ini_load(&ini, path);
	start = ensure_section(&ini, section);
	line = find_key(&ini, start, key);
	if (line >= 0) {
		free(ini.lines[line]);
		ini.lines[line] = join(key, "=", value);
	} else {
		insert_line(&ini, section_end(&ini, start), join(key, "=", value));
	}
	ok = ini_save(&ini, path);
	ini_free(&ini);
	return ok;
}

long WritePrivateProfileSection(const char *section, const char *text, const char *path)
{
	Ini ini;
	int start, end, i, ok;
	const char *entry;
	ini_load(&ini, path);
	start = ensure_section(&ini, section);
	end = section_end(&ini, start);
	for (i = start + 1; i < end; i++) free(ini.lines[i]);
	memmove(ini.lines + start + 1, ini.lines + end, (ini.count - end) * sizeof(char *));
	ini.count -= end - start - 1;
	for (entry = text, i = start + 1; entry && *entry; entry += strlen(entry) + 1, i++)
		insert_line(&ini, i, strdup(entry));
	ok = ini_save(&ini, path);
	ini_free(&ini);
	return ok;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, int size, const char *path)
{
	Ini ini;
	const char *value;
	char *copy;
	int n;
	ini_load(&ini, path);
	value = get_value(&ini, section, key);
	copy = strdup(value ? value : (def ? def : ""));
	n = (int)strlen(trim(copy));
	if (size <= 0) n = 0;
	else {
		if (n > size - 1) n = size - 1;
		memcpy(buf, trim(copy), n);
		buf[n] = '\0';
	}
	free(copy);
	ini_free(&ini);
	return n;
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *path)
{
	Ini ini;
	const char *value;
	char *end;
	long result = def;
	ini_load(&ini, path);
	value = get_value(&ini, section, key);
	if (value) {
		long parsed = strtol(value, &end, 10);
		if (end != value) result = parsed;
	}
	ini_free(&ini);
	return (int)result;
}

unsigned int GetPrivateProfileSection(const char *section, char *buf, unsigned int size, const char *path)
{
	Ini ini;
	unsigned int n = 0;
	int start, end, i;
	if (size < 2) return 0;
	ini_load(&ini, path);
	start = find_section(&ini, section);
	end = start < 0 ? start : section_end(&ini, start);
	for (i = start + 1; start >= 0 && i < end; i++) {
		char *copy = strdup(ini.lines[i]), *line = trim(copy);
		size_t len = strlen(line);
		if (*line && *line != ';') {
			if (n + len + 2 > size) {
				free(copy);
				n = size - 2;
				break;
			}
			memcpy(buf + n, line, len + 1);
			n += len + 1;
		}
		free(copy);
	}
	buf[n] = '\0';
	if (n == 0) buf[1] = '\0';
	ini_free(&ini);
	return n;
}
