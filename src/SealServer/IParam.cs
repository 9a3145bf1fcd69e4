using System.IO;

namespace SealServer
{
    /// <summary>
    /// A request sent by CSealService.ServiceCall: the text returned is the request body.
    /// </summary>
    public interface IParamIn
    {
        string ToParamInStream();
    }

    /// <summary>
    /// A reply read by CSealService.ServiceCall from the response stream. Returns 0 when the
    /// reply was read (and, where the reply is signed, its signature checked).
    /// </summary>
    public interface IParamOut
    {
        int ParseParamOutStream(Stream res);
    }

    /// <summary>
    /// A JSON request sent by CSealService.ServiceCallByJson.
    /// </summary>
    public interface IParamInJson
    {
        string ToJsonString();
    }

    /// <summary>
    /// A JSON reply. Returns 0 when the text was read, -1 when it could not be.
    /// </summary>
    public interface IParamOutJson
    {
        int FromJsonString(string json);
    }
}
