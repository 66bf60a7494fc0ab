// Stand-in for the Tencent COS SDK (not served): the two failures the SDK reports (no answer / an error answer).
namespace COSXML.CosException;

public class CosClientException : Exception
{
    public CosClientException(string message, Exception inner) : base(message, inner) { }
}

public class CosServerException : Exception
{
#pragma warning disable IDE1006 // the SDK's own member names
    public int statusCode { get; }
    public string errorCode { get; }
    public string errorMessage { get; }
#pragma warning restore IDE1006

    public CosServerException(int statusCode, string errorCode, string errorMessage, Exception inner)
        : base($"{statusCode} {errorCode} {errorMessage}", inner)
    {
        this.statusCode = statusCode;
        this.errorCode = errorCode;
        this.errorMessage = errorMessage;
    }
}
