/*
 * One form field for a cloud POST body. The name is kept as given and the value is
 * percent-escaped, so a value of "a b" becomes a%20b.
 */
using System;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class CloudParameter
    {
        private readonly string m_parameterName;
        private readonly string m_parameterValue;

        public CloudParameter(string paramName, string paramValue)
        {
            m_parameterName = paramName;
            m_parameterValue = paramValue;
        }

        public string GenerateParamString()
        {
            return m_parameterName + "=" + Uri.EscapeDataString(m_parameterValue);
        }
    }
}
