using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// A left panel made of a stack panel; while it is active it is shown and the panel title
    /// reads its resource text.
    /// </summary>
    public class StackPanelLeftPanelItem : LeftPanelItem
    {
        private readonly StackPanel m_panelContent;
        private readonly TextBlock m_titleTextBlock;
        private readonly string m_titleResourceKey;

        public StackPanelLeftPanelItem(StackPanel panelContent, TextBlock titleTextBlock, string titleResourceKey)
        {
            m_panelContent = panelContent;
            m_titleTextBlock = titleTextBlock;
            m_titleResourceKey = titleResourceKey;
        }

        public override void Activate()
        {
            m_titleTextBlock.Text = App.GetString(m_titleResourceKey);
            m_panelContent.Visibility = Visibility.Visible;
        }

        public override void Deactivate()
        {
            m_panelContent.Visibility = Visibility.Collapsed;
        }
    }
}
