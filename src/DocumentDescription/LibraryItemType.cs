namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The kinds of library item: an opened book, a book that could not be opened, and a book link.
    /// </summary>
    public enum LibraryItemType
    {
        Document,
        UnloadedDocument,
        BookLink
    }
}
