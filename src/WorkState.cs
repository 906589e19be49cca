namespace YourTube.Downloader
{
    /// <summary>
    /// The stages of one list item. The Request states are signals for the list that owns the item.
    /// </summary>
    public enum WorkState
    {
        Initializing,
        Ready,
        Downloading,
        Converting,
        Completed,
        Cancelled,
        RequestDelete,
        RequestEdit,
        RequestExpand
    }
}
