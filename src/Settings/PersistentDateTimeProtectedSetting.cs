/*
 * Stores a DateTime as protected UTF-8 text; Write(null) removes the setting and Read returns null
 * when it is missing.
 */
using System;
using System.Configuration;
using System.Text;

namespace Fennovan.JalsaVel.Settings
{
    public class PersistentDateTimeProtectedSetting : PersistentProtectedSetting
    {
        public PersistentDateTimeProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy) : base(config, settingName, additionalEntropy)
        {
        }

        public DateTime? Read()
        {
            byte[] value = ReadValue();

            if (value == null)
            {
                return null;
            }

            DateTime date;

            // Text that does not parse under the current culture reads back as null instead of
            // throwing.
            if (!DateTime.TryParse(Encoding.UTF8.GetString(value), out date))
            {
                return null;
            }

            return date;
        }

        public void Write(DateTime? date)
        {
            if (date == null)
            {
                WriteValue(null);
                return;
            }

            // DateTime's ToBinary can return negative values for this Long that seem to be unsupported on Windows Registry.
            byte[] value = Encoding.UTF8.GetBytes(date.ToString());
            // ToString uses the current culture's general format, which drops fractional seconds
            // and the DateTimeKind, so Read returns the time to the second with an unspecified
            // kind.
            WriteValue(value);
        }
    }
}
