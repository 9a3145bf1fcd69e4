/* Stand-in for libmupdf.dll, the MuPDF 1.6 build the program loads (MupdfSharp.Mupdf passes
   version "1.6"; MupdfSharp2.NativeMethods imports the same names). It exports the 1.6-style
   entry points listed in mupdf16.h and does the work with Debian's MuPDF 1.21 (libmupdf.a).
   The 1.21 library has functions of the same names with other shapes; the Makefile renames them
   to mu_<name> in a copy of the archive (the list is in "renames"), and renames.h makes this
   file call them by those names.
   MuPDF 1.6 calls on streams, documents, pages and devices take no context, so each handle
   handed out here carries its context. A pixmap handle starts with the 1.6 fz_pixmap layout,
   because Mupdf.cs copies it in and out to set xres/yres.
   Every free/close accepts NULL (PdfRender's catch frees handles that may never have been
   opened); errors are caught here and come back as NULL or 0. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "renames.h"
#include <mupdf/fitz.h>
#include <mupdf/pdf.h>
#include "unrenames.h"

#include "mupdf16.h"

struct mu16_stream { fz_context *ctx; fz_stream *stm; };
struct mu16_document { fz_context *ctx; fz_document *doc; };
struct mu16_page { fz_context *ctx; fz_page *page; };
struct mu16_device { fz_context *ctx; fz_device *dev; };
typedef struct { mu16_pixmap pub; fz_context *ctx; fz_pixmap *pix; } shim_pixmap;

fz_context *fz_new_context_imp(void *alloc, void *locks, unsigned int max_store, const char *version)
{
	fz_context *ctx = mu_fz_new_context_imp(alloc, locks, max_store, FZ_VERSION);
	if (!ctx)
		return NULL;
	fz_try(ctx)
		fz_register_document_handlers(ctx);
	fz_catch(ctx)
	{
		fz_drop_context(ctx);
		return NULL;
	}
	return ctx;
}

void fz_free_context(fz_context *ctx)
{
	fz_drop_context(ctx);
}

/* Windows file functions take either separator; the program's paths use backslashes. */
mu16_stream *fz_open_file(fz_context *ctx, const char *filename)
{
	fz_stream *volatile stm = NULL;
	mu16_stream *h;
	char *path, *p;
	if (!ctx || !filename)
		return NULL;
	path = strdup(filename);
	for (p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	fz_try(ctx)
		stm = mu_fz_open_file(ctx, path);
	fz_catch(ctx)
	{
		fz_warn(ctx, "%s", fz_caught_message(ctx));
		stm = NULL;
	}
	free(path);
	if (!stm)
		return NULL;
	h = malloc(sizeof *h);
	h->ctx = ctx;
	h->stm = stm;
	return h;
}

/* wchar_t on Windows: UTF-16. */
mu16_stream *fz_open_file_w(fz_context *ctx, const unsigned short *filename)
{
	size_t n = 0, i;
	char *utf8, *o;
	mu16_stream *h;
	if (!filename)
		return NULL;
	while (filename[n])
		n++;
	utf8 = o = malloc(n * 3 + 1);
	for (i = 0; i < n; i++)
	{
		unsigned int c = filename[i];
		if (c >= 0xd800 && c < 0xdc00 && i + 1 < n && filename[i + 1] >= 0xdc00 && filename[i + 1] < 0xe000)
			c = 0x10000 + ((c - 0xd800) << 10) + (filename[++i] - 0xdc00);
		o += fz_runetochar(o, c);
	}
	*o = 0;
	h = fz_open_file(ctx, utf8);
	free(utf8);
	return h;
}

void fz_close(mu16_stream *stm)
{
	if (!stm)
		return;
	fz_drop_stream(stm->ctx, stm->stm);
	free(stm);
}

static mu16_document *open_document(fz_context *ctx, const char *magic, mu16_stream *stm)
{
	fz_document *volatile doc = NULL;
	mu16_document *h;
	if (!ctx || !stm)
		return NULL;
	fz_try(ctx)
	{
		if (magic)
			doc = mu_fz_open_document_with_stream(ctx, magic, stm->stm);
		else
			doc = (fz_document *)mu_pdf_open_document_with_stream(ctx, stm->stm);
	}
	fz_catch(ctx)
	{
		fz_warn(ctx, "%s", fz_caught_message(ctx));
		doc = NULL;
	}
	if (!doc)
		return NULL;
	h = malloc(sizeof *h);
	h->ctx = ctx;
	h->doc = doc;
	return h;
}

mu16_document *fz_open_document_with_stream(fz_context *ctx, const char *magic, mu16_stream *stm)
{
	return open_document(ctx, magic ? magic : "pdf", stm);
}

mu16_document *pdf_open_document_with_stream(fz_context *ctx, mu16_stream *stm)
{
	return open_document(ctx, NULL, stm);
}

void fz_close_document(mu16_document *doc)
{
	if (!doc)
		return;
	fz_drop_document(doc->ctx, doc->doc);
	free(doc);
}

void pdf_close_document(mu16_document *doc)
{
	fz_close_document(doc);
}

int fz_count_pages(mu16_document *doc)
{
	volatile int n = 0;
	if (!doc)
		return 0;
	fz_try(doc->ctx)
		n = mu_fz_count_pages(doc->ctx, doc->doc);
	fz_catch(doc->ctx)
		n = 0;
	return n;
}

int pdf_count_pages(mu16_document *doc)
{
	return fz_count_pages(doc);
}

mu16_page *fz_load_page(mu16_document *doc, int number)
{
	fz_page *volatile page = NULL;
	mu16_page *h;
	if (!doc)
		return NULL;
	fz_try(doc->ctx)
		page = mu_fz_load_page(doc->ctx, doc->doc, number);
	fz_catch(doc->ctx)
	{
		fz_warn(doc->ctx, "%s", fz_caught_message(doc->ctx));
		page = NULL;
	}
	if (!page)
		return NULL;
	h = malloc(sizeof *h);
	h->ctx = doc->ctx;
	h->page = page;
	return h;
}

mu16_page *pdf_load_page(mu16_document *doc, int number)
{
	return fz_load_page(doc, number);
}

void fz_free_page(mu16_document *doc, mu16_page *page)
{
	if (!page)
		return;
	fz_drop_page(page->ctx, page->page);
	free(page);
}

void pdf_free_page(mu16_document *doc, mu16_page *page)
{
	fz_free_page(doc, page);
}

/* The page's crop box in the page's own space: origin top left, points. */
mu16_rect fz_bound_page(mu16_document *doc, mu16_page *page)
{
	mu16_rect r = { 0, 0, 0, 0 };
	fz_rect b;
	if (!page)
		return r;
	fz_try(page->ctx)
	{
		b = mu_fz_bound_page(page->ctx, page->page);
		r.x0 = b.x0;
		r.y0 = b.y0;
		r.x1 = b.x1;
		r.y1 = b.y1;
	}
	fz_catch(page->ctx)
		fz_warn(page->ctx, "%s", fz_caught_message(page->ctx));
	return r;
}

mu16_rect *pdf_bound_page(mu16_document *doc, mu16_page *page, mu16_rect *bound)
{
	*bound = fz_bound_page(doc, page);
	return bound;
}

void fz_run_page(mu16_document *doc, mu16_page *page, mu16_device *dev, mu16_matrix ctm, void *cookie)
{
	fz_matrix m;
	if (!page || !dev)
		return;
	m.a = ctm.a; m.b = ctm.b; m.c = ctm.c; m.d = ctm.d; m.e = ctm.e; m.f = ctm.f;
	fz_try(page->ctx)
		mu_fz_run_page(page->ctx, page->page, dev->dev, m, cookie);
	fz_catch(page->ctx)
		fz_warn(page->ctx, "%s", fz_caught_message(page->ctx));
}

void pdf_run_page(mu16_document *doc, mu16_page *page, mu16_device *dev, const mu16_matrix *ctm, void *cookie)
{
	fz_run_page(doc, page, dev, *ctm, cookie);
}

fz_colorspace *fz_find_device_colorspace(fz_context *ctx, const char *name)
{
	if (!ctx || !name)
		return NULL;
	if (!strcmp(name, "DeviceGray"))
		return fz_device_gray(ctx);
	if (!strcmp(name, "DeviceRGB"))
		return fz_device_rgb(ctx);
	if (!strcmp(name, "DeviceBGR"))
		return fz_device_bgr(ctx);
	if (!strcmp(name, "DeviceCMYK"))
		return fz_device_cmyk(ctx);
	return NULL;
}

fz_colorspace *fz_lookup_device_colorspace(fz_context *ctx, const char *name)
{
	return fz_find_device_colorspace(ctx, name);
}

/* As in 1.6 the pixmap always has an alpha channel: n = colorants + 1, rows of w * n bytes
   with no padding, components in colorspace order (R, G, B, A for DeviceRGB). */
mu16_pixmap *fz_new_pixmap(fz_context *ctx, fz_colorspace *cs, int w, int h)
{
	fz_pixmap *volatile pix = NULL;
	shim_pixmap *p;
	if (!ctx)
		return NULL;
	fz_try(ctx)
		pix = mu_fz_new_pixmap(ctx, cs, w, h, NULL, 1);
	fz_catch(ctx)
	{
		fz_warn(ctx, "%s", fz_caught_message(ctx));
		pix = NULL;
	}
	if (!pix)
		return NULL;
	p = calloc(1, sizeof *p);
	p->ctx = ctx;
	p->pix = pix;
	p->pub.refs = 1;
	p->pub.w = w;
	p->pub.h = h;
	p->pub.n = fz_pixmap_components(ctx, pix);
	p->pub.xres = p->pub.yres = 96;
	p->pub.colorspace = cs;
	p->pub.samples = mu_fz_pixmap_samples(ctx, pix);
	return &p->pub;
}

/* The resolution callers set in the 1.6 fields goes to the real pixmap. */
static fz_pixmap *real_pixmap(mu16_pixmap *pix)
{
	shim_pixmap *p = (shim_pixmap *)pix;
	fz_set_pixmap_resolution(p->ctx, p->pix, pix->xres, pix->yres);
	return p->pix;
}

void fz_clear_pixmap_with_value(fz_context *ctx, mu16_pixmap *pix, int value)
{
	if (!pix)
		return;
	mu_fz_clear_pixmap_with_value(((shim_pixmap *)pix)->ctx, real_pixmap(pix), value);
}

unsigned char *fz_pixmap_samples(fz_context *ctx, mu16_pixmap *pix)
{
	return pix ? pix->samples : NULL;
}

void fz_drop_pixmap(fz_context *ctx, mu16_pixmap *pix)
{
	shim_pixmap *p = (shim_pixmap *)pix;
	if (!pix)
		return;
	mu_fz_drop_pixmap(p->ctx, p->pix);
	free(p);
}

int fz_write_png(fz_context *ctx, mu16_pixmap *pix, const char *filename, int savealpha)
{
	shim_pixmap *p = (shim_pixmap *)pix;
	fz_pixmap *volatile opaque = NULL;
	volatile int rc = 0;
	if (!pix || !filename)
		return -1;
	ctx = p->ctx;
	fz_try(ctx)
	{
		fz_pixmap *src = real_pixmap(pix);
		if (!savealpha && src->alpha)
		{
			/* the same colour components, alpha left out */
			unsigned char *s = src->samples, *d;
			int x, y, k, c = src->n - 1;
			opaque = mu_fz_new_pixmap(ctx, src->colorspace, src->w, src->h, NULL, 0);
			fz_set_pixmap_resolution(ctx, opaque, src->xres, src->yres);
			for (y = 0; y < src->h; y++)
			{
				s = src->samples + y * src->stride;
				d = opaque->samples + y * opaque->stride;
				for (x = 0; x < src->w; x++, s++)
					for (k = 0; k < c; k++)
						*d++ = *s++;
			}
		}
		fz_save_pixmap_as_png(ctx, opaque ? opaque : src, filename);
	}
	fz_always(ctx)
		mu_fz_drop_pixmap(ctx, opaque);
	fz_catch(ctx)
	{
		fz_warn(ctx, "%s", fz_caught_message(ctx));
		rc = -1;
	}
	return rc;
}

mu16_device *fz_new_draw_device(fz_context *ctx, mu16_pixmap *pix)
{
	fz_device *volatile dev = NULL;
	mu16_device *h;
	shim_pixmap *p = (shim_pixmap *)pix;
	if (!pix)
		return NULL;
	fz_try(p->ctx)
		dev = mu_fz_new_draw_device(p->ctx, fz_identity, real_pixmap(pix));
	fz_catch(p->ctx)
	{
		fz_warn(p->ctx, "%s", fz_caught_message(p->ctx));
		dev = NULL;
	}
	if (!dev)
		return NULL;
	h = malloc(sizeof *h);
	h->ctx = p->ctx;
	h->dev = dev;
	return h;
}

void fz_free_device(mu16_device *dev)
{
	if (!dev)
		return;
	fz_try(dev->ctx)
		fz_close_device(dev->ctx, dev->dev);
	fz_catch(dev->ctx)
		fz_warn(dev->ctx, "%s", fz_caught_message(dev->ctx));
	fz_drop_device(dev->ctx, dev->dev);
	free(dev);
}
