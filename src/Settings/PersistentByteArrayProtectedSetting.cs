/*
 * Typed wrapper over PersistentProtectedSetting for raw bytes: Read returns the decrypted bytes,
 * or null when nothing is stored, and Write stores them, with null removing the setting.
 */
using System.Configuration;

namespace Fennovan.JalsaVel.Settings
{
    public class PersistentByteArrayProtectedSetting : PersistentProtectedSetting
    {
        public PersistentByteArrayProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy) : base(config, settingName, additionalEntropy)
        {
        }

        public byte[] Read()
        {
            return ReadValue();
        }

        public void Write(byte[] data)
        {
            WriteValue(data);
        }
    }
}
