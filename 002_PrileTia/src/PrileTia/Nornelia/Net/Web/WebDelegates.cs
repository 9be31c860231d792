namespace PrileTia.Nornelia.Net.Web
{
    public delegate void WebResponseCallback(GenericWebResponse response);

    /// <summary>
    /// Returns whether the error was handled.
    /// </summary>
    public delegate bool WebErrorCallback(GenericWebErrorResponse response);

    public delegate void WebGlobalErrorCallback(GenericWebRequest request, string error);

    public delegate void MessageCallback(string message);
}
