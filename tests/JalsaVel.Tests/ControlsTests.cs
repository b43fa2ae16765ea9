/*
 * Tests two UI coordinators without any window: the document left-panel controller, which keeps at
 * most one panel active, and DialogService's count of open dialogs. PanelItem stands in for a real
 * panel and only records whether Activate or Deactivate was called last.
 */
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    public class ControlsTests
    {
        /// <summary>
        /// Records the last activation call so the tests can see which panels the controller
        /// switched.
        /// </summary>
        private class PanelItem : LeftPanelItem
        {
            public bool IsActive { get; private set; }

            public override void Activate()
            {
                IsActive = true;
            }

            public override void Deactivate()
            {
                IsActive = false;
            }
        }

        [Fact]
        public void DocumentLeftPanelShowsOnePanelAtATime()
        {
            DocPageLeftPanelController controller = new DocPageLeftPanelController();
            PanelItem contents = new PanelItem();
            PanelItem notes = new PanelItem();
            controller.AddLeftPanelItem(DocPageLeftPanel.TableOfContents, contents);
            controller.AddLeftPanelItem(DocPageLeftPanel.Notes, notes);

            controller.ActivateItem(DocPageLeftPanel.TableOfContents);
            // Activating Notes must deactivate the table of contents shown before it.
            controller.ActivateItem(DocPageLeftPanel.Notes);
            Assert.False(contents.IsActive);
            Assert.True(notes.IsActive);
            Assert.Same(notes, controller.CurrentLeftPanelItem);

            // Null hides the current panel, leaving no active index.
            controller.ActivateItem(null);
            Assert.False(notes.IsActive);
            Assert.Null(controller.CurrentActiveItemIndex);
        }

        [Fact]
        public void DialogServiceCountsOpenDialogsUntilTheLastOneCloses()
        {
            // As a confirmation opened over the settings dialog: a later launch's argument waits
            // until both are closed.
            DialogService service = new DialogService();
            // Two opens need two closes before the count reaches zero.
            service.NewDialogOpened();
            service.NewDialogOpened();

            service.DialogClosed();
            Assert.True(service.AreThereActiveDialogs());
            service.DialogClosed();
            Assert.False(service.AreThereActiveDialogs());
        }
    }
}
