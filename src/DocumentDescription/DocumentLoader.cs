using System;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Opens a book file in the reading engine, asking the user for its password when it needs one.
    /// </summary>
    public class DocumentLoader
    {
        private readonly string m_uri;
        private readonly string m_mimeType;
        private readonly bool m_promptForPassword;

        public DocumentLoader(string uri, string mimeType, bool promptForPassword)
        {
            m_uri = uri;
            m_mimeType = mimeType;
            m_promptForPassword = promptForPassword;
        }

        public DocumentPassword Password { get; set; }

        public DocLoadResult Result { get; private set; }

        public IntPtr Load()
        {
            throw new NotImplementedException();
        }
    }
}
