/* The MuPDF 1.6-style entry points the libmupdf stand-in exports (see shim.c): the names and
   shapes that MupdfSharp.Mupdf, MupdfSharp2.NativeMethods and the Hx_Pdf2Image stand-in call.
   Calls on documents, pages, devices and streams take no context, as in MuPDF 1.6. */
#ifndef MUPDF16_H
#define MUPDF16_H

typedef struct fz_context fz_context;
typedef struct fz_colorspace fz_colorspace;
typedef struct mu16_stream mu16_stream;
typedef struct mu16_document mu16_document;
typedef struct mu16_page mu16_page;
typedef struct mu16_device mu16_device;

typedef struct { float x0, y0, x1, y1; } mu16_rect;
typedef struct { float a, b, c, d, e, f; } mu16_matrix;

/* fz_pixmap as MuPDF 1.6 lays it out: callers read and write xres/yres in place. */
typedef struct
{
	int refs;
	void *free;
	int x, y, w, h, n;
	int interpolate;
	int xres, yres;
	fz_colorspace *colorspace;
	unsigned char *samples;
	int free_samples;
} mu16_pixmap;

fz_context *fz_new_context_imp(void *alloc, void *locks, unsigned int max_store, const char *version);
void fz_free_context(fz_context *ctx);

mu16_stream *fz_open_file(fz_context *ctx, const char *filename);
mu16_stream *fz_open_file_w(fz_context *ctx, const unsigned short *filename);
void fz_close(mu16_stream *stm);

mu16_document *fz_open_document_with_stream(fz_context *ctx, const char *magic, mu16_stream *stm);
mu16_document *pdf_open_document_with_stream(fz_context *ctx, mu16_stream *stm);
void fz_close_document(mu16_document *doc);
void pdf_close_document(mu16_document *doc);
int fz_count_pages(mu16_document *doc);
int pdf_count_pages(mu16_document *doc);

mu16_page *fz_load_page(mu16_document *doc, int number);
mu16_page *pdf_load_page(mu16_document *doc, int number);
void fz_free_page(mu16_document *doc, mu16_page *page);
void pdf_free_page(mu16_document *doc, mu16_page *page);
mu16_rect fz_bound_page(mu16_document *doc, mu16_page *page);
mu16_rect *pdf_bound_page(mu16_document *doc, mu16_page *page, mu16_rect *bound);
void fz_run_page(mu16_document *doc, mu16_page *page, mu16_device *dev, mu16_matrix ctm, void *cookie);
void pdf_run_page(mu16_document *doc, mu16_page *page, mu16_device *dev, const mu16_matrix *ctm, void *cookie);

fz_colorspace *fz_find_device_colorspace(fz_context *ctx, const char *name);
fz_colorspace *fz_lookup_device_colorspace(fz_context *ctx, const char *name);
fz_colorspace *fz_device_rgb(fz_context *ctx);

mu16_pixmap *fz_new_pixmap(fz_context *ctx, fz_colorspace *cs, int w, int h);
void fz_clear_pixmap_with_value(fz_context *ctx, mu16_pixmap *pix, int value);
unsigned char *fz_pixmap_samples(fz_context *ctx, mu16_pixmap *pix);
void fz_drop_pixmap(fz_context *ctx, mu16_pixmap *pix);
/* 1.6 returns nothing and throws; here 0 when written, -1 otherwise. */
int fz_write_png(fz_context *ctx, mu16_pixmap *pix, const char *filename, int savealpha);

mu16_device *fz_new_draw_device(fz_context *ctx, mu16_pixmap *pix);
void fz_free_device(mu16_device *dev);

#endif
