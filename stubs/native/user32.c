/*
 * Stand-in for Windows' user32 MessageBox, which does not exist under Mono. Mono finds this
 * library as libuser32.so for DllImport("user32.dll"). It writes the caption and the text to
 * standard error and answers OK.
 */
#include <stdio.h>

#define IDOK 1

int MessageBox(unsigned int hwnd, const char *text, const char *caption, unsigned int type)
{
	fprintf(stderr, "%s\n%s\n", caption ? caption : "", text ? text : "");
	fflush(stderr);
	return IDOK;
}
