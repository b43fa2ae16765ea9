/*
 * Exercises the book record model: a content record stored beside a book survives save and reload
 * with its reading state, counters and timestamp queue; a book file is recognised by extension
 * whatever its case; and a loan return without a licence server is refused. The record test writes
 * only the record file, never the book it describes.
 */
using System;
using System.IO;
using Fennovan.JalsaVel.DocumentDescription;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    public class DocumentModelTests
    {
        /// <summary>
        /// Already holds a total time of 60 and a first read date of 1000, so the test can show the
        /// save adds to the one and keeps the other.
        /// </summary>
        private const string Record =
            "<contentRecord xmlns=\"http://ns.adobe.com/digitalpublishing\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
            "<addDate>2024-03-01T10:00:00Z</addDate>" +
            "<content href=\"file:///books/a.epub\" />" +
            "<metadata><dc:title>A Book</dc:title><dc:creator>An Author</dc:creator><dc:identifier>urn:1</dc:identifier><dc:publisher>Pub</dc:publisher></metadata>" +
            "<privateData><pageCount>200</pageCount><loanId>loan-7</loanId><totalTimeSpent>60</totalTimeSpent><firstReadDate>1000</firstReadDate></privateData>" +
            "</contentRecord>";

        [Fact]
        public void ContentRecordKeepsReadingStateThroughSaveAndLoad()
        {
            // A fresh GUID name keeps parallel runs apart; only path plus Extension is written,
            // the book itself never exists.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".epub");
            File.WriteAllText(path + ContentRecord.Extension, Record);
            try
            {
                ContentRecord record = new ContentRecord(path);
                // Record has no last-read element, so LastRead starts null.
                Assert.Null(record.LastRead);
                record.LastRead = new DocumentLastRead("bookmark-1", "41");
                // 60 from the record plus 90 gives the 150 checked after reload.
                record.PrivateData.TotalTimeSpent += 90;
                // Called on a book that already has a first read date, which must stay 1000.
                record.PrivateData.SetFirstReadDate();
                record.PrivateData.TimestampQueue.EnqueueTimestamp(555);
                record.Save();

                ContentRecord reloaded = new ContentRecord(path);
                Assert.Equal("A Book", reloaded.Title);
                Assert.Equal("Pub", reloaded.Metadata.Publisher);
                Assert.Equal("bookmark-1", reloaded.LastRead.Bookmark);
                Assert.Equal("41", reloaded.LastRead.LastPageNumber);
                // The last-read date comes back marked as UTC.
                Assert.Equal(DateTimeKind.Utc, reloaded.LastRead.Date.Kind);
                Assert.Equal(200, reloaded.PrivateData.PageCount);
                Assert.Equal("loan-7", reloaded.PrivateData.LoanId);
                Assert.Equal(150, reloaded.PrivateData.TotalTimeSpent);
                // A book read before keeps its first read date.
                Assert.Equal(1000L, reloaded.PrivateData.FirstReadDate);
                Assert.True(reloaded.PrivateData.TimestampQueue.IsTimestampPresent(555));
            }
            finally
            {
                File.Delete(path + ContentRecord.Extension);
            }
        }

        [Fact]
        public void BookFileIsRecognisedWhateverTheCaseOfItsExtension()
        {
            // An upper-case .EPUB is still a document, while a .txt file yields no original file
            // at all.
            Assert.IsType<DocumentOriginalFile>(OriginalFile.CreateOriginalFile("BOOK.EPUB", null, false, false));
            Assert.Null(OriginalFile.CreateOriginalFile("notes.txt", null, false, false));
        }

        [Fact]
        public void LoanReturnIsRefusedWithoutALicenceServer()
        {
            using (LoanReturner returner = new LoanReturner("loan-7"))
            {
                Assert.False(returner.ReturnLoan());
            }
        }
    }
}
