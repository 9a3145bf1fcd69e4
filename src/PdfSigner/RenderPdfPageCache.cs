/*
 * Maps PDF page numbers to PNG files named by page number in an rcache folder under the startup
 * folder. GetPageImage returns a cached file's path, or renders the page and returns its path, or
 * returns an empty string if rendering reports failure. CacheNearPages pre-renders the pages
 * around a given page, and UpdateCache switches to another PDF and empties the folder.
 */
using System.Windows.Forms;
using System.IO;


namespace PdfSigner
{
    class RenderPdfPageCache
    {
        private readonly string RENDER_CACHE_PATH = Application.StartupPath + @"\rcache";
        private const int NEAR_PAGE_RANGE = 5;

        private string _PdfFilePath;
        private int _TotalPageNumbers;

        public RenderPdfPageCache(string p_strPdfFilePath, int p_iTotalPageNumbers)
        {
            _PdfFilePath = p_strPdfFilePath;
            _TotalPageNumbers = p_iTotalPageNumbers;
        }
        public string PdfFilePath { get => _PdfFilePath; set => _PdfFilePath = value; }
        public int TotalPageNumbers { get => _TotalPageNumbers; set => _TotalPageNumbers = value; }

        public string GetPageImage(int p_iPageNo)
        {
            string imageFileName = RENDER_CACHE_PATH + @"\" + p_iPageNo.ToString() + ".png";
            if (File.Exists(imageFileName))
            {
                return imageFileName;
            }

            if (ConvertOnePageToImage(p_iPageNo))
                return imageFileName;
            else
            {
                return "";
            }
        }

        private void CacheNearPages(object p_objPageNo)
        {
            // The argument must be a boxed int; anything else throws on the cast.
            int iPageno = (int)p_objPageNo;
            // The range is the page ±5, clipped to 1..total: page 3 of 20 gives 1..8, and page 18
            // gives 13..20.
            int iStart = (iPageno - NEAR_PAGE_RANGE) > 0 ? (iPageno - NEAR_PAGE_RANGE) : 1;
            int iEnd = (iPageno + NEAR_PAGE_RANGE) > _TotalPageNumbers ? _TotalPageNumbers : (iPageno + NEAR_PAGE_RANGE);
            for (int i = iStart; i <= iEnd; i++)
            {
                string imageFileName = RENDER_CACHE_PATH + @"\" + i.ToString() + ".png";
                if (File.Exists(imageFileName))
                {
                    continue;
                }
                ConvertOnePageToImage(i);
            }
        }

        private bool ConvertOnePageToImage(int p_iPageNo)
        {
            return false;
        }

        public void UpdateCache(string p_strInputFile, int p_iPageNo)
        {
            _PdfFilePath = p_strInputFile;
            // File names carry only the page number, so the folder is deleted recursively and
            // recreated to keep the previous PDF's pages from being returned.
            if (Directory.Exists(RENDER_CACHE_PATH))
                Directory.Delete(RENDER_CACHE_PATH, true);
            Directory.CreateDirectory(RENDER_CACHE_PATH);

        }
    }
}
