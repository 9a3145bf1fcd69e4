/*
 * Renders PDF pages to PNG images through native MuPDF calls, both on demand and through a
 * background page cache. The static converters, and GetPageImageFile after OpenNewFile, open a
 * document, load a page, rasterize it at 300 dpi through RenderPage and save the bitmap.
 * StartRenderCache starts RenderManagerThread, which polls flags that the public methods set,
 * renders at most one page per 100 ms pass around _PriorPageNo, and stores each result both as a
 * PNG under the cache directory and as an entry in m_ltRenderQueue. GetPageImageFromRenderCache
 * and GetPageImagePathFromRenderCache poll those results. The flag-setting methods sleep one
 * second so the render thread can notice the change; list changes are guarded by _syncObj.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PdfSigner;
 
namespace MupdfSharp
{
    /// <summary>
    /// Holds two sets of native handles: _CurFileInfo for direct exports on the caller's thread,
    /// and a separate context owned by the cache thread. Both are steered by the shared
    /// _CurPdfFilePath.
    /// </summary>
    public  class Mupdf
    {

        /// <summary>
        /// Rendered cache pages, one entry per page number, each with its page number, render state
        /// and decoded image. The render thread adds and removes entries under _syncObj, and
        /// entries are only added once rendering has finished.
        /// </summary>
        private List<MupdfFileInfo> m_ltRenderQueue = new List<MupdfFileInfo>();
         /// <summary>
         /// Static, so every Mupdf instance shares this one lock.
         /// </summary>
         private static object _syncObj= new object();
         /// <summary>
         /// Read by the cache thread each pass and compared with its open file name. Any change
         /// made here, even through OpenNewFile, makes the thread switch files and discard its
         /// cache.
         /// </summary>
         private string _CurPdfFilePath = "";
        /// <summary>
        /// Handles used only by OpenNewFile, GetPageImageFile and ClosePdfFile; the cache thread
        /// never touches them.
        /// </summary>
        private MupdfFileInfo _CurFileInfo = new MupdfFileInfo();
        /// <summary>
        /// Centre page of the cache window. Values below 1 are scanned from page 1. It is written
        /// by the render thread from _UpdatePageNo and by the GetPageImage* methods while they
        /// wait.
        /// </summary>
        private int _PriorPageNo = 0;
        private bool _IsNewFile = false;
        private bool _CloseRenderManager = false;
       /// <summary>
       /// Zero means no request pending, so page 0 cannot be requested; any non-zero value also
       /// interrupts the current scan.
       /// </summary>
       private int _UpdatePageNo = 0;
       private bool _ClearCache = false;
       private bool _CloseCacheFile = false;
       private bool _EnableCacheRender = false;
       /// <summary>
       /// Window half-width: with centre 3 and 20 pages the window is pages 1 to 8 (3-5 is not
       /// above 0, so it starts at 1).
       /// </summary>
       private const int NEAR_PAGE_RANGE = 5;// 页码接近范围
       /// <summary>
       /// Recreated empty by ResetCachePath; each page is written here as &lt;pageno&gt;.png.
       /// </summary>
       private static string RENDER_CACHE_PATH = Application.StartupPath + "\\rcache";
       private static string RENDER_CACHE_LOG_PATH = Application.StartupPath + "\\rclog";
   
 
 
       /// <summary>
       /// 当前pdf文件的路径
       /// </summary>
       public string CurPdfFilePath
       {
           get { return _CurPdfFilePath; }
           set { _CurPdfFilePath=value; }
       }
       /// <summary>
       /// 启用缓存渲染
       /// </summary>
       public bool EnableCacheRender
       {
           get { return _EnableCacheRender; }
           // Disabling makes the render thread close its document on every pass but keeps the list
           // and the PNG files. Re-enabling reopens the same file through the doc == IntPtr.Zero
           // branch of RenderManagerThread.
           set 
           {
               // 防止重复设置
               if(_EnableCacheRender==value)return;
               _EnableCacheRender = value;
               // 给渲染线程时间反应
               Thread.Sleep(1000);
           }
       }
       /// <summary>
       /// 关闭缓存管理线程
       /// </summary>
       public void CloseRenderCache()
       {
           // The flag is never cleared in the shown code, so a thread started later by
           // StartRenderCache leaves its loop on its first pass.
           _CloseRenderManager = true;// 关闭缓存渲染后自动关闭缓存文件
           Thread.Sleep(1000);// 给渲染线程时间反应       
       }
       /// <summary>
       /// 返回页码对应的图片路径，如果还在渲染中等待
       /// </summary>
       /// <param name="p_iPageNo"></param>
       /// <returns></returns>
       public string GetPageImagePathFromRenderCache(int p_iPageNo)
       {
           // Same name pattern RenderThread saves to, so the path exists once that page has been
           // rendered for the current file.
           string strImagePath = RENDER_CACHE_PATH + "\\" + p_iPageNo.ToString() + ".png";            
           Program.WriteLogFile("get image file from cache:" + strImagePath, Program.LogLevel.SimpleLog);
           // 50 tries at 200 ms each give about 10 seconds before an empty string is returned.
           int iWaiting = 50;
          while (!File.Exists(strImagePath))
          {
              Thread.Sleep(200);
              // Re-centres the render thread's window on the requested page, so a page outside the
              // current window starts being rendered.
              _PriorPageNo=p_iPageNo;// 更新缓存后再刷新一下，防止意外
              Program.WriteLogFile("get image file from cache,waiting:" + iWaiting.ToString(), Program.LogLevel.SimpleLog);
              iWaiting--;
              if (iWaiting == 0) 
             {
                 strImagePath = "";
                 break;
             }
          }
           return strImagePath;
       }
       /// <summary>
       /// 返回页码对应的图片，如果还在渲染中等待
       /// </summary>
       /// <param name="p_iPageNo"></param>
       /// <returns></returns>
       public Image GetPageImageFromRenderCache(int p_iPageNo)
       {         
           // Polls like GetPageImagePathFromRenderCache, but reads the in-memory list rather than
           // the file system; it gives up after about 10 seconds and returns null.
           Program.WriteLogFile("get image from cache:" + p_iPageNo.ToString(), Program.LogLevel.SimpleLog);

           int iWaiting = 50;
           while (true)
           {
               lock (_syncObj)
               {
                   // RenderThread finishes before its entry is added, so a found entry is normally
                   // RenderOk or RenderFailed. A failed page keeps this loop waiting until the
                   // render thread retries it.
                   MupdfFileInfo rpi = m_ltRenderQueue.Find(delegate(MupdfFileInfo item)
                   {
                       if (item.pageno == p_iPageNo)
                           return true;
                       else
                        return false;
                   });
                   if (rpi != null)
                   {
                       // a copy, taken under the lock: the render thread disposes the cached image when it drops it
                       if (rpi.renderflag == RenderPageState.RenderOk)
                           return (Image)rpi.png.Clone();
                   }
               }
               Thread.Sleep(200);
               _PriorPageNo = p_iPageNo;// 更新缓存后再刷新一下，防止意外
               iWaiting--;
               if (iWaiting == 0)
               {                  
                   return null;
               }
           }
       }        
       /// <summary>
       /// 更新缓存
       /// </summary>
       /// <param name="p_iPageNo"></param>
       public void UpdateRenderCache(int p_iPageNo)
       {
           // On its next pass the render thread moves _PriorPageNo to this page, resets this field
           // to 0 and drops the page's list entry so it is rendered again. Until then, the
           // non-zero value stops any scan in progress.
           _UpdatePageNo = p_iPageNo;
       }
       /// <summary>
       /// 清除渲染缓存
       /// </summary>
       public void ClearCache()
       {
           // The thread disposes every cached image, empties the list and directory, and resets
           // the flag. It keeps the document open and goes on rendering in the same pass.
           _ClearCache = true;
           // 给渲染线程时间反应
            Thread.Sleep(1000);
       }
       /// <summary>
       /// 关闭当前缓存文件
       /// </summary>
       public void CloseCacheFile()
       {
           // The thread closes the document, empties the list and directory, and replaces
           // _CurPdfFilePath with a fixed name. If no file of that name exists, OpenByFileInfo
           // fails every pass and nothing renders until PutFileToRenderCache gives another path.
           _CloseCacheFile = true;
           // 给渲染线程时间反应
           Thread.Sleep(1000);
       }
       /// <summary>
       /// 打开新文件
       /// </summary>
       /// <param name="p_strFilePath"></param>
       /// <returns></returns>
       public  bool OpenNewFile(string p_strFilePath)
       {
          // Also changes the path the cache thread renders, because both share this field. The
          // handles below are not checked, and the method returns true whether or not the open
          // worked.
          _CurPdfFilePath =p_strFilePath;
              // 每次open&close打开关闭密码验证
          System.Configuration.Configuration cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
          // The "Password" key must already exist in appSettings; the indexer gives null for a
          // missing key, and .Value then throws.
          cfg.AppSettings.Settings["Password"].Value = "";
          cfg.Save();

           // Closes the previous document and stream and frees its context first, so each call
           // holds exactly one context.
           ClosePdfFile();

           _CurFileInfo.ctx=Mupdf.NativeMethods.NewContext();
           _CurFileInfo.stm = Mupdf.NativeMethods.OpenFile(_CurFileInfo.ctx, _CurPdfFilePath);
           _CurFileInfo.doc = Mupdf.NativeMethods.OpenDocumentStream(_CurFileInfo.ctx, _CurFileInfo.stm);
           // Stored but not used to check page numbers in GetPageImageFile.
           _CurFileInfo.total = Mupdf.NativeMethods.CountPages(_CurFileInfo.doc);
           return true;
       }
       /// <summary>
       /// 转换其中的单页为指定的图片文件
       /// </summary>
       /// <param name="inputPdffile"></param>
       /// <param name="outputImagefile"></param>
       /// <param name="pageno"></param>
       /// <returns></returns>
       public  bool ConvertOnePageToImageEx(string inputPdffile, string outputImagefile, int pageno)
       {
           // 当当前文件不一致时,重新打开文件            
           if (_CurPdfFilePath != inputPdffile) 
           {
               // A matching path reuses whatever is in _CurFileInfo. Since PutFileToRenderCache
               // also writes _CurPdfFilePath, a match does not prove a document is open;
               // GetPageImageFile then returns false.
               OpenNewFile(inputPdffile);
           }
           return GetPageImageFile(pageno, outputImagefile);
           
       }
         /// <summary>
         /// 转换单页为指定的图片文件
         /// </summary>
         /// <param name="p_iPageNo"></param>
         /// <param name="p_strImageFile"></param>
         /// <returns></returns>
       public  bool GetPageImageFile(int p_iPageNo,string p_strImageFile)
       {
           // False when no document is open, for example before any OpenNewFile call or after
           // ClosePdfFile.
           if (_CurFileInfo.doc == IntPtr.Zero)             
               return false;

           _CurFileInfo.renderflag = RenderPageState.Rendering;
           _CurFileInfo.pageno = p_iPageNo;

           // Page numbers are 1-based and LoadPage takes a 0-based index, so page 1 loads index 0;
           // no range check is made here.
           int n = _CurFileInfo.pageno - 1;
           
           Program.WriteLogFile("Rendering page " + _CurFileInfo.pageno.ToString(), Program.LogLevel.SimpleLog);
           IntPtr page = Mupdf.NativeMethods.LoadPage(_CurFileInfo.doc, n);
           // 用CropBox剪裁
           Rectangle pageBound = new Rectangle();
           Mupdf.NativeMethods.BoundPage(_CurFileInfo.doc, page, ref pageBound);

           {
               // The bitmap is disposed as soon as the file is saved.
               using (Bitmap image = RenderPage(_CurFileInfo.ctx, _CurFileInfo.doc, page, pageBound, 300, 300))
               {
                   Program.WriteLogFile("Saving picture: tmp" + p_strImageFile, Program.LogLevel.SimpleLog);
                 image.Save(p_strImageFile);
               }
           }
           // An exception from rendering or saving propagates before this line, leaving the page
           // loaded and renderflag at Rendering.
           Mupdf.NativeMethods.FreePage(_CurFileInfo.doc, page);

           _CurFileInfo.renderflag = RenderPageState.RenderOk;
           Program.WriteLogFile("Finished", Program.LogLevel.SimpleLog);
           return true;
       }
       /// <summary>
       /// 关闭当前打开的pdf文件
       /// </summary>
       /// <returns></returns>
       public bool ClosePdfFile()
       {           
           // CloseFile releases only the document and stream, so the context is freed separately
           // here and zeroed so a second call is harmless.
           CloseFile(_CurFileInfo);
           if (_CurFileInfo.ctx != IntPtr.Zero)
           {
               Mupdf.NativeMethods.FreeContext(_CurFileInfo.ctx);
               _CurFileInfo.ctx = IntPtr.Zero;
           }
           return true;
       }
       /// <summary>
       /// 放文件到渲染缓存
       /// </summary>
       /// <param name="p_strFilePath"></param>
       public void PutFileToRenderCache(string p_strFilePath)
       {
           // 同一文件不重复转换
           if (_CurPdfFilePath != p_strFilePath)
           {
               // The same path sent again does nothing; use ClearCache or UpdateRenderCache to
               // re-render pages of the current file.
               _CurPdfFilePath = p_strFilePath;
               _IsNewFile = true;
               //等待渲染线程反应要不然不更新
               Thread.Sleep(1000);
           }
       }
       /// <summary>
       /// 启动渲染缓存管理线程
       /// </summary>
       public void StartRenderCache()
       {
           // A new Thread is a foreground thread by default, so it keeps the process alive until
           // CloseRenderCache makes its loop end.
           Thread thr = new Thread(new ThreadStart(RenderManagerThread));           
           thr.Priority = ThreadPriority.Lowest;
           thr.Start();            
       }
       /// <summary>
       /// 用指定文件开始渲染
       /// </summary>
       /// <param name="mfi"></param>
       /// <returns></returns>
       private bool OpenByFileInfo(MupdfFileInfo mfi)
       {
           // Each failure returns false and leaves the handles opened so far in mfi. The caller
           // retries on the next 100 ms pass, so a missing or unreadable file is retried for as
           // long as its path stays current.
           if (!File.Exists(mfi.filename))
               return false;
           // Frees the previous document and stream but keeps the context, so one context serves
           // every file the cache thread opens.
           if (mfi.doc!=IntPtr.Zero || mfi.stm!=IntPtr.Zero)
               CloseFile(mfi);
            if (mfi.ctx == IntPtr.Zero)
            {
                mfi.ctx = Mupdf.NativeMethods.NewContext();
                if(mfi.ctx==IntPtr.Zero)
                    return false;            
            }
            mfi.stm = Mupdf.NativeMethods.OpenFile(mfi.ctx, mfi.filename);
            if (mfi.stm == IntPtr.Zero)
                return false;            
            mfi.doc = Mupdf.NativeMethods.OpenDocumentStream(mfi.ctx, mfi.stm);
            if (mfi.doc==IntPtr.Zero)
                return false;
            mfi.total = Mupdf.NativeMethods.CountPages(mfi.doc);
            // A document with zero pages counts as a failure.
            if(mfi.total ==0)
                return false;
           return true;
       }  
       /// <summary>
       /// Deletes the directory with all cached PNGs and recreates it empty. Directory.Delete
       /// throws if one of the files is still open.
       /// </summary>
       private void ResetCachePath()
       {          
           if (Directory.Exists(RENDER_CACHE_PATH))
               Directory.Delete(RENDER_CACHE_PATH, true);
           Directory.CreateDirectory(RENDER_CACHE_PATH);
       }
       /// <summary>
       /// 检查是否中断当前渲染
       /// </summary>
       /// <returns></returns>
       private bool RenderInterrupt()
       {
           // The last two values are logged already negated and compared, so
           // "_EnableCacheRender=True" in the log means caching is disabled.
           Program.WriteLogFile(String.Format("_CloseCacheFile={0}, _ClearCache={1}, _CloseRenderManager={2}, _EnableCacheRender={3} , _UpdatePageNo={4}",
               _CloseCacheFile, _ClearCache, _CloseRenderManager, !_EnableCacheRender, _UpdatePageNo != 0), Program.LogLevel.SimpleLog);
           // Checked before each candidate page, so a new request stops the scan without waiting
           // for the window to be searched.
           return (_CloseCacheFile ||
                    _ClearCache || _CloseRenderManager ||
                    !_EnableCacheRender ||
                    _UpdatePageNo != 0);
       }
       /// <summary>
       /// 清除渲染缓存列表
       /// </summary>
       /// <param name="lt"></param>
       private void ClearRenderCacheList(List<MupdfFileInfo> lt)
       {
           // Disposal happens under the same lock GetPageImageFromRenderCache holds while cloning,
           // so a clone never reads an image being disposed.
           Program.WriteLogFile("ClearRenderCacheList", Program.LogLevel.SimpleLog);
           lock (_syncObj)
           {
               foreach (MupdfFileInfo f in lt)
               {
                  if( f.png!=null)
                       f.png.Dispose();
               }
               lt.Clear();
           }
       }
       private void RemoveFromRenderCacheList(List<MupdfFileInfo> lt, MupdfFileInfo mfi)
       {
           // Removes one entry and disposes its image under the shared lock. The page's PNG on
           // disk stays until the page is rendered again and overwrites it.
           Program.WriteLogFile("pageno="+mfi.pageno.ToString(), Program.LogLevel.SimpleLog);
           
           lock (_syncObj)
           {
               lt.Remove(mfi);
               if (mfi.png != null)
                   mfi.png.Dispose();
           }
       }
       /// <summary>
       /// 渲染管理线程
       /// </summary>
       private void RenderManagerThread()
       {
           Program.WriteLogFile("Start..... ", Program.LogLevel.SimpleLog);
           // The thread's own file state and context. Every page request is a CopyNew of it, whose
           // ctx and doc RenderThread uses.
           MupdfFileInfo rendermfi = new MupdfFileInfo();
           rendermfi.ctx = Mupdf.NativeMethods.NewContext();

           ResetCachePath();
           // 开始线程内的全局初始化
           // 以当前页码为起始向两边扩散
           int offset = -1;

           #region 线程循环开始           
           while (true)
           {
               Application.DoEvents();
               // Each pass renders at most one page, then waits 100 ms before the next pass.
               Thread.Sleep(100);

                #region 线程终止条件               
               // The requests are checked in this order, so in one pass a close beats clear and
               // disable. This branch leaves the loop, and the context is freed after it.
               if (_CloseRenderManager)
               {
                   Program.WriteLogFile("CloseRenderManager..... ", Program.LogLevel.SimpleLog);
                   // 清除当前渲染文件和队列
                   CloseFile(rendermfi);                        
                   ClearRenderCacheList(m_ltRenderQueue);
                   // 清空缓存
                   ResetCachePath();
                   // 结束线程
                   break;
               }
               // 关闭文件
               if (_CloseCacheFile)
               {
                   Program.WriteLogFile("_CloseCacheFile..... ", Program.LogLevel.SimpleLog);
                   // 清除当前渲染文件和队列
                   CloseFile(rendermfi);
                   _CurPdfFilePath = "noexistscache.pdf";
                   ClearRenderCacheList(m_ltRenderQueue);
                   // 清空缓存
                   ResetCachePath();
                   _CloseCacheFile = false;
                   // Skips rendering for this pass; the following pass sees the new path and goes
                   // through the new-file branch.
                   continue;
               }
               // 清除渲染缓存               
               if (_ClearCache)
               {
                   Program.WriteLogFile("ClearCache..... ", Program.LogLevel.SimpleLog);
                   // No continue here, so rendering restarts in this same pass from the current
                   // centre page.
                   ClearRenderCacheList(m_ltRenderQueue);
                   // 清空缓存列表
                   ResetCachePath();                
                   _ClearCache = false;                  
               }
                // 关闭缓存渲染
               if (!_EnableCacheRender)
                 {
                    Program.WriteLogFile("DisableCache..... ", Program.LogLevel.SimpleLog);
                    // 清除当前渲染文件
                    CloseFile(rendermfi);
                    continue;
                 }
               #endregion 线程终止条件
               // 加入新文件清空渲染缓存队列                               
               if (_CurPdfFilePath != rendermfi.filename)
               {
                   Program.WriteLogFile("opennewfile：" + _CurPdfFilePath, Program.LogLevel.SimpleLog);
                   // Recorded before the open is tried, so if the open fails, later passes go to
                   // the doc == IntPtr.Zero branch and retry the same path.
                   rendermfi.filename = _CurPdfFilePath;
                   // 开始渲染
                   ResetCachePath();
                   ClearRenderCacheList(m_ltRenderQueue);
                   if (!OpenByFileInfo(rendermfi))
                   {
                       continue;
                   }                        
                   _IsNewFile = false;
               }
               else if (rendermfi.doc == IntPtr.Zero)
               {
                   Program.WriteLogFile("enablecache..... ", Program.LogLevel.SimpleLog);
                   if (!OpenByFileInfo(rendermfi))
                   {
                       continue;
                   }
                   _IsNewFile = false;
               }
               // 处理界面更新页&修改页
               if (_UpdatePageNo != 0)
               {
                   Program.WriteLogFile("_UpdatePageNo..... ", Program.LogLevel.SimpleLog);
                   // An UpdateRenderCache request both re-centres the window and forces that page
                   // to be rendered again.
                   _PriorPageNo = _UpdatePageNo;
                   _UpdatePageNo = 0;
                   MupdfFileInfo rpi = m_ltRenderQueue.Find(delegate(MupdfFileInfo item)
                   {
                       if (item.pageno == _PriorPageNo)
                           return true;
                       else
                           return false;
                   });
                   if (rpi != null)
                   {
                       RemoveFromRenderCacheList(m_ltRenderQueue, rpi);
                   }                    
               }               
               // Alternates the scan direction; see the initial value of offset.
               offset *= -1;              
               // 处理当前页码
               int iIndex = _PriorPageNo< 1 ? 1 : _PriorPageNo;             
             // 如果缓存完整,等待
               if (m_ltRenderQueue.Count == rendermfi.total)            
                   continue;              
               // 渲染近邻的页码范围大小
               int idx1 = _PriorPageNo - NEAR_PAGE_RANGE > 0 ? _PriorPageNo - NEAR_PAGE_RANGE : 1;
               int idx2 = _PriorPageNo + NEAR_PAGE_RANGE > rendermfi.total ? rendermfi.total : _PriorPageNo + NEAR_PAGE_RANGE;

               // 检查当前页码缓存情况,启动渲染
               // 0.找到未渲染页码;1.或渲染出错页码;2.没有渲染页码;3.剩余所有未渲染页码
               // At most one page is rendered per outer pass (see the break after rendering), so
               // the flags and the centre page are checked again between pages.
               while ((iIndex >= idx1 )&& (iIndex <=idx2))
               {                   
                   Program.WriteLogFile("render pageno=" + iIndex.ToString(), Program.LogLevel.SimpleLog);

                   Application.DoEvents();             
                   // 更新当前页码，直接刷新
                   if (RenderInterrupt())
                   {
                       Program.WriteLogFile("Interrupt", Program.LogLevel.SimpleLog);
                       break;				
                    }
                   // 找到当前渲染缓存的此页
                   MupdfFileInfo rpicur = m_ltRenderQueue.Find(delegate(MupdfFileInfo rpi)
                   {
                       if (rpi.pageno == iIndex)
                           return true;
                       else
                           return false;
                   });
                   MupdfFileInfo rpistart = null;
                   // 情况0. 如果没有找到,
                   if (rpicur == null)
                   {
                       Program.WriteLogFile("还没有渲染，pageno=" + iIndex.ToString(), Program.LogLevel.SimpleLog);
                       // An unrendered page gets a fresh request copied from the open file's
                       // state.
                       rpistart = rendermfi.CopyNew();                      
                   }
                   // 找到
                   if (rpicur != null)
                   {
                       // 情况1. 如果发现此页渲染失败
                       if (rpicur.renderflag == RenderPageState.RenderFailed)
                       {
                           Program.WriteLogFile("渲染失败，pageno=" + iIndex.ToString(), Program.LogLevel.SimpleLog);
                            RemoveFromRenderCacheList(m_ltRenderQueue, rpicur);
                           rpistart = rendermfi.CopyNew();               
                          
                       }
                   }
                   // 开始渲染
                   if (rpistart != null)
                   {
                       rpistart.pageno = iIndex;
                       Program.WriteLogFile("启动渲染线程，pageno=" + iIndex.ToString(), Program.LogLevel.SimpleLog);
                       // Despite its name, RenderThread runs synchronously on this thread. The
                       // entry is added only after it returns, so readers never see a half-built
                       // image.
                       RenderThread(rpistart);
                       lock (_syncObj)
                           m_ltRenderQueue.Add(rpistart);                       
                       Application.DoEvents();
                       // One page per pass, so flags and the centre page are re-read between
                       // pages.
                       break;
                   }
                   // 继续寻找其他页码开始渲染
                	iIndex+= offset;
               }//end 寻找开始                              
           }//end 线程循环end           
           #endregion           
           // 结束线程                     
           if (rendermfi.ctx != IntPtr.Zero)
               Mupdf.NativeMethods.FreeContext(rendermfi.ctx);
           // 清空缓存
           ResetCachePath();
           Program.WriteLogFile("Finished..... ", Program.LogLevel.SimpleLog);
       }
       /// <summary>
       /// 关闭渲染文件（全局）
       /// </summary>
       /// <param name="mfi"></param>
       private void CloseFile(MupdfFileInfo mfi)
       {
           // 清除当前渲染文件和队列
           if (mfi.doc != IntPtr.Zero)
           {
               Mupdf.NativeMethods.CloseDocument(mfi.doc);
               mfi.doc = IntPtr.Zero;
           }
           if (mfi.stm != IntPtr.Zero)
           {
               Mupdf.NativeMethods.CloseStream(mfi.stm);
               mfi.stm = IntPtr.Zero;
           }
       }
       /// <summary>
       /// 线程渲染函数用 p_pagerenderrequest  执行请求
       /// </summary>
       /// <param name="p_renderrequest"></param>
       private void RenderThread(Object p_renderrequest)
       {
           try
           {
               MupdfFileInfo rendreq = (MupdfFileInfo)p_renderrequest;
               // Converts the 1-based page number to MuPDF's 0-based index.
               int n = rendreq.pageno - 1;
               rendreq.renderflag = RenderPageState.Rendering;
               Program.WriteLogFile("Rendering cache page " + rendreq.pageno.ToString(), Program.LogLevel.SimpleLog);
               IntPtr page = Mupdf.NativeMethods.LoadPage(rendreq.doc, n);
               // 用CropBox剪裁
               Rectangle pageBound = new Rectangle();
               Mupdf.NativeMethods.BoundPage(rendreq.doc, page, ref pageBound);
               string strImageTempFile = RENDER_CACHE_PATH +"\\"+rendreq.pageno.ToString() +".png";
                   // The bitmap stays with the list entry, which disposes it on removal;
                   // GetPageImageFromRenderCache hands out clones of it.
                   rendreq.png = RenderPage(rendreq.ctx, rendreq.doc, page, pageBound, 300, 300);
                   rendreq.png.Save(Path.GetFullPath(strImageTempFile));
                   Mupdf.NativeMethods.FreePage(rendreq.doc, page);
                   rendreq.renderflag = RenderPageState.RenderOk;
           }
           catch (Exception ex)
           {
               // Any failure, including a save error, marks the request RenderFailed; the entry is
               // still added to the list and retried when a scan reaches that page.
               Program.WriteLogFile("异常：" + ex.Message, Program.LogLevel.SimpleLog); 
               ((MupdfFileInfo)p_renderrequest).renderflag = RenderPageState.RenderFailed;
           }
           finally
           {             
               Program.WriteLogFile("Finished", Program.LogLevel.SimpleLog);
           }

       }
       /// <summary>
       /// Uses its own context, stream and document for one page and releases them before
       /// returning, so it shares no state with the instance members.
       /// </summary>
       public static bool ConvertOnePageToImage(string inputPdffile, string outputImagefile, int pageno)
       {
           int n = pageno - 1;
            // Case-insensitive, so ".PNG" passes and ".jpg" is rejected before any native call is
            // made.
            if(Path.GetExtension(outputImagefile).ToLower().IndexOf("png")<0)
                {
                    Program.WriteLogFile("输出图片非png扩展名："+outputImagefile, Program.LogLevel.SimpleLog);
                    return false;
                }
           IntPtr context = Mupdf.NativeMethods.NewContext();
           IntPtr stm = Mupdf.NativeMethods.OpenFile(context, inputPdffile);
           IntPtr doc = Mupdf.NativeMethods.OpenDocumentStream(context, stm);
           int pageCount = Mupdf.NativeMethods.CountPages(doc);
           // Accepts pageno 1 to pageCount: with 3 pages, pageno 4 gives index 3 and pageno 0
           // gives -1, and both are rejected.
           if (n>=pageCount ||n<0)
           {
               Program.WriteLogFile("页码超出范围:pageno=" + pageno.ToString(), Program.LogLevel.SimpleLog);
               // Handles are released in reverse order of creation, the same as on the success
               // path.
               Mupdf.NativeMethods.CloseDocument(doc);
               Mupdf.NativeMethods.CloseStream(stm);
               Mupdf.NativeMethods.FreeContext(context);
               return false;
           }
           {
               Program.WriteLogFile("Rendering page " + (n + 1).ToString(), Program.LogLevel.SimpleLog);
               IntPtr page = Mupdf.NativeMethods.LoadPage(doc, n);
               // 用CropBox剪裁
               Rectangle pageBound = new Rectangle();
               Mupdf.NativeMethods.BoundPage(doc, page, ref pageBound);

               {
                   using (Bitmap image = RenderPage(context, doc, page, pageBound, 300, 300))
                   {
                       Program.WriteLogFile("Saving picture: tmp" + outputImagefile, Program.LogLevel.SimpleLog);                      
                       image.Save(outputImagefile);
                   }
               }
               Mupdf.NativeMethods.FreePage(doc, page);
           }
           Mupdf.NativeMethods.CloseDocument(doc);
           Mupdf.NativeMethods.CloseStream(stm);
           Mupdf.NativeMethods.FreeContext(context);
           Program.WriteLogFile("Finished", Program.LogLevel.SimpleLog);
           return true;
       }
       /// <summary>
       /// Writes every page as prefix + page number + ".png" in outputImagedir, so prefix "p" gives
       /// p1.png, p2.png and so on; the directory must already exist.
       /// </summary>
       public static bool ConvertAllPageToMultPng(string inputPdffile, string outputImagedir, string imagefilenameprefix)
       {
           IntPtr context = Mupdf.NativeMethods.NewContext();
           IntPtr stm = Mupdf.NativeMethods.OpenFile(context, inputPdffile);
           IntPtr doc = Mupdf.NativeMethods.OpenDocumentStream(context, stm);
           int pageCount = Mupdf.NativeMethods.CountPages(doc);
           for (int n = 0; n < pageCount; n++)
           {
               Program.WriteLogFile("Rendering page " + (n + 1).ToString(), Program.LogLevel.SimpleLog);
               IntPtr page = Mupdf.NativeMethods.LoadPage(doc, n);
               // 用CropBox剪裁
               Rectangle pageBound = new Rectangle();
               Mupdf.NativeMethods.BoundPage(doc, page, ref pageBound);

               {
                   using (Bitmap image = RenderPage(context, doc, page, pageBound, 300, 300))
                   {                    
                       Program.WriteLogFile("Saving picture: tmp" + (n + 1).ToString() + ".png", Program.LogLevel.SimpleLog); 
                       
                       image.Save(outputImagedir + "\\" + imagefilenameprefix + (n + 1).ToString() + ".png");
                   }
               }
               Mupdf.NativeMethods.FreePage(doc, page);
           }
           Mupdf.NativeMethods.CloseDocument(doc);
           Mupdf.NativeMethods.CloseStream(stm);
           Mupdf.NativeMethods.FreeContext(context);          
           Program.WriteLogFile("Finished", Program.LogLevel.SimpleLog);
           return true;
       }
       /// <param name="width">Bitmap width.</param>
       /// <param name="height">Bitmap height.</param>
       /// <param name="dpiX">DPI along X asix.</param>
       /// <param name="dpiY">DPI along Y asix.</param>
       /// <param name="rotation">Rotation, degrees, clockwise.</param>
       /// <param name="colorspace">MuPDF colorspace handle.</param>
       /// <param name="rotateLandsPages">Do we need to rotate landscape pages.</param>
       /// <param name="convertToLetter">Do we need to convert pages to 8.5x11 inches.</param>
       /// <param name="pnLength">PNG size in bytes.</param>
       /// <param name="maxSize">Max page size we can fit into bitmap.</param>
       private static Bitmap GetBitmap(ref int width, ref int height, float dpiX, float dpiY,
                                      int rotation, int colorspace, bool rotateLandsPages,
                                      bool convertToLetter, ref int pnLength, int maxSize)
       {
           return null;
       }
       /// <summary>
       /// Render page to .NET bitmap.
       /// </summary>
       /// <param name="context"></param>
       /// <param name="document"></param>
       /// <param name="page"></param>
       /// <param name="pageBound"></param>
       /// <param name="dpix"></param>
       /// <param name="dpiy"></param>
       /// <returns></returns>
       private static unsafe Bitmap RenderPage(IntPtr context, IntPtr document, IntPtr page, Rectangle pageBound, float dpix, float dpiy)
       {
           Matrix transform = new Matrix();
           IntPtr pixmap = IntPtr.Zero, device = IntPtr.Zero;
           // The page bound is in 1/72-inch units, and adding 0.5 before truncating rounds to the
           // nearest pixel: a 612 by 792 bound at 300 dpi gives 2550 by 3300.
           int width = (int)(dpix / 72 * (pageBound.Right - pageBound.Left) + 0.5);
           int height = (int)(dpiy / 72 * (pageBound.Bottom - pageBound.Top) + 0.5);
           // Only the scale terms are set, giving a pure scale of 300/72, about 4.17, at the
           // converters' resolution.
           transform.A = dpix / 72;
           transform.D = dpiy / 72;
           // The copy loop below reads 4 bytes per pixel from this pixmap, so its samples hold one
           // extra byte after R, G and B.
           pixmap = Mupdf.NativeMethods.NewPixmap(context, Mupdf.NativeMethods.LookupDeviceColorSpace(context, "DeviceRGB"), width, height);

           // The native pixmap header is copied into a managed PixMap, given the resolution, and
           // written back before drawing.
           PixMap pix = (PixMap)Marshal.PtrToStructure(pixmap, typeof(PixMap));

           pix.xres = (int)dpix;
           pix.yres = (int)dpiy;

           Marshal.StructureToPtr(pix, pixmap, true);
           // Fills every sample byte with 255, giving a white background under the page content.
           Mupdf.NativeMethods.ClearPixmap(context, pixmap, 255);
           device = Mupdf.NativeMethods.NewDrawDevice(context, pixmap);
           Mupdf.NativeMethods.RunPage(document, page, device, ref transform, IntPtr.Zero);
           Mupdf.NativeMethods.FreeDevice(device);
           device = IntPtr.Zero;

           // Format24bppRgb keeps each pixel in memory as blue, green, red, so the loop reverses
           // the order and drops the fourth byte.
           Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
           System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bitmap.PixelFormat);

           byte* bits = (byte*)Mupdf.NativeMethods.GetSamples(context, pixmap);
           byte* scan0 = (byte*)bitmapData.Scan0;
           for (int y = 0; y < height; y++)
           {
               byte* src = bits;
               byte* dest = scan0;
               for (int x = 0; x < width; x++)
               {
                   dest[2] = src[0];
                   dest[1] = src[1];
                   dest[0] = src[2];
                   dest += 3;
                   src += 4;
               }
               // Bitmap rows are padded to a multiple of 4 bytes: a 2550-pixel row holds 7650
               // bytes but advances 7652. The pixmap rows at 705 have no padding.
               scan0 += bitmapData.Stride;
               bits += width * 4;
           }
           // The pixmap is dropped once its pixels are copied; the returned bitmap belongs to the
           // caller.
           Mupdf.NativeMethods.DropPixmap(context, pixmap);
           bitmap.UnlockBits(bitmapData);
           bitmap.SetResolution(dpix, dpiy);
           return bitmap;
       }
        
		/// <summary>
		/// P/Invoke bindings to libmupdf.dll; each EntryPoint names the native function behind the
		/// method.
		/// </summary>
		private class NativeMethods
		{          
			/// <summary>
			/// Store size passed to the context constructor: 256 shifted left by 20 bits, that is
			/// 268,435,456 bytes.
			/// </summary>
			private const uint FZ_STORE_DEFAULT = 256 << 20;
			private const string DLL = "libmupdf.dll";
			private const string MuPDFVersion = "1.6";
           
			[DllImport(DLL, EntryPoint = "fz_new_context_imp")]
			private static extern IntPtr NewContext(IntPtr alloc, IntPtr locks, uint max_store, string version);
			[DllImport(DLL, EntryPoint = "fz_free_context")]
			public static extern IntPtr FreeContext(IntPtr ctx);
			/// <summary>
			/// CharSet.Unicode marshals the path as a UTF-16 string for the wide-character open
			/// function.
			/// </summary>
			[DllImport(DLL, EntryPoint = "fz_open_file_w", CharSet = CharSet.Unicode)]
			public static extern IntPtr OpenFile(IntPtr ctx, string fileName);
			[DllImport(DLL, EntryPoint = "pdf_open_document_with_stream")]
			public static extern IntPtr OpenDocumentStream(IntPtr ctx, IntPtr stm);
			[DllImport(DLL, EntryPoint = "fz_close")]
			public static extern IntPtr CloseStream(IntPtr stm);
			[DllImport(DLL, EntryPoint = "pdf_close_document")]
			public static extern IntPtr CloseDocument(IntPtr doc);
			[DllImport(DLL, EntryPoint = "pdf_count_pages")]
			public static extern int CountPages(IntPtr doc);
			[DllImport(DLL, EntryPoint = "pdf_bound_page")]
			public static extern void BoundPage(IntPtr doc, IntPtr page, ref Rectangle bound);
			[DllImport(DLL, EntryPoint = "fz_clear_pixmap_with_value")]
			public static extern void ClearPixmap(IntPtr ctx, IntPtr pix, int byteValue);
			[DllImport(DLL, EntryPoint = "fz_lookup_device_colorspace")]
			public static extern IntPtr LookupDeviceColorSpace(IntPtr ctx, string colorspace);
			[DllImport(DLL, EntryPoint = "fz_free_device")]
			public static extern void FreeDevice(IntPtr dev);
			[DllImport(DLL, EntryPoint = "pdf_free_page")]
			public static extern void FreePage(IntPtr doc, IntPtr page);
			[DllImport(DLL, EntryPoint = "pdf_load_page")]
			public static extern IntPtr LoadPage(IntPtr doc, int pageNumber);
			[DllImport(DLL, EntryPoint = "fz_new_draw_device")]
			public static extern IntPtr NewDrawDevice(IntPtr ctx, IntPtr pix);
			[DllImport(DLL, EntryPoint = "fz_new_pixmap")]
			public static extern IntPtr NewPixmap(IntPtr ctx, IntPtr colorspace, int width, int height);
			[DllImport(DLL, EntryPoint = "pdf_run_page")]
			public static extern void RunPage(IntPtr doc, IntPtr page, IntPtr dev, ref Matrix transform, IntPtr cookie);
			[DllImport(DLL, EntryPoint = "fz_drop_pixmap")]
			public static extern void DropPixmap(IntPtr ctx, IntPtr pix);
			[DllImport(DLL, EntryPoint = "fz_pixmap_samples")]
			public static extern IntPtr GetSamples(IntPtr ctx, IntPtr pix);
			[DllImport(DLL, EntryPoint = "fz_pre_scale")]
			public static extern IntPtr PreScale(IntPtr ctm, float sx, float sy);
			[DllImport(DLL, EntryPoint = "fz_rotate")]
			public static extern IntPtr Rotate(ref Matrix ctm, float rotate);
			[DllImport(DLL, EntryPoint = "fz_transform_rect")]
			public static extern IntPtr TransformRect(ref Rectangle rect, ref Matrix ctm);
			[DllImport(DLL, EntryPoint = "fz_round_rect")]
            public static extern IntPtr RoundRect(ref iRectangle irect, ref Rectangle rect);
			[DllImport(DLL, EntryPoint = "fz_rect_from_irect")]
            public static extern IntPtr RectFromiRect(ref Rectangle rect, ref iRectangle irect);
			[DllImport(DLL, EntryPoint = "fz_device_rgb")]
			public static extern IntPtr DeviceRGB(IntPtr ctx);

			[DllImport(DLL, EntryPoint = "fz_new_pixmap_with_bbox")]
            public static extern IntPtr NewPixMapWithBBox(IntPtr ctx, IntPtr colorspace, ref iRectangle irect);
            
			public static IntPtr NewContext()
			{
				// Passes zero for the allocator and locks, along with the store size and version
				// string declared above.
				return NewContext(IntPtr.Zero, IntPtr.Zero, FZ_STORE_DEFAULT, MuPDFVersion);
			}
		}       
    }


   
   
}
