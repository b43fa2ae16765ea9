/*
 * Joins its parameters into an application/x-www-form-urlencoded body of name=value pairs
 * separated by ampersands, encoded as UTF-8 bytes. CloudService.GenerateCloudRequest writes these
 * bytes as the request body.
 */
using System.Linq;
using System.Text;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class CloudParameterSet
    {
        private readonly CloudParameter[] m_parameters;
        
        public CloudParameterSet(CloudParameter[] parameters)
        {
            this.m_parameters = parameters;
        }

        public byte[] GeneratePostData()
        {
            if (m_parameters.Length < 0)
                return null;

            StringBuilder stringBuilder = new StringBuilder();
            // For the pairs (a, 1) and (b, 2), the first is appended bare and the loop adds &b=2,
            // giving a=1&b=2.
            stringBuilder.Append(m_parameters[0].GenerateParamString());

            // iterate the remaining parameters
            for (int i = 1; i < m_parameters.Length; ++i)
            {
                stringBuilder.Append(@"&");
                stringBuilder.Append(m_parameters[i].GenerateParamString());
            }

            return Encoding.UTF8.GetBytes(stringBuilder.ToString());
        }
    }
}
