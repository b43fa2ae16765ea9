#region Using directives

using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;
#endregion
namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Implements an error handler that centralizes the functionality for providing error specific messages.
    /// </summary>
    public class ErrorHandler
    {
        /// <summary>
        /// RMSDK warning error code prefix.
        /// </summary>
        private const string c_rmsdkWarningPrefix = "W_";

        /// <summary>
        /// The format of displaying the error message.
        /// </summary>
        private const string c_errorMessageMask = "{0}\n\n[{1}/{2}]";

        /// <summary>
        /// Leter E
        /// </summary>
        private const string c_generalErrorIdentifier = "E";

        /// <summary>
        /// Leter F
        /// </summary>
        private const string c_fulfillmentErrorIdentifier = "F";

        /// <summary>
        /// Leter A
        /// </summary>
        private const string c_activationErrorIdentifier = "A";

        /// <summary>
        /// Letters AF
        /// </summary>
        private const string c_activationForFulfillmentErrorIdentifier = "AF";

        /// <summary>
        /// The letter R, for RMSDK.
        /// </summary>
        private const string c_rmsdkErrorIdentifier = "R";

        /// <summary>
        /// Ignorable RMSDK error codes.
        /// </summary>
        private static readonly string[] s_ignorableRmsdkErrorCodes = new string[] {"W_PKG_BKMK_INVALID"};

        /// <summary>
        /// The singleton error handler instance.
        /// </summary>
        private static ErrorHandler s_instance = new ErrorHandler();

        /// <summary>
        /// Accesses the single application-wide message hander.
        /// </summary>
        public static ErrorHandler Instance { get { return s_instance; } }

        /// <summary>
        /// The error messages in the resource files, indexed by error codes.
        /// </summary>
        private string[] m_errorMessages;

        /// <summary>
        /// Allows to ignore certain RMSDK errors, based on policy.
        /// </summary>
        private bool m_ignoreNextRmsdkError = false;

        /// <summary>
        /// Constructor.
        /// </summary>
        private ErrorHandler()
        {
            // Preload all error messages
            m_errorMessages = new string[Enum.GetValues(typeof(ErrorCode)).Length];
            // Only these codes are filled in; other ErrorCode values keep a null message, which
            // formats as an empty string.
            m_errorMessages[(int)ErrorCode.UnknownError] = App.GetString("UnknownErrorMessage");
            m_errorMessages[(int)ErrorCode.FailureToCopyDocumentToLibrary] = App.GetString("FailureToCopyDocumentToLibraryErrorMessage");
            m_errorMessages[(int)ErrorCode.FailureToSaveAnnotations] = App.GetString("FailureToSaveAnnotationsErrorMessage");
        }

        /// <summary>
        /// Check if the RMSDK error message specified is really a warning.
        /// </summary>
        /// <param name="fullErrorMsg">the error message</param>
        /// <returns>true if the error message is really a warning; false otherwise</returns>
        public static bool IsRmsdkWarningMessage(string fullErrorMsg)
        {
            // Case-sensitive prefix test, and fullErrorMsg must not be null.
            return fullErrorMsg.StartsWith(c_rmsdkWarningPrefix);
        }

        /// <summary>
        /// Displays an App error message to the user.
        /// </summary>
        /// <param name="code">the error code</param>
        public void ShowAppErrorMessage(ErrorCode code)
        {
            int errorCode = (int)code;
            // With the mask, a general error shows as "<message>\n\n[E/<int code>]".
            ShowErrorMessage(String.Format(c_errorMessageMask, m_errorMessages[errorCode], c_generalErrorIdentifier, errorCode));
        }

        /// <summary>
        /// Displays a fulfillment error message to the user.
        /// </summary>
        /// <param name="message">the error message</param>
        /// <param name="errorCode">the fulfillment error code</param>
        public void ShowFulfillmentErrorMessage(String message, FulfillmentError errorCode)
        {
            ShowErrorMessage(String.Format(c_errorMessageMask, message, c_fulfillmentErrorIdentifier, (int)errorCode));
        }

        /// <summary>
        /// Displays an activation error message to the user.
        /// </summary>
        /// <param name="message">the error message</param>
        /// <param name="errorCode">the activation error code</param>
        /// <param name="activationForFulfillment">whether this is an activation error related to fulfillment (true) or just a plain activation (false)</param>
        public void ShowActivationErrorMessage(String message, ActivationError errorCode, bool activationForFulfillment)
        {
            // "AF" separates activation failures started by fulfilment from plain activation
            // failures with the same number.
            ShowErrorMessage(String.Format(c_errorMessageMask, message, activationForFulfillment ? c_activationForFulfillmentErrorIdentifier : c_activationErrorIdentifier, (int)errorCode));
        }

        /// <summary>
        /// A call to ignore the next RMSDK error, if it is judged ignorable. Callers of this
        /// method should use this when they initiate actions that give context to certain 
        /// RMSDK errors.
        /// </summary>
        public void IgnoreNextRmsdkError()
        {
            // The flag covers one later error only; ShowRmsdkErrorMessage clears it whether or not
            // that error matches.
            m_ignoreNextRmsdkError = true;
        }

        /// <summary>
        /// Disable the request to ignore the next apparent RMSDK error.
        /// </summary>
        public void DoNotIgnoreNextRmsdkError()
        {
            m_ignoreNextRmsdkError = false;
        }

        /// <summary>
        /// Displays an RMSDK error message to the user. This method should only be called on debug builds. On release
        /// builds it will be compiled out.
        /// </summary>
        /// <param name="message">the error message</param>
        [Conditional("DEBUG")]
        public void ShowRmsdkErrorMessage(String message)
        {
            // The message is scanned even when it ends up ignored, because the code is needed for
            // the displayed text.
            string errorCode = FindRmsdkErrorCode(message); 
            if (m_ignoreNextRmsdkError) {
                
                // Done with this, we only ignore one error at a time
                m_ignoreNextRmsdkError = false;

                // Found one, and it is on the list, just return
                if (s_ignorableRmsdkErrorCodes.Any(e => message.StartsWith(e))) {
                    
                    // Not an error, we already disabled it.
                    return;
                }
            }
            // The dialog shows only the leading code, for example "E_AUTH_FAILED" from
            // "E_AUTH_FAILED ...", and never the rest of the text.
            ShowErrorMessage(String.Format(c_errorMessageMask, App.GetString("RmsdkErrorMessage"), c_rmsdkErrorIdentifier, errorCode));
        }

        /// <summary>
        /// Looks for the error code in the RMSDK's error string.
        /// </summary>
        /// <param name="errorMessage">the RMSDK's error message</param>
        /// <returns>an error code composed of characters and underscores</returns>
        private string FindRmsdkErrorCode(string errorMessage)
        {
            // Collects the leading run of uppercase letters and underscores and stops at the first
            // other character.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < errorMessage.Length; i++)
            {
                if (errorMessage[i] != '_' && (!Char.IsLetter(errorMessage[i]) || !Char.IsUpper(errorMessage[i])))
                {
                    // A message starting with a digit or lowercase letter gives an empty code.
                    return sb.ToString();
                }
                
                sb.Append(errorMessage[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Displays an internal error message. This is a static method that can be called before an instance of this
        /// class has been constructed.
        /// </summary>
        /// <param name="errorMessage">the error message</param>
        public static void ShowErrorMessage(String errorMessage)
        {
            // BeginInvoke queues the dialog, so this returns at once and can be called from any
            // thread.
            Application.Current.Dispatcher.BeginInvoke(
            new Action(() =>
                {
                    new AppMessageDialogBox(App.GetString("FennovanErrorMessageCaption"), errorMessage)
                        {Owner = Application.Current.MainWindow}.ShowDialog();
                }));
        }
    }
}
