namespace DalviTec.Helpers
{
    /// <summary>
    /// A page of a carousel as its tab shows it.
    /// </summary>
    public interface ITabProvider
    {
        string Title { get; set; }
        string ImageSource { get; set; }
    }
}
