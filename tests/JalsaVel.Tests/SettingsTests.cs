/*
 * Tests three settings helpers: a protected string setting kept in a temporary configuration file,
 * a range setting that clamps assigned values, and the lookup of sync server addresses by index.
 * The protected-setting test writes through one Configuration, then reopens the file and reads
 * through a second instance, so the read can only succeed from what reached disk.
 */
using System;
using System.Configuration;
using System.IO;
using Fennovan.JalsaVel.Settings;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Both setting instances get these same bytes, so the writer and the reader match.
        /// </summary>
        private static readonly byte[] s_entropy = { 1, 2, 3 };

        /// <summary>
        /// Maps any file path as the exe configuration, so the test works on its own file.
        /// </summary>
        private static Configuration OpenConfiguration(string path)
        {
            var fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = path;
            return ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
        }

        [Fact]
        public void ProtectedStringIsStoredEncryptedReadBackFromTheFileAndRemovedWhenEmpty()
        {
            // A GUID name keeps parallel runs apart, and the finally block deletes the file even
            // when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            try
            {
                new PersistentStringProtectedSetting(OpenConfiguration(path), "Token", s_entropy).Write("secret-token");

                Configuration reopened = OpenConfiguration(path);
                // The raw file text must not hold the plain value.
                Assert.DoesNotContain("secret-token", File.ReadAllText(path));
                var setting = new PersistentStringProtectedSetting(reopened, "Token", s_entropy);
                Assert.Equal("secret-token", setting.Read());

                // An empty write removes the key instead of storing an empty value, so both the
                // entry and Read give null.
                setting.Write(String.Empty);
                Assert.Null(reopened.AppSettings.Settings["Token"]);
                Assert.Null(setting.Read());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RangeSettingStopsAtItsBounds()
        {
            // Assigning 5 gives 4 and assigning -1 gives 0, so the bounds here are 0 and 4.
            var setting = new IndividualRangeSetting(0, 4, 1);

            setting.Setting = 5;
            Assert.Equal(4, setting.Setting);
            Assert.True(setting.IsSettingAtMax);

            setting.Setting = -1;
            Assert.Equal(0, setting.Setting);
            Assert.True(setting.IsSettingAtMin);
        }

        [Fact]
        public void SyncServerIsFoundByItsPreferencesIndex()
        {
            Assert.Equal("https://cloudsync.example/", AppSettings.GetCloudServer(0));
            Assert.Equal("https://tim.cloudsync.example/", AppSettings.GetCloudServer(2));
        }
    }
}
