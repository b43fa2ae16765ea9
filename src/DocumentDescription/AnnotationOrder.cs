namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The orders in which the annotations of a book can be listed.
    /// </summary>
    public enum AnnotationOrder
    {
        ByLocation,
        ByDate
    }
}
