namespace SoltaVex.Core
{
    /// <summary>
    /// The outcome of a web request by its response code (see UnityWebRequestExtensions.GetResponseCategory).
    /// </summary>
    public enum WebRequestStatus
    {
        Incomplete,
        SystemError,
        InformationalResponse,
        Success,
        Redirection,
        ClientError,
        ServerError,
        UnknownError
    }
}
