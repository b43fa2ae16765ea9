namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The sort orders of the library. The values run 0 to 3, because the library page indexes its
    /// menu items and combo box by them.
    /// </summary>
    public enum DocumentLibraryOrder
    {
        ByTitle = 0,
        ByAuthor = 1,
        ByAddedDate = 2,
        ByExpiredDate = 3
    }
}
