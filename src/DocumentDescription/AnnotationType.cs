namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The kinds of annotation: a bookmark, a highlight, or a highlight with a note.
    /// </summary>
    public enum AnnotationType
    {
        Bookmark,
        Highlight,
        Note
    }
}
