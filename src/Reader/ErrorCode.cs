namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Application errors that ErrorHandler shows; the values index its message table, so they
    /// run from 0.
    /// </summary>
    public enum ErrorCode
    {
        UnknownError = 0,
        FailureToCopyDocumentToLibrary,
        FailureToSaveAnnotations
    }
}
