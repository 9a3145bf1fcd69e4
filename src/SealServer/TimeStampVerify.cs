/*
 * Holds the reply to a timestamp check. It has rslt, errorCode and errorMsg as text plus a nested
 * VerTimeOut whose verifyResult is a Boolean. FromJsonString fills it in place and returns 0 or
 * -1.
 */
using HxPdfSignLib;
using Newtonsoft.Json;
using System;

namespace SealServer
{
    /// <summary>
    /// 确权获取返回对象
    /// </summary>
    public class VerTimeOut
    {
        /// <summary>
        /// A plain Boolean, so a reply without verifyResult reads as false, the same as a failed
        /// check.
        /// </summary>
        private Boolean VerifyResult;
        public Boolean verifyResult
        {
            get
            {
                return this.VerifyResult;
            }
            set
            {
                this.VerifyResult = value;
            }
        }

    }

    /// <summary>
    /// 确权验证结果
    /// </summary>
    public class VerifyTimeStampOut : IParamOutJson
    {
        private VerTimeOut Data;
        public VerTimeOut data
        {
            get { return Data; }
            set { this.Data = value; }
        }

        //错误码
        public string errorCode { get; set; }
        public string rslt { get; set; }
        //错误信息
        public string errorMsg { get; set; }

        /// <summary>
        /// This class has no ToJsonString; it is only read from JSON. A null data object is left
        /// null, so check it before reading verifyResult.
        /// </summary>
        public int FromJsonString(string json)
        {
            try
            {
                VerifyTimeStampOut ver = (VerifyTimeStampOut)JsonConvert.DeserializeObject(json, typeof(VerifyTimeStampOut));
                HxUtil.PropertiesCopy(this, ver);
                return 0;
            }
            catch
            {
                return -1;
            }

        }
    }
}
