/*
 * Declares P/Invoke entry points into the native MuPDF library, all returning or taking raw IntPtr
 * handles with no managed wrapper around them. A context from NewContext is the first argument of
 * most calls, while the others take a document, page, device or stream handle. The usual path is
 * to open a file stream and then a document, count and load pages, measure them with BoundPage,
 * draw them through a draw device into a pixmap and read its pixels with GetSamples. Each handle
 * from a New, Open or Load call has a matching Free, Drop or Close call that releases it.
 * BoundPage returns a Rectangle by value, and NewPixmap and RunPage take a Matrix by value, so
 * those managed types must match the native struct layouts.
 */
using System;
using System.Runtime.InteropServices;

namespace MupdfSharp2
{
	/// <summary>
	/// 对外部方法的引用
	/// 加上有关联的结构和数据类型
	/// </summary>
    public class NativeMethodsV2
    {
        /// <summary>
        /// Every DllImport in this class names this library, so the DLL must be findable by the
        /// normal Windows search rules at the first call, and renaming it means changing only this
        /// constant.
        /// </summary>
        const string DLL = "libmupdf.dll";
		//创建一个新的Context，在这些函数之后基本所有的API调用方法的第一个参数都需要是一个Context实例
		//max_store 为分配给Context使用的缓存大小(0用于无限制的情况)
		[DllImport(DLL, EntryPoint = "fz_new_context_imp")]
		public static extern IntPtr NewContext(IntPtr alloc, IntPtr locks, uint max_store,string version="1.18.0");
		
		// 启用Context中文档处理
		[DllImport(DLL, EntryPoint = "fz_register_document_handlers")]
		public static extern IntPtr RegisterDoc(IntPtr ctx);
		// 释放Context实例的内存
		[DllImport(DLL, EntryPoint = "fz_free_context")]
		public static extern IntPtr FreeContext(IntPtr ctx);

		/// <summary>
		/// 打开一个流作为输入源
		/// filePath为文件名（文件必须存在）
		/// 返回值 为内部定义的fz_stream类型的指针
		/// </summary>
		[DllImport(DLL, EntryPoint = "fz_open_file_w", CharSet = CharSet.Unicode)]
		public static extern IntPtr OpenFile(IntPtr ctx, string fileName);

		/// <summary>
		/// 取得文档句柄使得文档可以访问
		/// magic 为文档的类型（例 ".pdf" 或是 "pdf"）或者(.cbz)一篇CBZ文章指定页面
		/// 返回值是fz_document， 为内部定义的类型代表一篇PDF或是CBZ文档，打开成功后就可以访问它的内容。
		/// </summary>
		[DllImport(DLL, EntryPoint = "fz_open_document")]
		public static extern IntPtr OpenDocument(IntPtr ctx,string magic);
		
		// 丢弃输入流的实例
		[DllImport(DLL, EntryPoint = "fz_close")]
		public static extern IntPtr CloseStream(IntPtr stm);
		// 关闭文档
		[DllImport(DLL, EntryPoint = "fz_close_document")]
		public static extern IntPtr CloseDocument(IntPtr doc);

		// 统计一篇文章的页数
		[DllImport(DLL, EntryPoint = "fz_count_pages")]
		public static extern int CountPages(IntPtr ctx, IntPtr doc);

		//获得一页的尺寸
		[DllImport(DLL,EntryPoint = "fz_bound_page")]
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
		public static extern IntPtr NewDrawDevice(IntPtr ctx,IntPtr pix);

		// 将页面转为内部定义的Pixmap对象
		[DllImport(DLL, EntryPoint = "fz_new_pixmap_from_page_number")]
		public static extern IntPtr NewPixmap(IntPtr ctx,IntPtr doc, int pageNumber, Matrix transform, IntPtr fz_colorspace, int alpha);
		// 调用对应PNG绘图库方法输出为png格式的文件
		[DllImport(DLL, EntryPoint = "fz_save_pixmap_as_png")]
		public static extern IntPtr SavePng(IntPtr ctx,IntPtr pix, String path);

		// 获得RGB颜色空间设备
		[DllImport(DLL, EntryPoint = "fz_device_rgb")]
		public static extern IntPtr NewDeviceRgb(IntPtr ctx);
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
}
