/*
 * Stand-in for the two functions of Windows' kernel32 that ConfigParameters calls,
 * GetPrivateProfileString and GetPrivateProfileInt, reading an INI file as Windows does.
 * Mono hands strings over as UTF-8; the file is read as Shift_JIS (code page 932, the ANSI
 * code page of a Japanese Windows) and values come back as UTF-8. Built as
 * stubs/libkernel32.so and loaded with LD_PRELOAD: Mono looks kernel32.dll's functions up in
 * its own process.
 */
#include <ctype.h>
#include <iconv.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
	char *end = s + strlen(s);
	while (isspace((unsigned char)*s))
		s++;
	while (end > s && isspace((unsigned char)end[-1]))
		*--end = '\0';
	return s;
}

/* Copies the value of key in section of file into value, as UTF-8; 0 when there is none. */
static int find(const char *section, const char *key, const char *file, char *value, size_t size)
{
	char raw[1024], line[4096], *p, *end;
	int inside = 0, found = 0;
	FILE *f = fopen(file, "r");
	iconv_t cd;
	if (f == NULL)
		return 0;
	cd = iconv_open("UTF-8", "CP932");
	while (!found && fgets(raw, sizeof raw, f) != NULL) {
		char *in = raw, *out = line;
		size_t inleft = strlen(raw), outleft = sizeof line - 1;
		iconv(cd, &in, &inleft, &out, &outleft);
		*out = '\0';
		p = trim(line);
		if (*p == '[') {
			if ((end = strchr(p, ']')) != NULL)
				*end = '\0';
			inside = strcasecmp(trim(p + 1), section) == 0;
		} else if (inside && (end = strchr(p, '=')) != NULL) {
			*end = '\0';
			if (strcasecmp(trim(p), key) == 0) {
				snprintf(value, size, "%s", trim(end + 1));
				found = 1;
			}
		}
	}
	iconv_close(cd);
	fclose(f);
	return found;
}

unsigned int GetPrivateProfileString(const char *app, const char *key, const char *def, char *buffer, unsigned int size, const char *file)
{
	char value[4096];
	if (size == 0)
		return 0;
	if (!find(app, key, file, value, sizeof value))
		snprintf(value, sizeof value, "%s", def != NULL ? def : "");
	snprintf(buffer, size, "%s", value);
	return strlen(buffer);
}

unsigned int GetPrivateProfileInt(const char *app, const char *key, int def, const char *file)
{
	char value[4096];
	return find(app, key, file, value, sizeof value) ? (unsigned int)atoi(value) : (unsigned int)def;
}
