using System;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Obtains, holds and drops the analytics access token.
    /// </summary>
    public class AccessTokenKeeper
    {
        public HmacAccessToken Token
        {
            get { throw new NotImplementedException(); }
        }

        public void RenewToken()
        {
            throw new NotImplementedException();
        }

        public void SyncRenewToken(AnalyticsDataContainer dataContainer)
        {
            throw new NotImplementedException();
        }

        public void ResetToken()
        {
            throw new NotImplementedException();
        }
    }
}
