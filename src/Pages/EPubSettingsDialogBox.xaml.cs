/*
 * Shows and edits the reading settings for epub documents. The constructor copies the current
 * UserSettings values into the controls. Each click or selection handler then applies one change
 * through the base class's m_documentSettings and saves UserSettings. Three one-shot flags let the
 * constructor and night-mode code set a selection without its handler applying and saving it
 * again. After every step change the increase and decrease buttons are re-evaluated, so the button
 * for a limit already reached is disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using TextAlignment = Fennovan.JalsaVel.Settings.TextAlignment;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// This dialog box is used for displaying and changing settings that are
    /// specific to epub documents.
    /// </summary>
    public partial class EPubSettingsDialogBox : SettingsDialogBox
    {
        /// <summary>
        /// These are the window heights for the expanded and collapsed advanced section.
        /// OnAdvancedSettingsClick animates between them, and the constructor applies the expanded
        /// height directly.
        /// </summary>
        private const double c_heightWithAdvancedSettings = 465;
        private const double c_heightWithoutAdvancedSettings = 305;
        /// <summary>
        /// Animation length in milliseconds; it is passed as the millisecond part of a TimeSpan.
        /// </summary>
        private const int c_animationDuration = 300;

        /// <summary>
        /// Maps an AlignmentComboBox index to its alignment, so the combo items must stay in this
        /// order.
        /// </summary>
        private static readonly TextAlignment[] s_comboBoxItemToTextAlignment = new[]
            {
                TextAlignment.Default,
                TextAlignment.Left,
                TextAlignment.Justify
            };

        /// <summary>
        /// This inverse table is indexed by the alignment's integer value. An alignment stored as 2
        /// (Left) yields item 1. A slot holding -1 has no combo item, and the constructor then
        /// leaves the selection untouched.
        /// </summary>
        private static readonly int[] s_textAlignmentToComboBoxItem = new[]
            {
                0,  // Default
                -1, // Unused
                1,  // Left
                -1, // Unused
                2,  // Justify
            };

        /// <summary>
        /// One-shot guards. Each is set just before code changes a selection and is cleared by the
        /// matching SelectionChanged handler, which then skips applying and saving that one event.
        /// </summary>
        private bool m_temporarilyDisableThemeChanges;
        private bool m_temporarilyDisableFontChanges;
        private bool m_temporarilyDisableAlignmentChanges;

        /// <summary>
        /// Initializes this dialog box so that it contains the right data.
        /// </summary>
        /// <param name="documentSettings">The document settings for the current document being read.</param>
        /// <param name="documentPage">The DocumentPage object for the current document being read.</param>
        public EPubSettingsDialogBox(DocumentSettings documentSettings,  DocumentPage documentPage)
            : base(documentSettings, documentPage)
        {
            InitializeComponent();

            // Add theme names.
            int? themeSettingIndex = null;
            // Every theme is added to the combo. If several themes share the saved name, the index
            // of the last one is kept.
            foreach (ColorTheme colorTheme in ThemeSetting.ExistingThemes)
            {
                ThemeComboBox.Items.Add(colorTheme);
                if (colorTheme.Name == UserSettings.Instance.ThemeSetting.Setting)
                {
                    // Disable the SelectionChanged event so that
                    // it doesn't fire and update user settings.
                    m_temporarilyDisableThemeChanges = true;
                    // The selection itself waits until the other controls are set up. The guard is
                    // raised now so that the later SelectedIndex assignment is swallowed.
                    themeSettingIndex = ThemeComboBox.Items.Count - 1;
                }
            }

            // Restore font.
            int? fontSettingIndex = null;
            // Fonts follow the same pattern: the saved family name is compared with each item's
            // IFont name, and the last match wins.
            for (int i = 0; i < FontFamilyList.Items.Count; i++)
            {
                if (((IFont) FontFamilyList.Items[i]).Name == UserSettings.Instance.FontFamilySetting.Setting)
                {
                    m_temporarilyDisableFontChanges = true;
                    fontSettingIndex = i;
                }
            }

            // Setting IsChecked in code does not raise Click, so the expanded height is set
            // directly instead of animated.
            if (PersistentSettings.Instance.AdvancedSettingsActive)
            {
                AdvancedSettingsCheckBox.IsChecked = true;
                Height = c_heightWithAdvancedSettings;
            }

            NightModeCheckBox.IsChecked = UserSettings.Instance.NightModeSetting.Setting;
            // In night mode the theme picker is hidden and the no-theme text is shown, matching
            // the state that OnNightModeClick produces. Hidden keeps the layout space, so the two
            // controls can swap in place.
            if (NightModeCheckBox.IsChecked.Value)
            {
                ThemeComboBox.Visibility = Visibility.Hidden;
                NoThemeTextBox.Visibility = Visibility.Visible;
            }


            PageNumbersCheckBox.IsChecked = UserSettings.Instance.PageNumbersInMarginSetting.Setting;

            // Casting the enum to int indexes the inverse table. A value outside its five slots
            // would throw IndexOutOfRangeException.
            var alignmentIndex = s_textAlignmentToComboBoxItem[(int)UserSettings.Instance.TextAlignmentSetting.Setting];
            if (alignmentIndex >= 0)
            {
                m_temporarilyDisableAlignmentChanges = true;
                AlignmentComboBox.SelectedIndex = alignmentIndex;
            }

            // These selections are made last, after their guards are set. Each one raises
            // SelectionChanged only if the index actually differs from the current value.
            if (themeSettingIndex != null)
            {
                ThemeComboBox.SelectedIndex = themeSettingIndex.Value;
            }

            if (fontSettingIndex != null)
            {
                FontFamilyList.SelectedIndex = fontSettingIndex.Value;
            }

            // Enables or disables each pair of step buttons from the stored value's position in
            // its range.
            DisableSettingButtons(UserSettings.Instance.FontSizeSetting, DecreaseFontSize, IncreaseFontSize);
            DisableSettingButtons(UserSettings.Instance.MarginSizeSetting, DecreaseMarginSize, IncreaseMarginSize);
            DisableSettingButtons(UserSettings.Instance.LineSpacingSetting, DecreaseLineSpacing, IncreaseLineSpacing);
        }

        private void OnAdvancedSettingsClick(object sender, RoutedEventArgs e)
        {
            // When the three-state value is null, both the window and the settings are left alone.
            if (AdvancedSettingsCheckBox.IsChecked == null)
            {
                return;
            }
            var animation = new DoubleAnimation();
            // Checked animates the height from 305 to 465, and unchecked from 465 to 305. By
            // default WPF holds the end value on Height after the animation ends.
            animation.To = AdvancedSettingsCheckBox.IsChecked.Value ? c_heightWithAdvancedSettings : c_heightWithoutAdvancedSettings;
            animation.From = AdvancedSettingsCheckBox.IsChecked.Value ? c_heightWithoutAdvancedSettings : c_heightWithAdvancedSettings;
            animation.Duration = new System.TimeSpan(0, 0, 0, 0, c_animationDuration);
            BeginAnimation(HeightProperty, animation);

            PersistentSettings.Instance.AdvancedSettingsActive = AdvancedSettingsCheckBox.IsChecked.Value;

            // Moving each selection to index 0 raises its handler when the index changes, which
            // applies the first font, theme and alignment. ResetAdvancedSettings is then called on
            // the document settings and the result is saved.
            if (!AdvancedSettingsCheckBox.IsChecked.Value)
            {
                // Clear all the settings that could be set by user.
                FontFamilyList.SelectedIndex = 0;
                ThemeComboBox.SelectedIndex = 0;
                AlignmentComboBox.SelectedIndex = 0;
                m_documentSettings.ResetAdvancedSettings();
                UserSettings.Instance.Save();
            }
        }

        private void OnNightModeClick(object sender, RoutedEventArgs e)
        {
            // When IsChecked is null the visibility swap is skipped, but ChangeNightMode still
            // receives the null and the settings are still saved.
            if (NightModeCheckBox.IsChecked != null)
            {
                if(NightModeCheckBox.IsChecked.Value )
                {
                    ThemeComboBox.Visibility = Visibility.Hidden;
                    NoThemeTextBox.Visibility = Visibility.Visible;
                    // remove the User's OldThemeSetting...
                    if (UserSettings.Instance.ThemeSetting.Setting != ThemeSetting.DefaultTheme.Name)
                    {
                        m_documentSettings.ChangeTheme(ThemeSetting.DefaultTheme);
                        m_temporarilyDisableThemeChanges = true;
                        ThemeComboBox.SelectedIndex = 0;
                    }
                }
                else
                {
                    NoThemeTextBox.Visibility = Visibility.Hidden;
                    ThemeComboBox.Visibility = Visibility.Visible;
                }
            }
            ChangeNightMode(NightModeCheckBox.IsChecked);
            UserSettings.Instance.Save();
        }

        private void OnIncreaseFontSizeClick(object sender, RoutedEventArgs e)
        {
            // Font size moves by FontSizeZoomManager.FontSizeDelta per click, while margin and
            // line spacing move by 1. The new value goes to the document settings and is saved,
            // and then the buttons are re-evaluated against the updated setting.
            int fontSizeSetting = UserSettings.Instance.FontSizeSetting.Setting + FontSizeZoomManager.FontSizeDelta;
            m_documentSettings.ChangeFontSize(fontSizeSetting);
            UserSettings.Instance.Save();

            DisableSettingButtons(UserSettings.Instance.FontSizeSetting, DecreaseFontSize, IncreaseFontSize);
        }

        private void OnDecreaseFontSizeClick(object sender, RoutedEventArgs e)
        {
            int fontSizeSetting = UserSettings.Instance.FontSizeSetting.Setting - FontSizeZoomManager.FontSizeDelta;
            m_documentSettings.ChangeFontSize(fontSizeSetting);
            UserSettings.Instance.Save();

            DisableSettingButtons(UserSettings.Instance.FontSizeSetting, DecreaseFontSize, IncreaseFontSize);
        }

        private void OnIncreaseMarginSizeClick(object sender, RoutedEventArgs e)
        {
            // For example, a margin setting of 3 becomes 4. If 4 is the maximum,
            // DisableSettingButtons then disables the increase button.
            int marginSize = UserSettings.Instance.MarginSizeSetting.Setting + 1;
            m_documentSettings.ChangeMarginSize(marginSize);
            UserSettings.Instance.Save();

            DisableSettingButtons(UserSettings.Instance.MarginSizeSetting, DecreaseMarginSize, IncreaseMarginSize);
        }

        private void OnDecreaseMarginSizeClick(object sender, RoutedEventArgs e)
        {
            int marginSize = UserSettings.Instance.MarginSizeSetting.Setting - 1;
            m_documentSettings.ChangeMarginSize(marginSize);
            UserSettings.Instance.Save();

            DisableSettingButtons(UserSettings.Instance.MarginSizeSetting, DecreaseMarginSize, IncreaseMarginSize);
        }

        private void OnPageNumbersClick(object sender, RoutedEventArgs e)
        {
            // A null check state is ignored, so no change is applied or saved.
            if (PageNumbersCheckBox.IsChecked == null)
            {
                return;
            }
            m_documentSettings.ShouldShowPageNumbersInMargin(PageNumbersCheckBox.IsChecked.Value);
            UserSettings.Instance.Save();
        }

        private void OnIncreaseLineSpacingClick(object sender, RoutedEventArgs e)
        {
            int lineSpacing = UserSettings.Instance.LineSpacingSetting.Setting + 1;
            m_documentSettings.ChangeLineSpacing(lineSpacing);
            UserSettings.Instance.Save();

            DisableSettingButtons(UserSettings.Instance.LineSpacingSetting, DecreaseLineSpacing, IncreaseLineSpacing);
        }

        private void OnDecreaseLineSpacingClick(object sender, RoutedEventArgs e)
        {
            int lineSpacing = UserSettings.Instance.LineSpacingSetting.Setting - 1;
            m_documentSettings.ChangeLineSpacing(lineSpacing);
            UserSettings.Instance.Save();

            DisableSettingButtons(UserSettings.Instance.LineSpacingSetting, DecreaseLineSpacing, IncreaseLineSpacing);
        }

        private void OnAlignmentSelected(object sender, SelectionChangedEventArgs e)
        {
            // Consumes the guard, so each raised flag suppresses exactly one selection event.
            if (m_temporarilyDisableAlignmentChanges)
            {
                m_temporarilyDisableAlignmentChanges = false;
                return;
            }

            // The forward table turns the selected index into an alignment. If SelectedIndex were
            // -1, this lookup would throw.
            m_documentSettings.ChangeJustifiedTextMode(s_comboBoxItemToTextAlignment[AlignmentComboBox.SelectedIndex]);
            UserSettings.Instance.Save();
        }

        private void OnFontFamilySelected(object sender, SelectionChangedEventArgs e)
        {
            if (m_temporarilyDisableFontChanges)
            {
                m_temporarilyDisableFontChanges = false;
                return;
            }

            // The as-cast gives null for a cleared selection, which is then ignored.
            var font = FontFamilyList.SelectedItem as IFont;
            if (font != null)
            {
                m_documentSettings.ChangeFont(font.Name);
                UserSettings.Instance.Save();
            }
        }

        private void OnThemeSelected(object sender, SelectionChangedEventArgs e)
        {
            if (m_temporarilyDisableThemeChanges)
            {
                m_temporarilyDisableThemeChanges = false;
                return;
            }

            // A cleared selection gives null here and changes nothing.
            var theme = ThemeComboBox.SelectedItem as ColorTheme;
            if (theme == null)
            {
                return;
            }
            m_documentSettings.ChangeTheme(theme);
            UserSettings.Instance.Save();
        }

        /// <summary>
        /// This will disable buttons that are at the min and max settings.
        /// </summary>
        /// <param name="rangeSetting">The setting being checked.</param>
        /// <param name="decreaseButton">The button that decreases the setting.</param>
        /// <param name="increaseButton">The button that increases the setting.</param>
        private void DisableSettingButtons(IndividualRangeSetting rangeSetting, Button decreaseButton, Button increaseButton)
        {
            // Both buttons start enabled, so a button disabled at a limit comes back once the
            // value moves away from it. The maximum is checked first and returns early, so when
            // the setting is at its maximum the minimum check is skipped.
            increaseButton.IsEnabled = true;
            decreaseButton.IsEnabled = true;

            if (rangeSetting.IsSettingAtMax)
            {
                increaseButton.IsEnabled = false;
                return;
            }

            if (rangeSetting.IsSettingAtMin)
            {
                decreaseButton.IsEnabled = false;
                return;
            }
        }
    }
}
