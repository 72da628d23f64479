namespace Jalnovel.WPF.Resources.Controls
{
    /// <summary>
    /// The states a StatusBox shows.
    /// </summary>
    public enum StatusBoxStatusName
    {
        IDLE,
        CONNECTED,
        DISCONNECTED,
        Red,
        Amber,
        Green
    }
}
