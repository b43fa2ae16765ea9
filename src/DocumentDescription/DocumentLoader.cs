using System;
using System.Text;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Opens a book file in the reading engine. A book that needs a password is opened with the
    /// one given beforehand or, when the loader may prompt, with one that the user types in; the
    /// password that opened it is kept for the book's record.
    /// </summary>
    public class DocumentLoader
    {
        private static readonly DocLoadErrorActionDictionary s_errorActions;

        private readonly string m_uri;
        private readonly string m_mimeType;
        private readonly bool m_promptForPassword;

        static DocumentLoader()
        {
            s_errorActions = new DocLoadErrorActionDictionary();
            s_errorActions.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_DOC_PASSWORD", DocLoadError.PasswordRequired));
            s_errorActions.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_DOC_PASSHASH", DocLoadError.PassHashRequired));
            s_errorActions.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_DRM", DocLoadError.NoLicense));
            s_errorActions.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_", DocLoadError.BadFile));
        }

        /// <param name="uri">The URI of the book file.</param>
        /// <param name="mimeType">The MIME type of the book.</param>
        /// <param name="promptForPassword">True to ask the user when the book needs a password
        /// that was not given.</param>
        public DocumentLoader(string uri, string mimeType, bool promptForPassword)
        {
            m_uri = uri;
            m_mimeType = mimeType;
            m_promptForPassword = promptForPassword;
            Result = DocLoadResult.LoadError;
        }

        /// <summary>
        /// The password to open the book with, set before Load when it is known; after Load, the
        /// password that opened it, or null if it needed none.
        /// </summary>
        public DocumentPassword Password { get; set; }

        /// <summary>
        /// The outcome of the last Load.
        /// </summary>
        public DocLoadResult Result { get; private set; }

        /// <summary>
        /// Returns the native document, or IntPtr.Zero if the book did not open (see Result). The
        /// caller owns the document and disposes it.
        /// </summary>
        public IntPtr Load()
        {
            IntPtr document = NativeCommandExecutor.Instance.OpenDocument(m_uri, m_mimeType);
            DocumentPassword given = Password;
            Password = null;
            bool givenTried = false;

            while (true)
            {
                string error = GetError(document);
                if (error.Length == 0)
                {
                    Result = DocLoadResult.Success;
                    return document;
                }

                RmsdkErrorAction<DocLoadError> action = s_errorActions.GetErrorAction(error);
                DocLoadError loadError = action != null ? action.Error : DocLoadError.BadFile;
                DocumentPassword answer = null;
                if (loadError == DocLoadError.PasswordRequired || loadError == DocLoadError.PassHashRequired)
                {
                    if (!givenTried && given != null && given.IsSet)
                    {
                        answer = given;
                    }
                    else if (m_promptForPassword)
                    {
                        answer = loadError == DocLoadError.PasswordRequired ? AskForPassword() : AskForPassHash();
                    }
                    givenTried = true;
                }

                if (answer == null)
                {
                    NativeCommandExecutor.Instance.DisposeDocument(document);
                    Password = null;
                    Result = loadError == DocLoadError.BadFile ? DocLoadResult.LoadError : DocLoadResult.LockedFile;
                    return IntPtr.Zero;
                }

                Password = answer;
                DocumentSimplePassword simplePassword = answer as DocumentSimplePassword;
                DocumentPassHashCredentials passHash = answer as DocumentPassHashCredentials;
                if (simplePassword != null)
                {
                    NativeCommandExecutor.Instance.SetDocumentPassword(document, simplePassword.Text);
                }
                else if (passHash != null)
                {
                    NativeCommandExecutor.Instance.SetDocumentPassHash(document, passHash.Username, passHash.Password);
                }
                else
                {
                    // A password of a kind this book cannot use: ask again or give up.
                    given = null;
                }
            }
        }

        private static string GetError(IntPtr document)
        {
            StringBuilder buffer = new StringBuilder(NativeCommandExecutor.Instance.GetDocumentErrorSize(document) + 2);
            NativeCommandExecutor.Instance.GetDocumentError(document, buffer, buffer.Capacity);
            return buffer.ToString();
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        private static DocumentPassword AskForPassword()
        {
            PasswordDialogBox dialog = new PasswordDialogBox();
            return dialog.ShowDialog() == true ? new DocumentSimplePassword(dialog.Password) : null;
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        private static DocumentPassword AskForPassHash()
        {
            PassHashDialogBox dialog = new PassHashDialogBox();
            return dialog.ShowDialog() == true ? new DocumentPassHashCredentials(dialog.Username, dialog.Password) : null;
        }
    }
}
