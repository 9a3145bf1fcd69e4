using System;
using System.Runtime.InteropServices;

namespace MupdfSharp2
{
	/// <summary>
	/// 对外部方法的引用
	/// 加上有关联的结构和数据类型
	/// </summary>
    public class NativeMethods
    {
        /// <summary>
        /// libmupdf.dll with the MuPDF 1.6 entry points MupdfSharp.Mupdf uses. Calls on a
        /// document, page, device or stream take no context. BoundPage returns the rectangle and
        /// RunPage takes the transform by value. NewPixmap always carries alpha: 4 bytes a pixel
        /// (R, G, B, A for DeviceRGB) in rows of width*4 bytes.
        /// </summary>
        const string DLL = "libmupdf.dll";
		//创建一个新的Context，max_store 为分配给Context使用的缓存大小(0用于无限制的情况)
		[DllImport(DLL, EntryPoint = "fz_new_context_imp")]
		public static extern IntPtr NewContext(IntPtr alloc, IntPtr locks, uint max_store, string version = "1.6");
		// 释放Context实例的内存
		[DllImport(DLL, EntryPoint = "fz_free_context")]
		public static extern IntPtr FreeContext(IntPtr ctx);
		// 打开一个流作为输入源
		[DllImport(DLL, EntryPoint = "fz_open_file_w", CharSet = CharSet.Unicode)]
		public static extern IntPtr OpenFile(IntPtr ctx, string fileName);
		// 取得文档句柄，magic 为文档的类型（例 ".pdf" 或是 "pdf"）
		[DllImport(DLL, EntryPoint = "fz_open_document_with_stream")]
		public static extern IntPtr OpenDocumentStream(IntPtr ctx, string magic, IntPtr stm);
		// 丢弃输入流的实例
		[DllImport(DLL, EntryPoint = "fz_close")]
		public static extern IntPtr CloseStream(IntPtr stm);
		// 关闭文档
		[DllImport(DLL, EntryPoint = "fz_close_document")]
		public static extern IntPtr CloseDocument(IntPtr doc);
		// 统计一篇文章的页数
		[DllImport(DLL, EntryPoint = "fz_count_pages")]
		public static extern int CountPages(IntPtr doc);
		//获得一页的尺寸
		[DllImport(DLL, EntryPoint = "fz_bound_page")]
		public static extern Rectangle BoundPage(IntPtr doc, IntPtr page);
		// 将Pixmap对象设为白色
		[DllImport(DLL, EntryPoint = "fz_clear_pixmap_with_value")]
		public static extern void ClearPixmap(IntPtr ctx, IntPtr pix, int byteValue);
		// 获得颜色空间设定
		[DllImport(DLL, EntryPoint = "fz_find_device_colorspace")]
		public static extern IntPtr FindDeviceColorSpace(IntPtr ctx, string colorspace);
		// 释放绘图设备
		[DllImport(DLL, EntryPoint = "fz_free_device")]
		public static extern void FreeDevice(IntPtr dev);
		// 释放页面实例（内存）
		[DllImport(DLL, EntryPoint = "fz_free_page")]
		public static extern void FreePage(IntPtr doc, IntPtr page);
		// 获取页面对象
		[DllImport(DLL, EntryPoint = "fz_load_page")]
		public static extern IntPtr LoadPage(IntPtr doc, int pageNumber);
		// 创建一个绘图设备
		[DllImport(DLL, EntryPoint = "fz_new_draw_device")]
		public static extern IntPtr NewDrawDevice(IntPtr ctx, IntPtr pix);
		// 创建Pixmap对象
		[DllImport(DLL, EntryPoint = "fz_new_pixmap")]
		public static extern IntPtr NewPixmap(IntPtr ctx, IntPtr colorspace, int width, int height);
		// 执行内部定义格式的指定的页对象绘制
		[DllImport(DLL, EntryPoint = "fz_run_page")]
		public static extern void RunPage(IntPtr doc, IntPtr page, IntPtr dev, Matrix transform, IntPtr cookie);
		// 从Context删除Pixmap实例
		[DllImport(DLL, EntryPoint = "fz_drop_pixmap")]
		public static extern void DropPixmap(IntPtr ctx, IntPtr pix);
		// 取得Pixmap实例中的颜色信息
		[DllImport(DLL, EntryPoint = "fz_pixmap_samples")]
		public static extern IntPtr GetSamples(IntPtr ctx, IntPtr pix);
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
