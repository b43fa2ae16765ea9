/*
 * Stores text as protected UTF-8 bytes.
 */
using System.Configuration;
using System.Text;

namespace Fennovan.JalsaVel.Settings
{
    public class PersistentStringProtectedSetting : PersistentProtectedSetting
    {
        public PersistentStringProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy) : base(config, settingName, additionalEntropy)
        {
        }
        public string Read()
        {
            byte[] value = ReadValue();

            if (value == null)
            {
                return null;
            }

            return Encoding.UTF8.GetString(value);
        }

        public void Write(string stringValue)
        {
            // An empty string is treated like null and removes the setting, so it reads back as
            // null, never as an empty string.
            if (string.IsNullOrEmpty(stringValue))
            {
                WriteValue(null);
                return;
            }

            byte[] value = Encoding.UTF8.GetBytes(stringValue);
            WriteValue(value);
        }
    }
}
