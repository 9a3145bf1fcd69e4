/*
 * Renders PDF pages to System.Drawing bitmaps through MuPDF calls in NativeMethods and saves them
 * as image files. Each public entry point creates a context, opens a file stream and then a
 * document, loads and measures pages, hands each one to a RenderPage overload, then frees the page
 * and closes the document, stream and context in that order. All three RenderPage overloads share
 * one pipeline. Each computes a pixel size and scale matrix, creates an RGB pixmap and clears it
 * to white, draws the page through a draw device, and copies the 4-byte samples into a 24bpp
 * bitmap as BGR. ConvertOnePageToImage hands large pages, and any exception, to the separate
 * Pdf2Image library instead.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MupdfSharp2
{
    public class PdfRender
    {
		/// <summary>
		/// Static and shared by every caller. The percent overload writes it, the fit-to-size
		/// overload writes it only when a size is given, and the dpi overload leaves it unchanged.
		/// </summary>
		private static float currentScale=1;
		/// <summary>
		/// Reports the scale of the most recent render that set it. For example, fitting an
		/// 842-wide page into an 800-wide box leaves about 0.95.
		/// </summary>
		public static float CurrentScale
		{
			get
			{
				return currentScale;
			}
		}

		// 分配给Context使用的默认缓存大小
		const uint FZ_STORE_DEFAULT = 256 << 20; // 256M
       
		// 渲染某一页
        public static unsafe Bitmap RenderPage(IntPtr context, IntPtr document, IntPtr page, Rectangle pageBound, float percent)
        {
			// Only the A and D entries are set below, so the transform scales the page
			// horizontally and vertically.
			Matrix transform = new Matrix();
			IntPtr pixmap = IntPtr.Zero;
			IntPtr drawDevice = IntPtr.Zero;
			
			int width = 600, height = 800;
			// A zero or negative percent falls back to 1, meaning one pixel per page unit.
			if (percent <= 0)
				percent = 1f;
			float scaleWidth = percent;
			float scaleHeight = percent;
			
			currentScale = percent;
			// The size is truncated. For example, a 595 x 842 page at 1.5 gives 892 x 1263 pixels.
			width = (int)(scaleWidth * (pageBound.Right - pageBound.Left));
			height = (int)(scaleHeight * (pageBound.Bottom - pageBound.Top));
			transform.A = scaleWidth;
			transform.D = scaleHeight;
			// The copy loop below assumes this pixmap holds 4 bytes per pixel, with rows packed at
			// exactly width * 4 bytes.
			pixmap = NativeMethods.NewPixmap(context, NativeMethods.FindDeviceColorSpace(context, "DeviceRGB"), width, height);
			// Filling with 0xff makes every area the page does not paint come out white.
			NativeMethods.ClearPixmap(context, pixmap, 0xff);
			drawDevice = NativeMethods.NewDrawDevice(context, pixmap);
			// The page is drawn with the scale matrix into the pixmap the device wraps. No cookie
			// is passed, so the call cannot be cancelled or tracked.
			NativeMethods.RunPage(document, page, drawDevice, transform, IntPtr.Zero);
			// 释放内存
			NativeMethods.FreeDevice(drawDevice);
			drawDevice = IntPtr.Zero;
			
			//创建位图
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			// A 24bpp bitmap row is padded to a multiple of 4 bytes, so the loop steps rows by
			// Stride, not width * 3. For example, width 892 gives 2676 bytes of pixels per row,
			// which is already a multiple of 4.
			BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
			byte* colorArray = (byte*) NativeMethods.GetSamples(context, pixmap);
			byte* bitmapPointer = (byte*) bitmapData.Scan0;
			for (int y = 0; y < height; y++)
			{
				byte* linePointer = bitmapPointer;
				byte* colorArrayPointer = colorArray;
				for (int x = 0; x < width; x++)
				{
					// GDI+ stores 24bpp pixels as blue, green, red in memory, so source byte 0
					// goes to offset 2 and byte 2 to offset 0.
					linePointer[2] = colorArrayPointer[0];
					linePointer[1] = colorArrayPointer[1];
					linePointer[0] = colorArrayPointer[2];
					linePointer += 3;
					// The fourth source byte of each pixel is skipped.
					colorArrayPointer += 4;
				}
				
				bitmapPointer += bitmapData.Stride;
				colorArray += width * 4;
			}
			
			
			// The pixmap is dropped only after the loop, because colorArray points into its
			// memory. The caller owns the returned bitmap and must dispose it.
			NativeMethods.DropPixmap(context, pixmap);
			bitmap.UnlockBits(bitmapData);
			return bitmap;
        }
		//渲染某一页
		public static unsafe Bitmap RenderPage(IntPtr context, IntPtr document, IntPtr page, Rectangle pageBound,SizeF bitmapSize)
		{
			Matrix transform = new Matrix();
			IntPtr pixmap = IntPtr.Zero;
			IntPtr drawDevice = IntPtr.Zero;
			
			int width = 600, height = 800;
			// An empty size renders one pixel per page unit and leaves currentScale unchanged.
			if(bitmapSize.IsEmpty)
			{
				width= (int)(pageBound.Right - pageBound.Left);
				height=(int)(pageBound.Bottom - pageBound.Top);
				transform.A = transform.D = 1f;
			}
			else
			{
				//计算放大比率
				float w=pageBound.Right - pageBound.Left;
				float h=pageBound.Bottom - pageBound.Top;
				// Fits the page into bitmapSize while keeping its aspect = w/h. Portrait pages
				// take the full height, and only the height bounds them. Wider or square pages
				// take the full height first, then shrink to the full width if that overflows.
				// Example: 842 x 595 into 800 x 600 gives 849 wide, which is cut to 800 x 565. A
				// 595 x 842 page into 800 x 600 gives 423 x 600.
				float aspect=w/h;
				float nw=0,nh=0;
				if(w<h)
				{
					nw=bitmapSize.Height*aspect;
					nh=bitmapSize.Height;
				}
				else
				{
					nw=bitmapSize.Height*aspect;
					nh=bitmapSize.Height;
					if(nw>bitmapSize.Width)
					{
						nw=bitmapSize.Width;
						nh=nw/aspect;
					}
				}
				// The two ratios come out equal apart from float rounding, because nw and nh keep
				// the page aspect. currentScale takes the horizontal one.
				float percentW=nw/w, percentH=nh/h;
				currentScale=percentW;
				// Truncation can lose up to one pixel. For example, 565.4 becomes 565.
				width=(int)nw;
				height=(int)nh;
				transform.A=percentW;
				transform.D=percentH;
			}
			// From here on, the pixmap, draw and BGR copy steps match the percent overload
			// exactly.
			pixmap = NativeMethods.NewPixmap(context, NativeMethods.FindDeviceColorSpace(context, "DeviceRGB"), width, height);
			NativeMethods.ClearPixmap(context, pixmap, 0xff);
			drawDevice = NativeMethods.NewDrawDevice(context, pixmap);
			NativeMethods.RunPage(document, page, drawDevice, transform, IntPtr.Zero);
			// 释放内存
			NativeMethods.FreeDevice(drawDevice);
			drawDevice = IntPtr.Zero;

			//创建位图
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
			byte* colorArray = (byte*) NativeMethods.GetSamples(context, pixmap);
			byte* bitmapPointer = (byte*) bitmapData.Scan0;
			for (int y = 0; y < height; y++)
			{
				byte* linePointer = bitmapPointer;
				byte* colorArrayPointer = colorArray;
				for (int x = 0; x < width; x++)
				{
					linePointer[2] = colorArrayPointer[0];
					linePointer[1] = colorArrayPointer[1];
					linePointer[0] = colorArrayPointer[2];
					linePointer += 3;
					colorArrayPointer += 4;
				}
				
				bitmapPointer += bitmapData.Stride;
				// The source pointer advances by the packed 4-byte row, and the destination by the
				// padded Stride.
				colorArray += width * 4;
			}
			
			
			// The pixmap is freed after the copy and before the bitmap is unlocked and returned to
			// the caller.
			NativeMethods.DropPixmap(context, pixmap);
			bitmap.UnlockBits(bitmapData);
			return bitmap;
		}

        /// <summary>
        /// Renders every page of a PDF into a folder named after the file and returns the PNG paths
        /// in page order.
        /// </summary>
        public static List<string> BeginRender(string fileName,SizeF size)
        {
            // File.Exists also returns false for a null or empty name, so those cases throw
            // FileNotFoundException too.
            if(!File.Exists(fileName))
            {
                throw new FileNotFoundException("指定的文件不存在");
            }
            string ext=Path.GetExtension(fileName);
            // The comparison is case-insensitive, so ".PDF" is accepted, but a file with no
            // extension is rejected.
            if(ext.ToLower()!=".pdf")
            {
                throw new Exception("该文件不是合法的pdf文件");
            }
			
			// A store of 256 << 20, which is 268,435,456 bytes, is handed to the context.
			IntPtr context = NativeMethods.NewContext(IntPtr.Zero, IntPtr.Zero, FZ_STORE_DEFAULT);
		
            IntPtr pdfStream = NativeMethods.OpenFile(context, fileName);
			IntPtr document = NativeMethods.OpenDocumentStream(context, ".pdf", pdfStream);
			
			// 获得页面总数
			int pageCount = NativeMethods.CountPages(document);
            
            // The capacity is preset to the page count, since exactly one path is added per page.
            List<String> outlist = new List<string>(pageCount);

            string fileNameWithoutExt=Path.GetFileNameWithoutExtension(fileName);
            string directory=Path.GetDirectoryName(fileName);
            // A relative name like "a.pdf" gives an empty directory, which skips this check and
            // makes the output folder "a" relative to the working directory.
            if(directory.Length>0 && !Directory.Exists(directory)) Directory.CreateDirectory(directory);
            // For example, C:\docs\report.pdf produces C:\docs\report\1.png, 2.png and so on.
            directory=Path.Combine(directory,fileNameWithoutExt);
            if(!Directory.Exists(directory)) Directory.CreateDirectory(directory);
			// 渲染每个页面
			for (int p = 0; p < pageCount; p++)
			{
                // The loop index is zero-based, while file names start at 1.
                string outputPicturePath = Path.Combine(directory,(p+1).ToString()+".png");
			    
				Console.WriteLine("Rendering page " + (p + 1));
				IntPtr page = NativeMethods.LoadPage(document, p);
				Rectangle pageBound = NativeMethods.BoundPage(document,page);
				// The size goes to the fit-to-size overload. SizeF.Empty renders at native size.
				using (Bitmap bitmap = RenderPage(context,document,page,pageBound,size))
				{
					Console.WriteLine("Saving picture: " + outputPicturePath);
                    // Save(string) picks the encoder from the bitmap's own format rather than from
                    // the ".png" extension.
                    bitmap.Save(outputPicturePath);
				}
                outlist.Add(outputPicturePath);
				// Each page is freed before the next one is loaded, so at most one page handle is
				// held at a time.
				NativeMethods.FreePage(document, page);
			}
			
			// 释放资源
			NativeMethods.CloseDocument(document);
            // Release runs in reverse of creation, with the document closed before its stream and
            // the context freed last.
            NativeMethods.CloseStream(pdfStream);
            NativeMethods.FreeContext(context);
	        Console.WriteLine("Program finished. Press any key to quit.");
            return outlist;
        }
        //选项值转换，使之适用于命令行
		private static string EncodeParameter(string parameter)
		{
			// Wraps the value in double quotes without touching its content. For example, C:\my
			// file.pdf becomes "C:\my file.pdf".
			return "\"" + parameter + "\"";
		}
        /*
        将pdf转换为图像文件(如png,jpg)
        inputPdffile       输入pdf文件
        outputImagefile    输出图像文件名字(如a.png or  a.jpg)
        pageno             转换位图的页数，从1开始
        */
        public static bool ConvertOnePageToImage(String inputPdffile, string outputImagefile,int pageno)
        {
			// All four handles start at zero, so the catch block can reach them whatever step
			// failed.
			IntPtr context =IntPtr.Zero;
            IntPtr pdfStream = IntPtr.Zero;
			IntPtr document = IntPtr.Zero;
            IntPtr page=IntPtr.Zero;
            try
            {
                // The caller's page number is 1-based. Here 1 becomes index 0.
                int nPageNo = pageno - 1;
                //检查是否渲染png
                string strFileExt = System.IO.Path.GetExtension(outputImagefile).ToLower();
                // Any extension containing "png" passes, while ".jpg" returns false before
                // anything native is created.
                if (strFileExt.IndexOf("png") < 0)
                {
                    //目前只支持png图片格式
                    return false;
                }

			    context = NativeMethods.NewContext(IntPtr.Zero, IntPtr.Zero, FZ_STORE_DEFAULT);
				
                pdfStream = NativeMethods.OpenFile(context, inputPdffile);
                document = NativeMethods.OpenDocumentStream(context, ".pdf", pdfStream);
			
			    // 获得页面总数
			    int pageCount = NativeMethods.CountPages(document);
                //检查输出页数是否超过了总页数
                if (nPageNo >= pageCount || nPageNo < 0)
                {
                    // Out-of-range pages are released and rejected. For example, pageno 0 gives
                    // -1, and pageno 5 on a 4-page file gives index 4; both return false.
                    NativeMethods.CloseDocument(document);
                    NativeMethods.CloseStream(pdfStream);
                    NativeMethods.FreeContext(context);
                    return false;
                }

			    page = NativeMethods.LoadPage(document, nPageNo);
			    Rectangle pageBound = NativeMethods.BoundPage(document,page);
                
                //页面过大时改用Pdf2Image转换
                if (pageBound.Bottom > 3058 ||pageBound.Left >3058 || 
                    pageBound.Right>3058 || pageBound.Top > 3058)
                {
                    // Pages with any bound coordinate above 3058 are handed to Pdf2Image after
                    // every MuPDF handle is released.
                    NativeMethods.FreePage(document, page);
                    NativeMethods.CloseDocument(document);
                    NativeMethods.CloseStream(pdfStream);
                    NativeMethods.FreeContext(context);
                    // The handles are zeroed so that, if Pdf2Image throws, the catch block does
                    // not release them a second time.
                    page = document = pdfStream = context = IntPtr.Zero;
                    // Paths go across as UTF-8 bytes, with a zero-based page, zoom 100 and
                    // rotation 0. The method returns true whatever Pdf2Image returns.
                    Pdf2ImageNativeMethods.Pdf2Image(Encoding.UTF8.GetBytes(inputPdffile),Encoding.UTF8.GetBytes(outputImagefile),pageno-1, 100, 0);
                    return true;
                }
                else if (pageBound.Bottom > 1000 || pageBound.Left > 1000 ||
                    pageBound.Right > 1000 || pageBound.Top > 1000)
                {
                    // This branch does the same as the one above, so in effect any coordinate
                    // above 1000 goes to Pdf2Image. An A4 page of 595 x 842 stays with MuPDF,
                    // while a page 1224 wide does not.
                    NativeMethods.FreePage(document, page);
                    NativeMethods.CloseDocument(document);
                    NativeMethods.CloseStream(pdfStream);
                    NativeMethods.FreeContext(context);
                    page = document = pdfStream = context = IntPtr.Zero;
                    Pdf2ImageNativeMethods.Pdf2Image(Encoding.UTF8.GetBytes(inputPdffile), Encoding.UTF8.GetBytes(outputImagefile), pageno - 1, 100, 0);
                    return true;
                }
                //输出固定大小
                using (Bitmap bitmap = RenderPage(context, document, page, pageBound, 300,300))
                {
                    // At 300 dpi, a 595 x 842 page becomes 2479 x 3508 pixels.
                    bitmap.Save(Path.GetFullPath(outputImagefile));
                }
                // This is the normal exit: the native objects are released in reverse order of
                // creation and the method returns true.
                NativeMethods.FreePage(document, page);
                NativeMethods.CloseDocument(document);
                NativeMethods.CloseStream(pdfStream);
                NativeMethods.FreeContext(context);
                return true;
            }
            catch
            {
                // Any exception, for example from loading, rendering or saving, lands here. The
                // handles are released and the page is retried through Pdf2Image, and the method
                // still reports true.
                NativeMethods.FreePage(document, page);
                NativeMethods.CloseDocument(document);
                NativeMethods.CloseStream(pdfStream);
                NativeMethods.FreeContext(context);
                Pdf2ImageNativeMethods.Pdf2Image(Encoding.UTF8.GetBytes(inputPdffile), Encoding.UTF8.GetBytes(outputImagefile), pageno - 1, 100, 0);
                return true;
            }
        }
        /*
        每一页转换为一个图片
        */
        public static bool ConvertAllPageToMultPng(String inputPdffile,String outputImagedir,string imagefilenameprefix)
        {
            
            // Renders every page at 300 dpi with no size check and no fallback, and returns true
            // unless an exception escapes.
            IntPtr context = NativeMethods.NewContext(IntPtr.Zero, IntPtr.Zero, FZ_STORE_DEFAULT);
			
            IntPtr pdfStream = NativeMethods.OpenFile(context, inputPdffile);
			// The document type is given as "pdf" without the dot, unlike the ".pdf" used
			// elsewhere in this class.
			IntPtr document = NativeMethods.OpenDocumentStream(context, "pdf", pdfStream);
			
			// 获得页面总数
			int pageCount = NativeMethods.CountPages(document);
			for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
			{
				IntPtr page = NativeMethods.LoadPage(document, pageIndex);
				Rectangle pageBound = NativeMethods.BoundPage(document,page);
                //输出固定大小
				using (Bitmap bitmap = RenderPage(context, document, page, pageBound, 300,300))
				{
                    // For example, directory "out" with prefix "p" writes out\p1.png, out\p2.png
                    // and so on. The directory is not created here.
                    bitmap.Save(Path.GetFullPath(outputImagedir + "\\" + imagefilenameprefix + (pageIndex+1).ToString()+".png"));
				}
				// The page is released before the next iteration loads another one.
				NativeMethods.FreePage(document, page);
			}
			NativeMethods.CloseDocument(document);
            // The stream is closed after the document that reads from it, and the context is freed
            // last.
            NativeMethods.CloseStream(pdfStream);
            NativeMethods.FreeContext(context);
            return true;
        }

		//渲染某一页
		private static unsafe Bitmap RenderPage(IntPtr context, IntPtr document, IntPtr page, Rectangle pageBound, float dpix,float dpiy)
		{
			Matrix transform = new Matrix();
			IntPtr pixmap = IntPtr.Zero;
			IntPtr drawDevice = IntPtr.Zero;

			//根据fitz(1.0)判断
			int width = (int) (dpix / 72f * (pageBound.Right - pageBound.Left) + 0.5f);
			// Page units are 1/72 inch, so pixels equal dpi / 72 times the page size, rounded to
			// nearest by adding 0.5.
			int height = (int) (dpiy / 72f * (pageBound.Bottom - pageBound.Top) + 0.5f);
            // The same dpi / 72 factors scale the drawing, so the page fills the pixmap sized
            // above.
            transform.A = dpix / 72f;
            transform.D = dpiy / 72f;
			
            // From here the pixmap, draw and BGR copy steps match the other overloads.
            pixmap = NativeMethods.NewPixmap(context, NativeMethods.FindDeviceColorSpace(context, "DeviceRGB"), width, height);
			NativeMethods.ClearPixmap(context, pixmap, 0xff);
			drawDevice = NativeMethods.NewDrawDevice(context, pixmap);
			NativeMethods.RunPage(document, page, drawDevice, transform, IntPtr.Zero);
			
            // 释放内存
			NativeMethods.FreeDevice(drawDevice);
			drawDevice = IntPtr.Zero;
			
			//创建位图
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, bitmap.PixelFormat);
			byte* colorArray = (byte*)NativeMethods.GetSamples(context, pixmap);
			byte* bitmapPointer = (byte*)bitmapData.Scan0;
			for (int y = 0; y < height; y++)
			{
				byte* linePointer = bitmapPointer;
				byte* colorArrayPointer = colorArray;
				for (int x = 0; x < width; x++)
				{
					linePointer[2] = colorArrayPointer[0];
					linePointer[1] = colorArrayPointer[1];
					linePointer[0] = colorArrayPointer[2];
					linePointer += 3;
					colorArrayPointer += 4;
				}
				
				bitmapPointer += bitmapData.Stride;
				colorArray += width * 4;
			}

			// The pixmap is dropped once its samples have been copied into the bitmap.
			NativeMethods.DropPixmap(context, pixmap);
			bitmap.UnlockBits(bitmapData);

            //设置分辨率
            bitmap.SetResolution(dpix,dpiy);
			// The returned bitmap carries dpix and dpiy as its resolution, and the caller must
			// dispose it.
			return bitmap;
		}
    }
}
