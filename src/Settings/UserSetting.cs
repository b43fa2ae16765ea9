namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// One reading preference held by UserSettings; the value is kept in memory until
    /// UserSettings.Save writes it.
    /// </summary>
    public class UserSetting<T>
    {
        public T Setting { get; set; }

        public UserSetting(T setting)
        {
            Setting = setting;
        }
    }
}
