/* Stand-in for Hx_Pdf2Image.dll:
     int Pdf2Image(byte[] pbFilepath, byte[] pbImagePath, int page_number, float zoom, float rotate)
   (MupdfSharp2/Pdf2ImageNativeMethods.cs). Renders page page_number (counted from 0) of the PDF at
   pbFilepath to a PNG at pbImagePath, through the libmupdf stand-in beside it (its MuPDF
   1.6-style API, ../libmupdf/mupdf16.h). zoom is a percentage of 300 dpi, the resolution of
   every page image the program shows (PdfRender renders at 300 dpi, and the click and seal maths
   assume it); PdfRender passes 100. rotate is in degrees, clockwise. Returns 0 when the PNG is
   written, -1 otherwise.
   The callers pass Encoding.UTF8.GetBytes(path): a CLR byte[] with no terminating NUL and no
   length. The runtime hands over a pointer to the array's first element; both Mono and .NET on
   64-bit keep the element count as a 32-bit value 8 bytes before it, so the length is read there.
   Backslashes in the paths are taken as separators, as Windows does. */
#include <math.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "mupdf16.h"

static char *clr_path(const unsigned char *bytes)
{
	uint32_t count;
	size_t len;
	char *path, *p;
	if (!bytes)
		return NULL;
	memcpy(&count, bytes - 8, sizeof count);
	len = strnlen((const char *)bytes, count);
	path = malloc(len + 1);
	memcpy(path, bytes, len);
	path[len] = 0;
	for (p = path; *p; p++)
		if (*p == '\\')
			*p = '/';
	return path;
}

int Pdf2Image(const unsigned char *pbFilepath, const unsigned char *pbImagePath, int page_number, float zoom, float rotate)
{
	char *in = clr_path(pbFilepath), *out = clr_path(pbImagePath);
	fz_context *ctx = NULL;
	mu16_stream *stm = NULL;
	mu16_document *doc = NULL;
	mu16_page *page = NULL;
	mu16_pixmap *pix = NULL;
	mu16_device *dev = NULL;
	int rc = -1;

	if (in && out)
		ctx = fz_new_context_imp(NULL, NULL, 256 << 20, "1.6");
	if (ctx)
		stm = fz_open_file(ctx, in);
	if (stm)
		doc = fz_open_document_with_stream(ctx, ".pdf", stm);
	if (doc && page_number >= 0 && page_number < fz_count_pages(doc))
		page = fz_load_page(doc, page_number);
	if (page)
	{
		/* scale to the resolution, then rotate, then move the page's box to the origin */
		mu16_rect b = fz_bound_page(doc, page);
		float s = zoom / 100 * 300 / 72;
		double rad = rotate * M_PI / 180;
		float cs = (float)cos(rad), sn = (float)sin(rad);
		mu16_matrix m = { s * cs, s * sn, -s * sn, s * cs, 0, 0 };
		float xs[4] = { b.x0, b.x1, b.x0, b.x1 }, ys[4] = { b.y0, b.y0, b.y1, b.y1 };
		float x0 = 1e30f, y0 = 1e30f, x1 = -1e30f, y1 = -1e30f;
		int i;
		for (i = 0; i < 4; i++)
		{
			float x = xs[i] * m.a + ys[i] * m.c, y = xs[i] * m.b + ys[i] * m.d;
			x0 = fminf(x0, x); x1 = fmaxf(x1, x);
			y0 = fminf(y0, y); y1 = fmaxf(y1, y);
		}
		m.e = -x0;
		m.f = -y0;
		pix = fz_new_pixmap(ctx, fz_find_device_colorspace(ctx, "DeviceRGB"), (int)(x1 - x0 + 0.5f), (int)(y1 - y0 + 0.5f));
		if (pix)
		{
			pix->xres = pix->yres = (int)(zoom / 100 * 300 + 0.5f);
			fz_clear_pixmap_with_value(ctx, pix, 0xff);
			dev = fz_new_draw_device(ctx, pix);
		}
		if (dev)
		{
			fz_run_page(doc, page, dev, m, NULL);
			fz_free_device(dev);
			rc = fz_write_png(ctx, pix, out, 0);
		}
		fz_drop_pixmap(ctx, pix);
	}
	fz_free_page(doc, page);
	fz_close_document(doc);
	fz_close(stm);
	fz_free_context(ctx);
	free(in);
	free(out);
	return rc;
}
