/*
 * Holds the analytics login credentials (user id, HMAC, refresh token and expiration) and mirrors
 * them in PersistentSettings so that a later run can rebuild them. CreateNewInstance copies a
 * freshly received AnalyticsAccessToken into the settings and wraps it, and
 * RetrieveCurrentInstance rebuilds it from those settings. ClearCurrentInstance and
 * ResetRefreshToken blank stored values, which makes the next RetrieveCurrentInstance return null.
 */
using System;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class HmacAccessToken
    {
        private readonly string m_userId;
        private readonly string m_hmac;
        /// <summary>
        /// Kept as received so it can be handed out unchanged through Expiration; m_expiration is
        /// the parsed form.
        /// </summary>
        private readonly string m_expirationString;
        private readonly DateTime m_expiration;
        /// <summary>
        /// Not readonly because ResetRefreshToken clears it.
        /// </summary>
        private string m_refreshToken;

        public string UserId
        {
            get { return m_userId; }
        }

        public string Hmac
        {
            get { return m_hmac; }
        }

        public string Expiration
        {
            get { return m_expirationString; }
        }

        public string RefreshToken
        {
            get { return m_refreshToken; }
        }

        /// <summary>
        /// True up to and including the expiration instant; both sides are UTC.
        /// </summary>
        public bool IsValid
        {
            get { return DateTime.UtcNow <= m_expiration; }
        }

        private HmacAccessToken(string userId, string hmac, string refreshToken, string expiration)
        {
            m_userId = userId;
            m_hmac = hmac;
            m_refreshToken = refreshToken;
            m_expirationString = expiration;

            long expirationValue;

            // The text is milliseconds since the Unix epoch, so "86400000" means one day after the
            // epoch; values outside DateTime's range make AddMilliseconds throw.
            if(!long.TryParse(m_expirationString, out expirationValue))
            {
                throw new ArgumentException("The \"expiration\" parameter in the constructor of HmacAccessToken cannot be parsed as a long.");
            }

            m_expiration = AppSettings.UnixEpoch.AddMilliseconds(expirationValue);
        }

        /// <summary>
        /// The HmacAccessToken is saved to the static persistent settings.
        /// </summary>
        /// <returns>An instance of the class.</returns>
        public static HmacAccessToken CreateNewInstance(AnalyticsAccessToken analyticsAccessToken)
        {
            string userId = analyticsAccessToken.UserId;
            string hmac = analyticsAccessToken.Hmac;
            string refreshToken = analyticsAccessToken.RefreshToken;
            string expiration = analyticsAccessToken.Expiration;

            // The settings are written before the constructor parses the expiration, so an
            // unparsable expiration is still stored and then throws here, and
            // RetrieveCurrentInstance later returns null for it.
            PersistentSettings.Instance.AnalyticsAccessUserId = userId;
            PersistentSettings.Instance.AnalyticsAccessHmac = hmac;
            PersistentSettings.Instance.AnalyticsRefreshToken = refreshToken;
            PersistentSettings.Instance.AnalyticsAccessLoginExpiration = expiration;

            return new HmacAccessToken(userId, hmac, refreshToken, expiration);
        }

        /// <summary>
        /// Returns null if the previous one wasn't saved correctly for any reason.
        /// </summary>
        public static HmacAccessToken RetrieveCurrentInstance()
        {
            string userId = PersistentSettings.Instance.AnalyticsAccessUserId;
            string hmac = PersistentSettings.Instance.AnalyticsAccessHmac;
            string refreshToken = PersistentSettings.Instance.AnalyticsRefreshToken;
            string expiration = PersistentSettings.Instance.AnalyticsAccessLoginExpiration;

            // All four must be non-empty; any blank value, as left by ClearCurrentInstance or
            // ResetRefreshToken, means there is no current token.
            if(String.IsNullOrEmpty(userId) ||
                String.IsNullOrEmpty(hmac) ||
                String.IsNullOrEmpty(refreshToken) ||
                String.IsNullOrEmpty(expiration))
            {
                return null;
            }

            // A parse or range failure in the constructor is swallowed and treated as no saved
            // token.
            try
            {
                return new HmacAccessToken(userId, hmac, refreshToken, expiration);
            }
            catch(Exception)
            {

            }

            return null;
        }

        /// <summary>
        /// Blanks the stored values instead of removing them; instances already created keep their
        /// in-memory copies.
        /// </summary>
        public static void ClearCurrentInstance()
        {
            PersistentSettings.Instance.AnalyticsRefreshToken = String.Empty;
            PersistentSettings.Instance.AnalyticsAccessUserId = String.Empty;
            PersistentSettings.Instance.AnalyticsAccessHmac = String.Empty;
            PersistentSettings.Instance.AnalyticsAccessLoginExpiration = String.Empty;
        }

        /// <summary>
        /// Clears the refresh token both here and in the settings; this instance still reports
        /// IsValid by its expiration, but RetrieveCurrentInstance returns null from then on.
        /// </summary>
        public void ResetRefreshToken()
        {
            m_refreshToken = String.Empty;
            PersistentSettings.Instance.AnalyticsRefreshToken = String.Empty;
        }
    }
}
