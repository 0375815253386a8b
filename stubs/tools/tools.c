/*
 * A stand-in for the engine's native "tools" library (the DllImports in BinReader.cs, RectPacker.cs,
 * ImageDecoder.cs and Dialogs.cs). It hands the work to zlib, stb_image, stb_rect_pack and zenity.
 * Built into libtools.so by Gaia.Engine.csproj. C# bool arrives and returns as a 4-byte int.
 */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
/* This library's own export is named inflate, so zlib's declaration of it is kept out of the way. */
#define inflate zlib_inflate
#include <zlib.h>
#undef inflate
/* stb is compiled in as static functions, so only the entry points below are exported; this
 * stb_image declares one static function it never defines. */
#pragma GCC diagnostic ignored "-Wunused-function"
#define STB_IMAGE_STATIC
#define STB_IMAGE_IMPLEMENTATION
#include <stb/stb_image.h>
#define STBRP_STATIC
#define STB_RECT_PACK_IMPLEMENTATION
#include <stb/stb_rect_pack.h>

/* Decompresses a zlib stream (header included, as in Aseprite cels); nonzero on success. */
int inflate(unsigned char *obuffer, int osize, unsigned char *ibuffer, int isize)
{
	/* A call to "inflate" from here, or from inside libz (uncompress), would find this function
	 * first, so zlib's own inflate is taken from libz itself. */
	static int (*zinflate)(z_streamp, int);
	if (!zinflate)
		zinflate = (int (*)(z_streamp, int))dlsym(dlopen("libz.so.1", RTLD_LAZY), "inflate");
	z_stream s = { .next_in = ibuffer, .avail_in = isize, .next_out = obuffer, .avail_out = osize };
	if (inflateInit(&s) != Z_OK)
		return 0;
	int r = zinflate(&s, Z_FINISH);
	inflateEnd(&s);
	return r == Z_STREAM_END;
}

/* RGBA8, w*h*4 bytes, or NULL with w = h = 0. */
unsigned char *load_image(unsigned char *data, int length, int *w, int *h)
{
	int n;
	*w = *h = 0;
	return stbi_load_from_memory(data, length, w, h, &n, 4);
}

void free_image(unsigned char *image)
{
	stbi_image_free(image);
}

typedef struct
{
	stbrp_rect *rects;
	int count, cap;
} Packer;

Packer *new_packer(void)
{
	return calloc(1, sizeof(Packer));
}

void free_packer(Packer *p)
{
	free(p->rects);
	free(p);
}

void packer_clear(Packer *p)
{
	p->count = 0;
}

/* stb_rect_pack never rotates, so can_rotate (a permission) goes unused and every rect is placed
 * as added; RectPacker's callers read rotation from swapped w and h, so they see none. */
void packer_add(Packer *p, int id, int w, int h, int can_rotate)
{
	if (p->count == p->cap)
		p->rects = realloc(p->rects, (p->cap = p->cap * 2 + 16) * sizeof(stbrp_rect));
	p->rects[p->count++] = (stbrp_rect){ .id = id, .w = w, .h = h };
}

/* Nonzero only if every rect fits in w*h. */
int packer_pack(Packer *p, int w, int h)
{
	stbrp_context ctx;
	stbrp_node *nodes = malloc(w * sizeof(stbrp_node));
	stbrp_init_target(&ctx, w, h, nodes, w);
	int ok = stbrp_pack_rects(&ctx, p->rects, p->count);
	free(nodes);
	return ok;
}

void packer_each(Packer *p, void (*fn)(int id, int x, int y, int w, int h))
{
	for (int i = 0; i < p->count; i++)
		fn(p->rects[i].id, p->rects[i].x, p->rects[i].y, p->rects[i].w, p->rects[i].h);
}

/* The packed area, from the origin (where stb_rect_pack starts) to the furthest right and bottom. */
void packer_get_bounds(Packer *p, int *x, int *y, int *w, int *h)
{
	*x = *y = *w = *h = 0;
	for (int i = 0; i < p->count; i++)
	{
		if (p->rects[i].x + p->rects[i].w > *w)
			*w = p->rects[i].x + p->rects[i].w;
		if (p->rects[i].y + p->rects[i].h > *h)
			*h = p->rects[i].y + p->rects[i].h;
	}
}

/* Appends " name 'value'" (value single-quoted for the shell) to cmd. */
static void arg(char *cmd, const char *name, const char *value)
{
	char *p = cmd + strlen(cmd);
	p += sprintf(p, " %s '", name);
	for (; *value; value++)
		p = *value == '\'' ? stpcpy(p, "'\\''") : (*p = *value, p + 1);
	strcpy(p, "'");
}

/* Runs zenity's file selection with the given options and returns the chosen path(s), or NULL on
 * cancel. It starts at dir/name (a folder when name is ""); extensions are like "png,jpg". */
static char *zenity(const char *options, const char *filter_name, const char *extensions, const char *dir,
	const char *name)
{
	size_t n = 256 + 16 * (strlen(filter_name) + strlen(extensions) + strlen(dir) + strlen(name));
	char *cmd = malloc(n), *buf = malloc(n), *out = NULL;
	size_t cap = 0;
	sprintf(cmd, "zenity --file-selection %s", options);
	if (*dir || *name)
	{
		sprintf(buf, "%s%s%s", dir, *dir && dir[strlen(dir) - 1] != '/' ? "/" : "", name);
		arg(cmd, "--filename", buf);
	}
	if (*extensions)
	{
		char *p = buf + sprintf(buf, "%s | *.", filter_name);
		for (const char *e = extensions; *e; e++)
			p = *e == ',' ? stpcpy(p, " *.") : (*p = *e, p + 1);
		*p = 0;
		arg(cmd, "--file-filter", buf);
	}
	FILE *f = popen(cmd, "r");
	ssize_t len = getline(&out, &cap, f);
	if (pclose(f) != 0 || len <= 1)
	{
		free(out);
		out = NULL;
	}
	else
		out[strcspn(out, "\n")] = 0;
	free(cmd);
	free(buf);
	return out;
}

char *dialogs_openfile(const char *filter_name, const char *extensions, const char *default_path)
{
	return zenity("", filter_name, extensions, default_path, "");
}

/* The chosen paths joined by commas. */
char *dialogs_openfiles(const char *filter_name, const char *extensions, const char *default_path)
{
	return zenity("--multiple --separator=,", filter_name, extensions, default_path, "");
}

char *dialogs_savefile(const char *filter_name, const char *extensions, const char *default_name,
	const char *default_path)
{
	return zenity("--save --confirm-overwrite", filter_name, extensions, default_path, default_name);
}

char *dialogs_selectfolder(const char *default_path)
{
	return zenity("--directory", "", "", default_path, "");
}

void free_path(char *path)
{
	free(path);
}
