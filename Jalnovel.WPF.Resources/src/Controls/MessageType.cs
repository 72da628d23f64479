namespace Jalnovel.WPF.Resources.Controls
{
    /// <summary>
    /// The kind of message a MessageWindow shows; names that mean the same thing share a value.
    /// </summary>
    public enum MessageType
    {
        Information,
        INFORMATION = Information,
        Warning,
        WARNING = Warning,
        Error,
        AllGood
    }
}
