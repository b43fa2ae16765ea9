namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The kinds of DRM permission a licence grants. The values run 0 to n-1 without gaps,
    /// because PermissionSet indexes its arrays by them.
    /// </summary>
    public enum PermissionType
    {
        Display = 0,
        Excerpt,
        Print
    }
}
