/*
 * Keeps each user's recently opened PDF files, each with a 256×256 PNG thumbnail. The list is held
 * both in memory (m_ltRecentFiles, newest first) and in the SQLite table recentfiles_tb, whose
 * database file is the localdb app setting under the startup folder. LoadList replaces the
 * in-memory list from the table. PushFile adds a file at the front and trims the list to the
 * recentfiles setting, UpdateRecentFile is RemoveRecentFile followed by PushFile, and UpdateAll
 * re-renders every thumbnail and drops files that are gone. Each database method opens its own
 * connection and shows errors in a message box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Configuration;
using System.IO;
using MupdfSharp;
using System.Data.SQLite;

namespace PdfSigner
{
    public class RecentFiles
    {
        /// <summary>
        /// One entry: the PDF path, its open time and its thumbnail.
        /// </summary>
        public class _st_RecentFileInfo
        {
            public string FilePath;
            public DateTime OpenTime;
            public Image FileThumb;
        }

        private string _UserName;
        /// <summary>
        /// Current user's entries, newest first; FindRecentFile, RemoveRecentFile and PushFile
        /// check this list, not the table, before writing.
        /// </summary>
        private List<_st_RecentFileInfo> m_ltRecentFiles = new List<_st_RecentFileInfo>();

        /// <summary>
        /// Creates the table if it is absent, with open_time defaulting to the local insert time; a
        /// failure is only shown in a message box.
        /// </summary>
        public RecentFiles()
        {
            SQLiteConnection conn = null;
            _UserName = "anonymous";

            try
            {
                string dbcon = "Data Source =" + Application.StartupPath + "/" + System.Configuration.ConfigurationManager.AppSettings["localdb"];
                conn = new SQLiteConnection(dbcon);
                conn.Open();

                string sql = "CREATE TABLE IF NOT EXISTS " +
                             "recentfiles_tb(" +
                             "[id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT," +
                             "[username] TEXT NOT NULL," +
                             "[filepath] TEXT NOT NULL," +
                             "[filethumb] BLOB NOT NULL," +
                             "[open_time] TimeStamp NOT NULL DEFAULT (datetime('now','localtime')));";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show("操作异常：" + ex.Message);
            }
            finally
            {
                if (conn != null) conn.Close();
            }

        }

        /// <summary>
        /// Changing the user does not reload the list; the next LoadList reads that user's rows. A
        /// null name is queried as an empty string.
        /// </summary>
        public string UserName { get => _UserName; set => _UserName = value; }

        public void ResetUserName()
        {
            _UserName = "anonymous";
        }

        /// <summary>
        /// Returns the first entry whose path is equal by case-sensitive ordinal comparison, or
        /// null.
        /// </summary>
        public RecentFiles._st_RecentFileInfo FindRecentFile(string p_strFilePath)
        {
            foreach (RecentFiles._st_RecentFileInfo fi in m_ltRecentFiles)
            {
                if (fi.FilePath == p_strFilePath)
                {
                    return fi;
                }
            }

            return null;
        }

        //l-loadlist；从数据库中获取最新打开的文件列表
        public int LoadList()
        {
            // Returns 0, or -1 after showing the error. Rows come newest first, so index 0 is the
            // latest file.
            SQLiteConnection conn = null;
            try
            {
                string dbcon = "Data Source =" + Application.StartupPath + "/" + System.Configuration.ConfigurationManager.AppSettings["localdb"];
                conn = new SQLiteConnection(dbcon);
                conn.Open();

                string sql = "select [filepath],[filethumb],[open_time] from " +
                             "recentfiles_tb where username = @username order by open_time desc;";
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@username", _UserName ?? "");
                SQLiteDataReader reader = cmd.ExecuteReader();

                int iRet = 0;
                // The list is cleared only after the query has run, so a failed query leaves the
                // old list in place.
                m_ltRecentFiles.Clear();
                while (reader.Read())
                {
                    RecentFiles._st_RecentFileInfo fi = new RecentFiles._st_RecentFileInfo();
                    fi.FilePath = reader.GetString(0);
                    fi.OpenTime = reader.GetDateTime(2);

                    // The stream stays open for the image's lifetime, as Image.FromStream requires.
                    MemoryStream ms = new MemoryStream(reader["filethumb"] as byte[]);
                    fi.FileThumb = Image.FromStream(ms);
                    m_ltRecentFiles.Add(fi);
                }
                reader.Close();

                return iRet;
            }
            catch (Exception ex)
            {
                MessageBox.Show("操作异常：" + ex.Message);
                return -1;
            }

            finally
            {
                if (conn != null) conn.Close();
            }

        }

        /// <summary>
        /// Removes only the first match and never touches the table; the break stops the foreach
        /// right after the list has changed. Always returns true.
        /// </summary>
        public bool RemoveRecentFileFromList(string p_strFilePath)
        {
            foreach (RecentFiles._st_RecentFileInfo fi in m_ltRecentFiles)
            {
                if (fi.FilePath == p_strFilePath)
                {
                    m_ltRecentFiles.Remove(fi);
                    break;
                }
            }
            return true;
        }

        //u-update
        public int UpdateAll()
        {
            // Returns LoadList's error code if loading fails, otherwise 0 even when some renders
            // fail; entries whose render fails keep their old row.
            int iRet = -1;

            iRet = LoadList();
            if (iRet != 0)
                return iRet;

            // Uses a copy, because the calls below change m_ltRecentFiles during the loop.
            RecentFiles._st_RecentFileInfo[] arrayFileInfo = new RecentFiles._st_RecentFileInfo[m_ltRecentFiles.Count];
            m_ltRecentFiles.CopyTo(arrayFileInfo);

            // Goes from oldest to newest, and each re-add goes to the front. When every render
            // succeeds, [A, B, C] is re-added as C, then B, then A, and ends as [A, B, C] again.
            for (int j = arrayFileInfo.Length - 1; j >= 0; j--)
            {
                RecentFiles._st_RecentFileInfo fi = arrayFileInfo[j];
                if (!File.Exists(fi.FilePath))
                {
                    RemoveRecentFile(fi.FilePath);
                    continue;
                }

                string strTempfile = Application.StartupPath + @"\rft.png";
                // One temp path serves every entry, so the previous entry's image is removed
                // first.
                if (File.Exists(strTempfile))
                {
                    File.Delete(strTempfile);
                }
                bool b = MupdfSharp.Mupdf.ConvertOnePageToImage(fi.FilePath, strTempfile, 1);
                if (!b)
                {
                    continue;
                }

                // PushFile disposes the image it loads from this file, which releases it so the
                // next iteration can delete it.
                UpdateRecentFile(fi.FilePath, strTempfile);
            }

            return 0;
        }

        //r-remove；从列表中移除文件，从表中删除
        public int RemoveRecentFile(string p_strFilePath)
        {
            // Returns 0 without touching the table if the path is not in the list. Otherwise it
            // removes the path from the list, then deletes all of the user's rows with that path;
            // -1 means the delete failed after the list had already changed.
            SQLiteConnection conn = null;
            try
            {
                if (FindRecentFile(p_strFilePath) == null)
                    return 0;

                RemoveRecentFileFromList(p_strFilePath);

                string dbcon = "Data Source =" + Application.StartupPath + "/" + System.Configuration.ConfigurationManager.AppSettings["localdb"];
                conn = new SQLiteConnection(dbcon);
                conn.Open();

                string sql = "DELETE from recentfiles_tb where filepath = @filepath and username = @username;";
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@filepath", p_strFilePath ?? "");
                cmd.Parameters.AddWithValue("@username", _UserName ?? "");
                cmd.ExecuteNonQuery();

                return 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("操作异常：" + ex.Message);
                return -1;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// The list is emptied even if the delete then fails; only the current user's rows are
        /// removed.
        /// </summary>
        public int ClearAll()
        {
            SQLiteConnection conn = null;
            try
            {
                m_ltRecentFiles.Clear();

                string dbcon = "Data Source =" + Application.StartupPath + "/" + System.Configuration.ConfigurationManager.AppSettings["localdb"];
                conn = new SQLiteConnection(dbcon);
                conn.Open();

                string sql = "DELETE from recentfiles_tb where username = @username;";
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@username", _UserName ?? "");
                cmd.ExecuteNonQuery();

                return 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show("操作异常：" + ex.Message);
                return -1;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Abort callback that GetThumbnailImage requires; returning false means the thumbnail is
        /// never aborted.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }

        //f-fill
        public int FillListView(ListView p_lv, ImageList p_il)
        {
            // Reloads from the table, then adds images and items in the same order so item i uses
            // image i. Returns 0 whatever LoadList returned.
            p_lv.Clear();
            p_il.Images.Clear();

            LoadList();

            foreach (RecentFiles._st_RecentFileInfo fi in m_ltRecentFiles)
            {
                p_il.Images.Add(fi.FileThumb);
            }

            int iIndex = 0;
            p_lv.BeginUpdate();

            foreach (RecentFiles._st_RecentFileInfo fi in m_ltRecentFiles)
            {
                ListViewItem lvi = new ListViewItem();
                lvi.ImageIndex = iIndex;
                lvi.Text = fi.FilePath;
                p_lv.Items.Add(lvi);
                iIndex++;
            }
            p_lv.EndUpdate();

            return 0;
        }

        //u-update；已有文件，更新：图片、时间
        public int UpdateRecentFile(string p_strFilePath, string p_strThumbFilePath)
        {
            // A removal error stops before PushFile; a path not yet listed is simply added.
            int iRet = RemoveRecentFile(p_strFilePath);
            if (iRet != 0)
                return iRet;

            iRet = PushFile(p_strFilePath, p_strThumbFilePath);
            return iRet;

        }

        //p-push；新增文件
        public int PushFile(string p_strFilePath, string p_strThumbFilePath)
        {
            // Returns 0 if the path is already listed (no change) or on success. Returns -1 if the
            // PDF is missing or on any error, and -2 if the thumbnail file is missing.
            SQLiteConnection conn = null;

            try
            {
                if (FindRecentFile(p_strFilePath) != null)
                    return 0;

                if (!File.Exists(p_strFilePath))
                    return -1;

                if (!File.Exists(p_strThumbFilePath))
                    return -2;

                float dWantedWidth = 256;
                float dWantedHeight = 256;
                Image.GetThumbnailImageAbort callb = new Image.GetThumbnailImageAbort(ThumbnailCallback);

                RecentFiles._st_RecentFileInfo curfile = new RecentFiles._st_RecentFileInfo();
                curfile.FilePath = p_strFilePath;
                curfile.OpenTime = DateTime.Now;

                Image imgSource = Image.FromFile(Path.GetFullPath(p_strThumbFilePath));
                // Fits the image inside 256×256 keeping its aspect; with both targets at 256 this
                // is 256 over the longer side. A 600×800 page gives 256/600 ≈ 0.43 > 256/800 =
                // 0.32, so the ratio is 0.32 and the thumbnail is 192×256.
                float ratio = dWantedWidth / imgSource.Width > dWantedHeight / imgSource.Height
                              ? dWantedWidth / imgSource.Height : dWantedHeight / imgSource.Width;
                int w = (int)(imgSource.Width * ratio);
                int h = (int)(imgSource.Height * ratio);
                curfile.FileThumb = imgSource.GetThumbnailImage(w, h, callb, (IntPtr)0);
                // Centers the scaled image on a gray 256×256 canvas; the 192×256 example lands at
                // x = 32, y = 0.
                Bitmap newb = new Bitmap((int)dWantedWidth,
                                         (int)dWantedHeight,
                                         System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                Graphics g = Graphics.FromImage(newb);
                g.Clear(Color.Gray);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.DrawImage(curfile.FileThumb, (dWantedWidth - w) / 2, (dWantedHeight - h) / 2);
                curfile.FileThumb = newb;

                MemoryStream ms = new MemoryStream();
                curfile.FileThumb.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                byte[] picbyte = new byte[ms.Length];
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(picbyte, 0, picbyte.Length);
                ms.Close();
                g.Dispose();
                imgSource.Dispose();

                m_ltRecentFiles.Insert(0, curfile);
                // Each push adds one entry, so dropping the last, oldest one keeps the list within
                // the recentfiles setting; that entry's rows are deleted after the insert.
                int maxRecentFilesSize = int.Parse(System.Configuration.ConfigurationManager.AppSettings["recentfiles"]);

                string strDeleteFromTable = "";
                if (maxRecentFilesSize < m_ltRecentFiles.Count)
                {
                    strDeleteFromTable = m_ltRecentFiles[m_ltRecentFiles.Count - 1].FilePath;
                    m_ltRecentFiles.RemoveAt(m_ltRecentFiles.Count - 1);
                }

                string dbcon = "Data Source =" + Application.StartupPath + "/" + System.Configuration.ConfigurationManager.AppSettings["localdb"];
                conn = new SQLiteConnection(dbcon);
                conn.Open();

                // open_time is left to the table default, so the stored time comes from the
                // database, while OpenTime uses DateTime.Now.
                string sql = "INSERT INTO recentfiles_tb" +
                             "([username],[filepath],[filethumb])" +
                             "VALUES(@username,@filepath,:thumb);";
                SQLiteCommand cmd = new SQLiteCommand(conn);
                cmd.CommandText = sql;
                cmd.Parameters.AddWithValue("@username", _UserName ?? "");
                cmd.Parameters.AddWithValue("@filepath", p_strFilePath);
                cmd.Parameters.Add("thumb", System.Data.DbType.Binary).Value = picbyte;
                cmd.ExecuteNonQuery();

                if (strDeleteFromTable != "")
                {
                    sql = "DELETE from recentfiles_tb where filepath = @deletepath and username = @username;";
                    cmd.CommandText = sql;
                    // The command is reused, so the insert's parameters are cleared before binding
                    // the delete.
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@deletepath", strDeleteFromTable);
                    cmd.Parameters.AddWithValue("@username", _UserName ?? "");
                    cmd.ExecuteNonQuery();
                }

                return 0;

            }
            catch (Exception ex)
            {
                MessageBox.Show("操作异常：" + ex.Message);
                return -1;
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }
    }
}
