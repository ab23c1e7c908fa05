namespace Microsoft.Shell
{
    /// <summary>
    /// Window message ids, the message type of NativeMethods.MessageHandler; no message is handled.
    /// </summary>
    internal enum WM
    {
    }
}
