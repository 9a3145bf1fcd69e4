using System;

namespace SealServer
{
    /// <summary>
    /// Request whose FromJsonString returns a GetSignjudgmentOut rather than this type, so it
    /// parses a response, not a request.
    /// </summary>
    public class GetSignrevokedIn : SignJuanParam
    {
        private String LogId;
        /// <summary>
        /// 第三方系统唯一标示
        /// </summary>
        public String logId
        {
            get
            {
                return this.LogId;
            }
            set
            {
                this.LogId = value;
            }
        }

        #region 序列化反序列化
        /// <summary>
        /// 将本实体对象序列化成 JSON 文本串
        /// </summary>
        /// <returns>序列化后的 JSON 文本串</returns>
        public String ToJsonString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// 从 JSON 文本串反序列化该标准 信 类
        /// </summary>
        /// <param name="json">JSON 文本串</param>
        /// <returns>反序列化后的会话对象</returns>
        public GetSignjudgmentOut FromJsonString(String json)
        {
            // Instance method that ignores this object's state; it only converts the given text.
            try
            {
                return (GetSignjudgmentOut)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(GetSignjudgmentOut));
            }
            catch
            {
                // A parse error gives an empty GetSignjudgmentOut instead of an exception.
                return new GetSignjudgmentOut();
            }
        }
        #endregion
    }
}
