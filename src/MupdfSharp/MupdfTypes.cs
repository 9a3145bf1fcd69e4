using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MupdfSharp
{
	/// <summary>
	/// fz_rect: a page box in points, origin at the top left. Declared here so that it, not
	/// System.Drawing.Rectangle, is the Rectangle of Mupdf.cs.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Rectangle
	{
		public float Left, Top, Right, Bottom;
	}

	/// <summary>
	/// fz_irect.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct iRectangle
	{
		public int Left, Top, Right, Bottom;
	}

	/// <summary>
	/// fz_matrix [A B C D E F].
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Matrix
	{
		public float A, B, C, D, E, F;
	}

	/// <summary>
	/// fz_pixmap of MuPDF 1.6, field for field: RenderPage copies it out of the native pixmap,
	/// sets the resolution and writes it back.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct PixMap
	{
		public int refs;
		public IntPtr free;
		public int x, y, w, h, n;
		public int interpolate;
		public int xres, yres;
		public IntPtr colorspace;
		public IntPtr samples;
		public int free_samples;
	}

	public enum RenderPageState
	{
		Rendering,
		RenderOk,
		RenderFailed
	}

	/// <summary>
	/// An open PDF (context, stream, document, page count) and one page of it to render.
	/// </summary>
	public class MupdfFileInfo
	{
		public IntPtr ctx;
		public IntPtr stm;
		public IntPtr doc;
		public string filename;
		public int total;
		public int pageno;
		public RenderPageState renderflag;
		public Image png;

		/// <summary>
		/// A new entry on the same open document, with no page chosen or rendered yet.
		/// </summary>
		public MupdfFileInfo CopyNew()
		{
			MupdfFileInfo mfi = new MupdfFileInfo();
			mfi.ctx = ctx;
			mfi.stm = stm;
			mfi.doc = doc;
			mfi.filename = filename;
			mfi.total = total;
			return mfi;
		}
	}
}
