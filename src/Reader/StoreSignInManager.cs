/*
 * Holds one set of store sign-in parameters until they are taken. GetSignInParameters returns them
 * and clears them, so a second call gets null. When the server URL resource is null or empty,
 * SetSignInParameters leaves the stored value unchanged.
 */
using System;

namespace Fennovan.JalsaVel.Reader
{
    public class StoreSignInManager
    {
        private SignInParameters m_signInParameters;

        public void SetSignInParameters(string userId, string password)
        {
            var url = App.GetString("StoreSignInServerUrl");
            
            if (String.IsNullOrEmpty(url))
            {
                return;
            }
            m_signInParameters = new SignInParameters(url, userId, password);
        }

        public SignInParameters GetSignInParameters()
        {
            var signInParameters = m_signInParameters;
            m_signInParameters = null;
            return signInParameters;
        }
    }
}
