/*
 * Central place for the app's fixed names and locations: lazily created per-user data folders, a
 * documents folder, registry keys under the current user's hive, pack URIs for bundled images, a
 * short list of sync server addresses and Unix-epoch time conversions. Each getter backed by an
 * s_...Path field combines the local application-data folder, BaseDataFolder and a fixed subfolder
 * through CreateDataFolder, creates the directory on first use and caches the result.
 * BaseDataFolder and the registry root both come from App.GetString, so the string resources must
 * be loadable before any of these members is read. ConvertFileToResUri builds on ResourcesPath,
 * and CreateDrawingFilename builds on DrawingsPath.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.Reader;
using Microsoft.Win32;

namespace Fennovan.JalsaVel.Settings
{
    public static class AppSettings
    {
        /// <summary>
        /// Pack URI prefix for resources compiled into the named assembly; GetBitmapFromAssets
        /// appends the asset name directly, so the name may include subfolders separated by '/'.
        /// </summary>
        private const string c_assetPath = "pack://application:,,,/SYTEFEN;component/Assets/";
        private const string c_annotationsFolder = "Annotations";
        private const string c_contentRecordsFolder = "Records";
        private const string c_coversFolder = "Covers";
        private const string c_drawingsFolder = "Drawings";
        private const string c_settingsFolder = "Settings";
        private const string c_traceFolder = "Traces";
        private const string c_analyticsDataFolder = "Data";
        private const string c_resourcesFolder = "resources";
        private const string c_extraCommonFilesFolder = "extra";
        private const string c_extraRecordsFolder = "ExtraRecords";
        private const string c_bookLinkRecordsFolder = "BookLinks";
        private const string c_workingFolder = "Working";
        private const string c_temporaryFolder = "Temporary";
        /// <summary>
        /// ConvertFileToResUri adds one of these per directory level to climb from ResourcesPath up
        /// to the drive root.
        /// </summary>
        private const string c_parentFolderIndicator = "..";
        private const int c_leftPanelAnimationDuration = 250;
        /// <summary>
        /// Registry paths are relative to HKEY_CURRENT_USER; the app-specific segment from
        /// App.GetString goes between this prefix and any subkey.
        /// </summary>
        private const string c_baseRegistryPath = @"Software\";
        private const string c_appRegistryKey = "App";
        /// <summary>
        /// The leading backslash lets it be appended straight after the app segment in
        /// ActivationRegistryPath.
        /// </summary>
        private const string c_activationRegistryKey = @"\A";
        private const string c_userStyleFilename = "userStyle.css";
        private const string c_placeholderText = "[placeholder]";
        /// <summary>
        /// Composite format whose only argument is the page number, so page 7 gives "Page7.png".
        /// </summary>
        private const string c_drawingFilename = "Page{0}.png";
        private const string c_tempDrawing = "TempDrawing.png";

        /// <summary>
        /// UTC midnight at the start of 1970, set once in the static constructor.
        /// </summary>
        private static readonly DateTime s_unixEpoch;

        /// <summary>
        /// Indexed by GetCloudServer and filled once in the static constructor.
        /// </summary>
        private static readonly string[] s_cloudServers;
        private static string s_annotationsPath;
        private static string s_contentRecordsPath;
        private static string s_extraRecordsPath;
        private static string s_bookLinkRecordsPath;
        private static string s_coversPath;
        private static string s_drawingsPath;
        private static string s_settingsPath;
        private static string s_tracePath;
        private static string s_workingPath;
        private static string s_temporaryPath;
        private static string s_analyticsDataPath;
        private static string s_resourcesPath;
        /// <summary>
        /// The drive character and the '..' prefix are computed on the first ConvertFileToResUri
        /// call and reused afterwards; an empty prefix means they have not been computed yet.
        /// </summary>
        private static char s_resourcesDrive;
        private static string s_resourcesPrefixPath;
        /// <summary>
        /// Handle to the app's root key under the current user, opened on the first
        /// GetGeneralRegistryKey call and then reused; this class never closes it.
        /// </summary>
        private static RegistryKey s_appRegistryKey;
        private static string s_userStylePath;

        public static string PlaceholderText
        {
            get { return c_placeholderText; }
        }

        public static string BaseDataFolder
        {
            // Not cached; the resource string is looked up on every read.
            get { return App.GetString("DataFolder");}
        }

        /// <summary>
        /// Relative path only (BaseDataFolder\resources), neither rooted nor created, unlike
        /// ResourcesFolderPath under common application data and ResourcesPath under local
        /// application data.
        /// </summary>
        public static string ResourcesFolder
        {
            get { return Path.Combine(BaseDataFolder, c_resourcesFolder); }
        }

        /// <summary>
        /// Machine-wide location under common application data; no directory is created here.
        /// </summary>
        public static string ResourcesFolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BaseDataFolder, c_resourcesFolder); }
        }

        /// <summary>
        /// Same machine-wide root as ResourcesFolderPath, with no existence check.
        /// </summary>
        public static string ExtraCommonFilesFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), BaseDataFolder, c_extraCommonFilesFolder); }
        }

        /// <summary>
        /// Only builds the key path text; it does not open or create the key.
        /// </summary>
        public static string ActivationRegistryPath
        {
            get { return c_baseRegistryPath + App.GetString("AppRegistryPath") + c_activationRegistryKey; }
        }

        public static string DefaultDialogCaption
        {
            get { return App.GetString("DefaultDialogCaption"); }
        }

        /// <summary>
        /// Created and cached on first read, with an empty cache meaning not yet resolved; after
        /// that the directory is not checked again, so a folder removed while the app runs is not
        /// recreated by this getter. The other cached folder getters below follow the same pattern.
        /// </summary>
        public static string AnnotationsPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_annotationsPath))
                {
                    s_annotationsPath = CreateDataFolder(c_annotationsFolder);
                }

                return s_annotationsPath;
            }
        }

        public static string ContentRecordsPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_contentRecordsPath))
                {
                    s_contentRecordsPath = CreateDataFolder(c_contentRecordsFolder);
                }

                return s_contentRecordsPath;
            }
        }

        public static string ExtraRecordsPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_extraRecordsPath))
                {
                    s_extraRecordsPath = CreateDataFolder(c_extraRecordsFolder);
                }

                return s_extraRecordsPath;
            }
        }

        public static string BookLinkRecordsPath
        {
            get {
                if (String.IsNullOrEmpty(s_bookLinkRecordsPath)) {
                    s_bookLinkRecordsPath = CreateDataFolder(c_bookLinkRecordsFolder);
                }

                return s_bookLinkRecordsPath;
            }
        }

        public static string CoversPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_coversPath))
                {
                    s_coversPath = CreateDataFolder(c_coversFolder);
                }

                return s_coversPath;
            }
        }

        public static string DrawingsPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_drawingsPath))
                {
                    s_drawingsPath = CreateDataFolder(c_drawingsFolder);
                }

                return s_drawingsPath;
            }
        }

        public static string SettingsPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_settingsPath))
                {
                    s_settingsPath = CreateDataFolder(c_settingsFolder);
                }

                return s_settingsPath;
            }
        }

        public static string TracePath
        {
            get
            {
                if (String.IsNullOrEmpty(s_tracePath))
                {
                    s_tracePath = CreateDataFolder(c_traceFolder);
                }

                return s_tracePath;
            }
        }

        public static string AnalyticsDataPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_analyticsDataPath))
                {
                    s_analyticsDataPath = CreateDataFolder(c_analyticsDataFolder);
                }

                return s_analyticsDataPath;
            }
        }

        public static string WorkingPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_workingPath))
                {
                    s_workingPath = CreateDataFolder(c_workingFolder);
                }

                return s_workingPath;
            }
        }

        public static string TemporaryPath
        {
            get
            {
                if (String.IsNullOrEmpty(s_temporaryPath))
                {
                    s_temporaryPath = CreateDataFolder(c_temporaryFolder);
                }

                return s_temporaryPath;
            }
        }

        /// <summary>
        /// Not cached: the user's chosen folder is re-read from PersistentSettings on every call,
        /// so a change there takes effect at once, and an empty choice falls back to the
        /// DocumentsFolder resource name under the user's Personal folder. A missing directory is
        /// created, and CreateDirectory throws if the path is invalid or cannot be written.
        /// </summary>
        public static string DocumentsPath
        {
            get
            {
                String documentFolder = string.Empty;

                if (String.IsNullOrEmpty(PersistentSettings.Instance.UserDocumentFolder))
                {
                    documentFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), App.GetString("DocumentsFolder"));
                }
                else
                {
                    documentFolder = PersistentSettings.Instance.UserDocumentFolder;
                }
                if (!Directory.Exists(documentFolder))
                {
                    Directory.CreateDirectory(documentFolder);    
                }
                
                return documentFolder;
            }
        }

        /// <summary>
        /// Per-user resources folder under local application data, created on first use;
        /// ConvertFileToResUri and UserStylePath are built from it.
        /// </summary>
        public static string ResourcesPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_resourcesPath))
                {
                    s_resourcesPath = CreateDataFolder(c_resourcesFolder);
                }

                return s_resourcesPath;
            }
        }

        /// <summary>
        /// Path only; the style file itself is neither created nor checked.
        /// </summary>
        public static string UserStylePath
        {
            get
            {
                if (string.IsNullOrEmpty(s_userStylePath))
                {
                    s_userStylePath = Path.Combine(ResourcesPath, c_userStyleFilename);
                }

                return s_userStylePath;
            }
        }

        public static string UserStyleFilename
        {
            get { return c_userStyleFilename; }
        }

        public static int LeftPanelAnimationDuration
        {
            get { return c_leftPanelAnimationDuration; }
        }
        public static DateTime UnixEpoch
        {
            get { return s_unixEpoch; }
        }

        /// <summary>
        /// Runs before any member of the class is first used, so s_unixEpoch and s_cloudServers are
        /// set before anything reads them.
        /// </summary>
        static AppSettings()
        {
            s_unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Main, test and Tim sync servers, in the order of the Preferences radio buttons.
            s_cloudServers = new[] { "https://cloudsync.example/", "https://test.cloudsync.example/", "https://tim.cloudsync.example/" };
        }

        /// <summary>
        /// The "M" format is the current culture's month/day pattern, so the wording and order of
        /// the text vary by culture; the year is appended after a comma.
        /// </summary>
        public static String ConvertDateTimeToFormattedString(DateTime date)
        {
            return String.Format("{0}, {1}", date.ToString("M"),date.Year);
        }

        /// <summary>
        /// Milliseconds since the epoch, truncated toward zero by the cast; the subtraction ignores
        /// DateTimeKind, so a local time is treated as if it were UTC. One day after the epoch
        /// gives 86,400,000, and earlier times give negative values.
        /// </summary>
        public static long ConvertDateTimeToUnixTimestamp(DateTime dateTime)
        {
            return (long) (dateTime - UnixEpoch).TotalMilliseconds;
        }

        /// <summary>
        /// Shared by the cached folder getters: the path is rooted at the per-user local
        /// application-data folder, then BaseDataFolder, then the given subfolder, and
        /// CreateDirectory also creates any missing parent folders.
        /// </summary>
        private static string CreateDataFolder(string folder)
        {
            string path = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BaseDataFolder), folder);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Valid indexes are 0 to 2 for the three addresses in s_cloudServers; any other index
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static string GetCloudServer(int index)
        {
            return s_cloudServers[index];
        }

        public static string ConvertFileToResUri(string filename)
        {
            if (string.IsNullOrEmpty(s_resourcesPrefixPath))
            {
                s_resourcesDrive = ResourcesPath[0];

                StringBuilder prefixBuilder = new StringBuilder();
                // Number of separators, i.e. directory levels below the drive root; a trailing
                // separator on ResourcesPath would count as one more level.
                int folders = ResourcesPath.Split(Path.DirectorySeparatorChar).Length - 1;

                for (int i = 0; i < folders; i++)
                {
                    prefixBuilder.Append(c_parentFolderIndicator);
                    prefixBuilder.Append(Path.DirectorySeparatorChar);
                }

                s_resourcesPrefixPath = prefixBuilder.ToString();
            }

            // Compares only the first character, case-sensitively, so filename must be non-empty.
            if (filename[0] != s_resourcesDrive)
            {
                return string.Empty;
            }

            // Drops the first three characters, taken to be the drive root such as "C:\", so
            // filename must be at least three characters long.
            string resourceFilename = s_resourcesPrefixPath + filename.Substring(3);
            // URIs use forward slashes, so the Windows separators are swapped.
            return "res:///" + resourceFilename.Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// UriSource has to be set between BeginInit and EndInit; the asset name is appended to the
        /// pack prefix without adding a separator.
        /// </summary>
        public static BitmapImage GetBitmapFromAssets(string assetName)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(c_assetPath + assetName);
            image.EndInit();
            return image;
        }
        /// <summary>
        /// Opens or creates HKCU\Software\&lt;AppRegistryPath&gt; once and caches it, then opens or
        /// creates the requested subkey beneath it on every call, so each call hands the caller a
        /// new RegistryKey object while the cached root stays open.
        /// </summary>
        public static RegistryKey GetGeneralRegistryKey(string path)
        {
            if (s_appRegistryKey == null)
            {
                string appKey = c_baseRegistryPath + App.GetString("AppRegistryPath");
                s_appRegistryKey = Registry.CurrentUser.CreateSubKey(appKey);
            }

            return s_appRegistryKey.CreateSubKey(path);
        }

        /// <summary>
        /// Shortcut for the "App" subkey under the app's registry root.
        /// </summary>
        public static RegistryKey GetAppRegistrykey()
        {
            return GetGeneralRegistryKey(c_appRegistryKey);
        }

        /// <summary>
        /// Builds DrawingsPath\&lt;documentName&gt;\Page&lt;n&gt;.png; with createFolder false the
        /// per-document folder is not created, so the returned path may point into a folder that
        /// does not exist yet.
        /// </summary>
        public static string CreateDrawingFilename(string documentName, int pageNum, bool createFolder)
        {
            string drawingFolderName = Path.Combine(DrawingsPath, documentName);
            if (createFolder && !Directory.Exists(drawingFolderName))
            {
                Directory.CreateDirectory(drawingFolderName);
            }

            return Path.Combine(drawingFolderName, string.Format(c_drawingFilename, pageNum));
        }
    }
}
