using System;
using System.Runtime.InteropServices;

namespace MupdfSharp2
{
	/// <summary>
	/// 对外部方法的引用
	/// 加上有关联的结构和数据类型
	/// </summary>
    public class NativeMethods : NativeMethodsV2
    {
        /// <summary>
        /// libmupdf.dll with the MuPDF 1.6 entry points MupdfSharp.Mupdf uses. Calls on a
        /// document, page, device or stream take no context. BoundPage returns the rectangle and
        /// RunPage takes the transform by value. NewPixmap always carries alpha: 4 bytes a pixel
        /// (R, G, B, A for DeviceRGB) in rows of width*4 bytes. The calls declared the same way in
        /// NativeMethodsV2 are taken from there; these are the ones where the two differ.
        /// </summary>
        const string DLL = "libmupdf.dll";
		//创建一个新的Context，max_store 为分配给Context使用的缓存大小(0用于无限制的情况)
		[DllImport(DLL, EntryPoint = "fz_new_context_imp")]
		public new static extern IntPtr NewContext(IntPtr alloc, IntPtr locks, uint max_store, string version = "1.6");
		// 取得文档句柄，magic 为文档的类型（例 ".pdf" 或是 "pdf"）
		[DllImport(DLL, EntryPoint = "fz_open_document_with_stream")]
		public static extern IntPtr OpenDocumentStream(IntPtr ctx, string magic, IntPtr stm);
		// 统计一篇文章的页数
		[DllImport(DLL, EntryPoint = "fz_count_pages")]
		public static extern int CountPages(IntPtr doc);
		// 创建Pixmap对象
		[DllImport(DLL, EntryPoint = "fz_new_pixmap")]
		public static extern IntPtr NewPixmap(IntPtr ctx, IntPtr colorspace, int width, int height);
    }

	/// <summary>
	/// fz_rect: a page box in points, origin at the top left.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Rectangle
	{
		public float Left, Top, Right, Bottom;
	}

	/// <summary>
	/// fz_matrix [A B C D E F]; only the scale A and D is set here.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Matrix
	{
		public float A, B, C, D, E, F;
	}
}
