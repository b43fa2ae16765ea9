using System;
using System.Text;

namespace Fennovan.JalsaVel.Online
{
    /// <summary>
    /// https://stackoverflow.com/questions/846487/how-to-get-uri-escapedatastring-to-comply-with-rfc-3986
    /// </summary>
    public static class UriRFC3986Encoding
    {
        /// <summary>
        /// Uri.EscapeDataString under RFC 2396 may leave these characters unescaped; RFC 3986 wants
        /// them percent-encoded.
        /// </summary>
        static readonly string[] UriRfc3986CharsToEscape = new[] { "!", "*", "'", "(", ")" };

        public static string EscapeUriDataStringRfc3986(string value)
		{
			// Start with RFC 2396 escaping by calling the .NET method to do the work.
			// This MAY sometimes exhibit RFC 3986 behavior (according to the documentation).
			// If it does, the escaping we do that follows it will be a no-op since the
			// characters we search for to replace can't possibly exist in the string.
			var escaped = new StringBuilder(Uri.EscapeDataString(value));

			// Upgrade the escaping to RFC 3986, if necessary.
			for (int i = 0; i < UriRfc3986CharsToEscape.Length; i++)
			{
				// Each character becomes its uppercase hex escape, e.g. "(" becomes "%28".
				escaped.Replace(UriRfc3986CharsToEscape[i], Uri.HexEscape(UriRfc3986CharsToEscape[i][0]));
			}

			// Return the fully-RFC3986-escaped string.
			return escaped.ToString();
		}
    }
}
