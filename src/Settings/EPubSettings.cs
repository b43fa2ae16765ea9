using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Media;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// Settings of an open EPUB. Font, line spacing, alignment, theme and night mode go into the
    /// user style sheet (AppSettings.UserStylePath) and the book is laid out again; font size is
    /// applied when the book is laid out again; margins and page numbers change the open page.
    /// </summary>
    public class EPubSettings : DocumentSettings
    {
        private const double c_lineHeightStep = 0.25;

        public EPubSettings(ReaderViewModel readerViewModel, IDocumentPage documentPage)
            : base(readerViewModel, documentPage)
        {
        }

        public override void ChangeNightMode(bool nightModeOn)
        {
            base.ChangeNightMode(nightModeOn);
            UpdateBackground();
            UpdateUserStyle();
        }

        public override void ChangeTheme(ColorTheme theme)
        {
            UserSettings.Instance.ThemeSetting.Setting = theme.Name;
            UserSettings.Instance.BackgroundColorSetting.Color = theme.BackgroundColor;
            UpdateBackground();
            UpdateUserStyle();
        }

        /// <summary>
        /// Laying the book out again applies the font size setting to it.
        /// </summary>
        public override void ChangeFontSize(int fontSize)
        {
            UserSettings.Instance.FontSizeSetting.Setting = fontSize;
            m_readerViewModel.RecreateDocument();
        }

        public override void ChangeMarginSize(int marginSize)
        {
            UserSettings.Instance.MarginSizeSetting.Setting = marginSize;
            m_documentPage.ChangeImageContainerMargin(UserSettings.Instance.MarginSizeSetting.MarginSize);
            // The text is laid out again in the room the new margins leave.
            m_readerViewModel.ResizeImage();
        }

        public override void ShouldShowPageNumbersInMargin(bool shouldShow)
        {
            UserSettings.Instance.PageNumbersInMarginSetting.Setting = shouldShow;
            m_readerViewModel.ShowPageNumbers(shouldShow);
        }

        public override void ChangeLineSpacing(int lineSpacing)
        {
            UserSettings.Instance.LineSpacingSetting.Setting = lineSpacing;
            UpdateUserStyle();
        }

        public override void ChangeJustifiedTextMode(TextAlignment textAlignment)
        {
            UserSettings.Instance.TextAlignmentSetting.Setting = textAlignment;
            UpdateUserStyle();
        }

        public override void ChangeFont(string fontFamily)
        {
            UserSettings.Instance.FontFamilySetting.Setting = fontFamily;
            UpdateUserStyle();
        }

        /// <summary>
        /// Puts font, theme, alignment and line spacing back to their defaults.
        /// </summary>
        public override void ResetAdvancedSettings()
        {
            UserSettings.Instance.FontFamilySetting.Setting = FontFamilySetting.DefaultFontFamily;
            UserSettings.Instance.ThemeSetting.Setting = ThemeSetting.DefaultTheme.Name;
            UserSettings.Instance.BackgroundColorSetting.Color = ThemeSetting.DefaultTheme.BackgroundColor;
            UserSettings.Instance.TextAlignmentSetting.Setting = TextAlignment.Default;
            UserSettings.Instance.LineSpacingSetting.Setting = 0;
            UpdateBackground();
            UpdateUserStyle();
        }

        /// <summary>
        /// Black in night mode, as EPubCharacteristics sets it when the book opens.
        /// </summary>
        private void UpdateBackground()
        {
            m_documentPage.SetScrollViewerBackground(UserSettings.Instance.NightModeSetting.Setting ? Brushes.Black : new SolidColorBrush(UserSettings.Instance.BackgroundColorSetting.Color));
        }

        /// <summary>
        /// Writes the user style sheet from the current settings and lays the book out again.
        /// </summary>
        private void UpdateUserStyle()
        {
            File.WriteAllText(AppSettings.UserStylePath, CreateUserStyle(), Encoding.UTF8);
            m_readerViewModel.RecreateDocument();
        }

        private static string CreateUserStyle()
        {
            UserSettings settings = UserSettings.Instance;
            var style = new StringBuilder();
            style.AppendLine("body, p {");

            if (settings.FontFamilySetting.Setting != FontFamilySetting.DefaultFontFamily)
            {
                style.AppendFormat("font-family: \"{0}\" !important;", settings.FontFamilySetting.Setting).AppendLine();
            }

            if (settings.LineSpacingSetting.Setting > 0)
            {
                style.AppendFormat(CultureInfo.InvariantCulture, "line-height: {0}em !important;", 1 + settings.LineSpacingSetting.Setting * c_lineHeightStep).AppendLine();
            }

            if (settings.TextAlignmentSetting.Setting != TextAlignment.Default)
            {
                style.AppendFormat("text-align: {0} !important;", settings.TextAlignmentSetting.Setting == TextAlignment.Justify ? "justify" : "left").AppendLine();
            }

            Color background = Colors.Black;
            Color text = Colors.White;
            if (!settings.NightModeSetting.Setting)
            {
                ColorTheme theme = FindTheme(settings.ThemeSetting.Setting);
                background = settings.BackgroundColorSetting.Color;
                text = theme.TextColor;
            }

            style.AppendFormat("color: {0} !important;", ToCssColor(text)).AppendLine();
            style.AppendFormat("background-color: {0} !important;", ToCssColor(background)).AppendLine();
            style.AppendLine("}");
            return style.ToString();
        }

        /// <summary>
        /// A name no theme has gives the default theme.
        /// </summary>
        private static ColorTheme FindTheme(string name)
        {
            foreach (ColorTheme theme in ThemeSetting.ExistingThemes)
            {
                if (theme.Name == name)
                {
                    return theme;
                }
            }

            return ThemeSetting.DefaultTheme;
        }

        private static string ToCssColor(Color color)
        {
            return String.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }
}
