using System.Windows;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// The library page as its view model, its page modes and its dialogs see it.
    /// </summary>
    public interface ILibraryPage
    {
        Window ContainingWindow { get; }

        bool IsOnDeleteMode { get; }

        void ResetNoNowReadingBookTextbox(bool displayTextbox);

        DocumentListBoxItem GetSelectedItem();

        bool ShouldProcessAddBookCommand();

        bool ShouldProcessDeleteBookCommand();

        bool ShouldProcessShowItemInfoCommand();

        bool ShouldProcessOpenAcsmFileCommand();

        void CloseNowReadingPanel();

        void UpdateBookOrder(DocumentLibraryOrder oldOrder, DocumentLibraryOrder newOrder, bool updateOrderComboBox);

        void ExitDeleteMode();

        void OpenBook(LibraryItem libraryItem);
    }
}
