/*
 * Packs a sign-in request as a URL plus a UTF-8 body. The body is built by filling the
 * StoreSignInContent resource template with the URL-encoded user id and password, so characters
 * such as & or = in them are escaped.
 */
using System;
using System.Text;
using System.Web;

namespace Fennovan.JalsaVel.Reader
{
    public class SignInParameters
    {
        private readonly string m_url;
        public string Url {get {return m_url;}}

        private readonly byte[] m_postPayload;
        public byte[] PostPayload {get {return m_postPayload;}}

        public SignInParameters( string url, string userId, string password )
        {
            m_url = url;
            var content = String.Format(App.GetString("StoreSignInContent"), HttpUtility.UrlEncode(userId), HttpUtility.UrlEncode(password));
            m_postPayload = Encoding.UTF8.GetBytes(content);
        }
    }
}
