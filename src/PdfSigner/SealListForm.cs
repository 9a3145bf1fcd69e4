/*
 * Lets the user pick one seal from the seal server and hands its details back to the caller. The
 * caller must set SealService and CertB64 before the form loads, because Load calls
 * initSealInfoList, which asks the server for the certificate holder's seals, fills a six-column
 * table, preselects a row and previews it through DisplaySealBySealId. Cell clicks preview other
 * rows through the same method. OK copies the selected row into SealId, SealName, SealType,
 * SealWidth and SealHeight and fetches its image again into SealData; any failure while loading
 * closes the form with Cancel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using SealServer;

namespace PdfSigner
{
    public partial class SealListForm : Form
    {
        public SealListForm()
        {
            InitializeComponent();
        }

        // --------------------------- 公布接口
        private CSealService _SealService;

        /// <summary>
        /// Client for every server request the form makes: the seal list and each image preview.
        /// </summary>
        internal CSealService SealService
        {
            get { return _SealService; }
            set { _SealService = value; }
        }

        private string _CertB64;

        /// <summary>
        /// Sent to the server as m_strUserCert, so the seal list returned belongs to this
        /// certificate.
        /// </summary>
        public string CertB64
        {
            get { return _CertB64; }
            set { _CertB64 = value; }
        }

        private string _SealData;

        /// <summary>
        /// Base64 image of the seal last fetched by DisplaySealBySealId; set back to null when a
        /// fetch fails, which keeps OK from closing the dialog.
        /// </summary>
        public string SealData
        {
            get { return _SealData; }
            set { _SealData = value; }
        }

        private string _SealId;

        public string SealId
        {
            get { return _SealId; }
            set { _SealId = value; }
        }

        private int _SealType;

        /// <summary>
        /// 1 when the selected row's type cell shows the local text, 2 for any other text.
        /// </summary>
        public int SealType
        {
            get { return _SealType; }
            set { _SealType = value; }
        }

        private string _SealName;

        public string SealName
        {
            get { return _SealName; }
            set { _SealName = value; }
        }

        private int _SealWidth;

        public int SealWidth
        {
            get { return _SealWidth; }
            set { _SealWidth = value; }
        }

        private int _SealHeight;

        public int SealHeight
        {
            get { return _SealHeight; }
            set { _SealHeight = value; }
        }

        // --------------------------- 本地变量

        private int _SealShowFlag;

        /// <summary>
        /// Parsed from the server's m_strSealShowFlag when the list loads successfully.
        /// </summary>
        public int SealShowFlag
        {
            get { return _SealShowFlag; }
            set { _SealShowFlag = value; }
        }

        /// <summary>
        /// Ids of seals from the server's m_specSealInfo list, in arrival order. Both lists share
        /// one table, so this list alone tells which rows came from there.
        /// </summary>
        public List<string> m_specSealList = new List<string>();

        /// <summary>
        /// Grid cells are compared against these same constants when rows are preselected and when
        /// OK reads the type, so display and comparison stay in step.
        /// </summary>
        private const string _DEFSEAL_Y_DISP_TEXT = "是";
        private const string _DEFSEAL_N_DISP_TEXT = "否";
        private const string _REMOTESEAL_Y_DISP_TEXT = "服务器";
        private const string _REMOTESEAL_N_DISP_TEXT = "本地";

        /// <summary>
        /// Columns are later read by index (0 id, 1 name, 2 type, 3 default, 4 width, 5 height), so
        /// the order of the Columns.Add calls below must match.
        /// </summary>
        private const string _COL_SEALID_DISP_TEXT = "印章标识";
        private const string _COL_SEAL_NAME_DISP_TEXT = "印章名称";
        private const string _COL_SEAL_TYPE_DISP_TEXT = "印章类型";
        private const string _COL_SEAL_DEFAULT_DISP_TEXT = "默认印章";
        private const string _COL_SEAL_WIDTH_DISP_TEXT = "印章宽px";
        private const string _COL_SEAL_HEIGHT_DISP_TEXT = "印章高px";
        private const string _SEAL_TABL_NAME = "SealInfoTable";

        /// <summary>
        /// 获取印章列表数据信息
        /// </summary>
        private void initSealInfoList()
        {
            string strRetMsg;
            // 从服务器获取印章列表
            GetUserSealParamIn paramIn = new GetUserSealParamIn();
            // 绑定证书
            paramIn.m_strUserCert = _CertB64;
            // 服务器返回
            GetUserSealParamOut paramOut = new GetUserSealParamOut();
            // A non-zero return means the call itself failed; otherwise paramOut holds the
            // server's answer, checked below in order: return code, then an empty list, then the
            // data.
            int retVal = SealService.ServiceCall(
                    @"/tseal/external/getCertuserSealAction.do",
                    paramIn,
                    paramOut);
            // The request parameters are logged whatever the outcome.
            Program.WriteLogFile("getCertuserSealAction 入参 == " + paramIn.ToParamInStream(), Program.LogLevel.NoLog);
            if (retVal != 0)
            {
                strRetMsg = "从服务器获取印章列表通信失败";
                MessageBox.Show(strRetMsg);
                Program.WriteLogFile(strRetMsg,Program.LogLevel.NoLog);
                // Setting the result and closing from inside Load ends the dialog before the user
                // sees an empty list.
                DialogResult = DialogResult.Cancel;
                Close();
            }
            else if (paramOut.m_strRetCode != "0")
            {
                // Code "2" shows the server's own message unchanged; any other non-zero code shows
                // the code together with the decoded message.
                if ("2" == paramOut.m_strRetCode)
                    strRetMsg = paramOut.m_strRetMsg;
                else
                    strRetMsg = "从服务器获取印章列表服务调用失败：返回值=" +
                                paramOut.m_strRetCode + ":" +
                                CSealService.DecodeRetMsg(paramOut.m_strRetMsg);
                MessageBox.Show(strRetMsg);
                String url = SealService.SealServerAddr + @"/tseal/external/getCertuserSealAction.do";
                Program.WriteLogFile("请求地址=" + url, Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile("请求参数： " + paramIn.ToParamInStream(), Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile("签章服务器返回的内容： " + paramOut.m_strRetCode, Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile(strRetMsg,Program.LogLevel.NoLog);
                DialogResult = DialogResult.Cancel;
                Close();
            }
            else if (paramOut.m_alSealInfo == null || paramOut.m_alSealInfo.Count + paramOut.m_specSealInfo.Count == 0)
            {
                // Both lists count toward the total; for example 0 regular seals and 2 from
                // m_specSealInfo still fill the table.
                strRetMsg = "从服务器获取印章列表为空";
                MessageBox.Show(strRetMsg);
                String url = SealService.SealServerAddr + @"/tseal/external/getCertuserSealAction.do";
                Program.WriteLogFile("请求地址=" + url, Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile("请求参数： " + paramIn.ToParamInStream(), Program.LogLevel.MoreDetailLog);
                Program.WriteLogFile(strRetMsg,Program.LogLevel.NoLog);
                DialogResult = DialogResult.Cancel;
                Close();
            }
            else
            {
                // int.Parse throws if the server sends a flag that is not an integer.
                SealShowFlag = int.Parse(paramOut.m_strSealShowFlag);
                // 使用 table 方式显示印章列表数据
                System.Data.DataTable tb = new DataTable(_SEAL_TABL_NAME);
                tb.Columns.Add(_COL_SEALID_DISP_TEXT);
                tb.Columns.Add(_COL_SEAL_NAME_DISP_TEXT);
                tb.Columns.Add(_COL_SEAL_TYPE_DISP_TEXT);
                tb.Columns.Add(_COL_SEAL_DEFAULT_DISP_TEXT);
                tb.Columns.Add(_COL_SEAL_WIDTH_DISP_TEXT);
                tb.Columns.Add(_COL_SEAL_HEIGHT_DISP_TEXT);
                // 填写表格数据
                foreach (GetUserSealParamOut.SealInfo si in paramOut.m_alSealInfo)
                {
                    // Non-empty StamperWidth and StamperHeight values in the application config
                    // replace the server's size for every seal; for example StamperWidth "120"
                    // makes every row's width 120. An empty value keeps the server's size.
                    System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    string widthValue = config.AppSettings.Settings["StamperWidth"].Value;
                    if (widthValue != "")
                    {
                        si.m_strWidth = widthValue;
                    }
                    string heightValue = config.AppSettings.Settings["StamperHeight"].Value;
                    if (heightValue != "")
                    {
                        si.m_strHeight = heightValue;
                    }
                    // The type cell shows the local text only for m_strIsRemote "0" and the server
                    // text for any other value; the default cell shows yes only for m_strIsDefault
                    // "1".
                    tb.Rows.Add(
                            si.m_strId,
                            si.m_strName,
                            (si.m_strIsRemote == "0" ? _REMOTESEAL_N_DISP_TEXT : _REMOTESEAL_Y_DISP_TEXT),
                            (si.m_strIsDefault == "1" ? _DEFSEAL_Y_DISP_TEXT : _DEFSEAL_N_DISP_TEXT),
                            si.m_strWidth,
                            si.m_strHeight);
                }
                // Seals from m_specSealInfo go through the same size override and are appended
                // after the regular seals, with their ids also recorded in m_specSealList.
                foreach (GetUserSealParamOut.SealInfo si in paramOut.m_specSealInfo)
                {
                    m_specSealList.Add(si.m_strId);
                    System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
                    string widthValue = config.AppSettings.Settings["StamperWidth"].Value;
                    if (widthValue != "")
                    {
                        si.m_strWidth = widthValue;
                    }
                    string heightValue = config.AppSettings.Settings["StamperHeight"].Value;
                    if (heightValue != "")
                    {
                        si.m_strHeight = heightValue;
                    }
                    tb.Rows.Add(
                            si.m_strId,
                            si.m_strName,
                            (si.m_strIsRemote == "0" ? _REMOTESEAL_N_DISP_TEXT : _REMOTESEAL_Y_DISP_TEXT),
                            (si.m_strIsDefault == "1" ? _DEFSEAL_Y_DISP_TEXT : _DEFSEAL_N_DISP_TEXT),
                            si.m_strWidth,
                            si.m_strHeight);
                }
                // Users cannot add rows, so grid row i corresponds to table row i in the loop
                // below.
                dgvSealInfo.DataSource = tb;
                // 自动适配列显示
                dgvSealInfo.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells);
                // 选中记录集合默认印章
                bool bflag = false;
                // The first row marked as default is selected and previewed; any later default
                // rows are ignored.
                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    if (dgvSealInfo.Rows[i].Cells[3].Value.ToString() == _DEFSEAL_Y_DISP_TEXT)
                    {
                        dgvSealInfo.Rows[i].Selected = true;
                        string selectedId = dgvSealInfo.Rows[i].Cells[0].Value.ToString();

                        DisplaySealBySealId(selectedId);
                        bflag = true;
                        break;
                    }
                }
                // With no default seal the first row is chosen; empty lists were refused above.
                if (!bflag)
                {
                    // 没有默认印章时选中第一个
                    dgvSealInfo.Rows[0].Selected = true;
                    string selectedId = dgvSealInfo.Rows[0].Cells[0].Value.ToString();

                    DisplaySealBySealId(selectedId);
                }
            }
        }

        /// <summary>
        /// 选出某个印章图像 印章
        /// </summary>
        /// <param name="p_strSealId">印章标识</param>
        private void DisplaySealBySealId(string p_strSealId)
        {
            string strErrMsg;
            // 请求服务器
            GetSealInfoParamIn paramIn = new GetSealInfoParamIn();
            GetSealInfoParamOut paramOut = new GetSealInfoParamOut();
            // The seal id is embedded in the request path; id "A1" gives
            // "/tseal/external/seal-rest.do?/A1/getThumbnailById". paramIn carries nothing.
            string svrDest = "/tseal/external/seal-rest.do?/" + p_strSealId + "/getThumbnailById";
            int retVal = SealService.ServiceCall(svrDest, paramIn, paramOut);
            // A failed call or a missing image is told to the user and leaves no seal image, so
            // OK does not take another seal's image.
            if (retVal != 0 || paramOut.m_strImgB64 == null)
            {
                strErrMsg = "从服务器获取印章图像失败";
                MessageBox.Show(strErrMsg);
                Program.WriteLogFile(strErrMsg,Program.LogLevel.NoLog);
                _SealData = null;
                return;
            }
            // 显示印章图像
            Image img = Image.FromStream(new System.IO.MemoryStream(Convert.FromBase64String(paramOut.m_strImgB64)));
            // The picture box only changes on success, so after a failed fetch it still shows the
            // previous seal while SealData is null. Convert.FromBase64String throws if the
            // server's text is not valid base64.
            pbSealImg.Image = img;
            // SealData holds the seal that was last previewed; OK previews the selected row again.
            _SealData = paramOut.m_strImgB64;
        }

        private void SealListForm_Load(object sender, EventArgs e)
        {
            // Every load failure closes the form from here with a Cancel result.
            initSealInfoList();
        }

        private void dgvSealInfo_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // 选择的行的数据
            for (int i = 0; i < dgvSealInfo.Rows.Count; i++)
            {
                // MultiSelect is off, so the first selected row found is the only one.
                if (dgvSealInfo.Rows[i].Selected)
                {
                    this._SealId = dgvSealInfo.Rows[i].Cells[0].Value.ToString();
                    this._SealName = dgvSealInfo.Rows[i].Cells[1].Value.ToString();
                    // Type is mapped back from the displayed text: the local text gives 1, the
                    // server text gives 2.
                    if (dgvSealInfo.Rows[i].Cells[2].Value.ToString() == _REMOTESEAL_N_DISP_TEXT)
                        this._SealType = 1;
                    else
                        this._SealType = 2;
                    // int.Parse throws if a size cell, from the server or from the config
                    // override, is not an integer; for example "120" becomes 120.
                    this.SealWidth = int.Parse(dgvSealInfo.Rows[i].Cells[4].Value.ToString());
                    this.SealHeight = int.Parse(dgvSealInfo.Rows[i].Cells[5].Value.ToString());
                    // A row chosen with the keyboard was never previewed, so its image is fetched here.
                    DisplaySealBySealId(this._SealId);
                    // Only the first selected row is used.
                    break;
                }
            }
            // Without the seal's image the dialog stays open.
            if (_SealData == null)
                return;
            // OK is returned only after SealData holds the image for the chosen seal.
            DialogResult = DialogResult.OK;
            Close();
        }


        private void btnCancel_Click(object sender, EventArgs e)
        {
            // SealId and the other outputs keep whatever values they last held; callers should
            // check DialogResult.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void dgvSealInfo_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // A header click reports row index -1, which has no row to preview.
            if (e.RowIndex < 0)
                return;
            // A click only previews the row; SealId and the other outputs change only when OK is
            // pressed.
            string id = dgvSealInfo.Rows[e.RowIndex].Cells[0].Value.ToString();
            DisplaySealBySealId(id);
        }
    }
}
