/*
 * Stores a long as protected UTF-8 decimal text; Write(null) removes the setting, and Read returns
 * null when it is missing or its text will not parse.
 */
using System.Configuration;
using System.Text;

namespace Fennovan.JalsaVel.Settings
{
    public class PersistentLongProtectedSetting : PersistentProtectedSetting
    {
        public PersistentLongProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy) : base(config, settingName, additionalEntropy)
        {
        }

        public long? Read()
        {
            byte[] value = ReadValue();

            if (value == null)
            {
                return null;
            }

            long longValue;

            if (!long.TryParse(Encoding.UTF8.GetString(value), out longValue))
            {
                return null;
            }

            return longValue;
        }

        public void Write(long? settingValue)
        {
            if (settingValue == null)
            {
                WriteValue(null);
                return;
            }

            // Formatting and the long.TryParse in Read both use the current culture.
            byte[] value = Encoding.UTF8.GetBytes(settingValue.ToString());
            WriteValue(value);
        }
    }
}
