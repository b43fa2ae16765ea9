/*
 * Drives the native reading engine through the Interop wrappers on EPUB archives built on the fly.
 * xUnit makes a new instance for each test, so the constructor gives every test its own temporary
 * folder and Dispose deletes it with everything inside. LoadBook builds a one-chapter book and
 * opens it, and the tests release that document with DisposeDocument when done; the loader tests
 * instead build a broken or locked archive and check the DocLoadResult reported. Location and
 * Range tests check bookmark round trips and which wrapper disposes which native location.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Text;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    public class InteropTests : IDisposable
    {
        // A long spine path makes a bookmark that needs more than two doublings of the buffer.
        private static readonly string s_chapterPath = "OEBPS/" + new string('c', 150) + ".xhtml";

        /// <summary>
        /// Points the reader at OEBPS/content.opf; shared by the readable and the locked archive.
        /// </summary>
        private const string Container =
            "<container xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\" version=\"1.0\"><rootfiles>" +
            "<rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>";

        private readonly string m_folder;

        public InteropTests()
        {
            m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        [Fact]
        public void LocationToStringGrowsItsBufferUntilTheBookmarkFits()
        {
            IntPtr doc = LoadBook();
            using (Location location = new Location(NativeCommandExecutor.Instance.GetEndLocation(doc)))
            {
                string bookmark = location.ToString();

                // A bookmark over 128 characters shows the long chapter path really reached the
                // bookmark text.
                Assert.True(bookmark.Length > 128);
                using (Location readBack = NativeCommandExecutor.Instance.GetLocationFromBookmark(doc, bookmark))
                {
                    // Zero from CompareLocations means the bookmark leads back to the same place.
                    Assert.Equal(0, NativeCommandExecutor.Instance.CompareLocations(location, readBack));
                }
            }
            NativeCommandExecutor.Instance.DisposeDocument(doc);
        }

        [Fact]
        public void RangeDisposesTheLocationsItOwnsAndNoOthers()
        {
            IntPtr doc = LoadBook();
            IntPtr handle = NativeCommandExecutor.Instance.GetBeginningLocation(doc);
            Location kept = new Location(handle);
            // The range gets two copies made from kept, so it owns those and not kept itself.
            Range range = new Range(new Location(kept), new Location(kept));
            Location replaced = range.Beginning;
            // Replacing the beginning disposes the location the range owned before.
            range.ResetBeginning(new Location(kept));
            Assert.False(replaced.IsValid);

            range.Dispose();

            // Disposing the range invalidates both of its own locations while kept stays usable
            // for ToString below.
            Assert.False(range.Beginning.IsValid);
            Assert.False(range.End.IsValid);
            string bookmark = kept.ToString();
            kept.Dispose();
            // The last reference is gone, so the handle no longer names a location.
            Assert.Throws<COMException>(() => new Location(handle).ToString());
            // A non-empty bookmark taken before kept was disposed shows the range's disposal left
            // it intact.
            Assert.NotEmpty(bookmark);
            NativeCommandExecutor.Instance.DisposeDocument(doc);
        }

        [Fact]
        public void DocumentLoaderReportsABrokenFileAsALoadError()
        {
            string path = Path.Combine(m_folder, "broken.epub");
            File.WriteAllText(path, "not a zip archive");
            DocumentLoader loader = new DocumentLoader(new Uri(path).ToString(), "application/epub+zip", true);

            // Load gives IntPtr.Zero on failure and leaves the reason in Result.
            Assert.Equal(IntPtr.Zero, loader.Load());
            Assert.Equal(DocLoadResult.LoadError, loader.Result);
        }

        [Fact]
        public void DocumentLoaderReportsABookItCannotUnlockAsLocked()
        {
            // Encrypted content under a licence issued to no user asks for a passhash.
            string path = Path.Combine(m_folder, "locked.epub");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                Write(zip, "META-INF/container.xml", Container);
                // An empty package document is enough, since the encryption and rights entries
                // decide the outcome.
                Write(zip, "OEBPS/content.opf", "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\"/>");
                Write(zip, "META-INF/encryption.xml",
                    "<encryption xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\" xmlns:enc=\"http://www.w3.org/2001/04/xmlenc#\">" +
                    "<enc:EncryptedData><enc:EncryptionMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#aes128-cbc\"/></enc:EncryptedData></encryption>");
                Write(zip, "META-INF/rights.xml", "<rights xmlns=\"http://ns.adobe.com/adept\"/>");
            }
            DocumentLoader loader = new DocumentLoader(new Uri(path).ToString(), "application/epub+zip", false);

            Assert.Equal(IntPtr.Zero, loader.Load());
            Assert.Equal(DocLoadResult.LockedFile, loader.Result);
        }

        /// <summary>
        /// Writes a one-chapter EPUB and opens it through DocumentLoader.
        /// </summary>
        private IntPtr LoadBook()
        {
            string path = Path.Combine(m_folder, "book.epub");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // The mimetype entry goes first, as the EPUB container format expects.
                Write(zip, "mimetype", "application/epub+zip");
                Write(zip, "META-INF/container.xml", Container);
                // The manifest href is relative to the package folder, so the "OEBPS/" prefix is
                // cut off.
                Write(zip, "OEBPS/content.opf",
                    "<package xmlns=\"http://www.idpf.org/2007/opf\" version=\"3.0\" unique-identifier=\"id\">" +
                    "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:identifier id=\"id\">urn:test</dc:identifier><dc:title>T</dc:title></metadata>" +
                    "<manifest><item id=\"c1\" href=\"" + s_chapterPath.Substring("OEBPS/".Length) + "\" media-type=\"application/xhtml+xml\"/></manifest>" +
                    "<spine><itemref idref=\"c1\"/></spine></package>");
                Write(zip, s_chapterPath,
                    "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>x</title></head><body><p>Call me Ishmael.</p></body></html>");
            }
            DocumentLoader loader = new DocumentLoader(new Uri(path).ToString(), "application/epub+zip", false);
            IntPtr doc = loader.Load();
            // Failing here stops a test at the load, before any native call gets a zero document.
            Assert.NotEqual(IntPtr.Zero, doc);
            return doc;
        }

        private static void Write(ZipArchive zip, string name, string text)
        {
            // UTF8Encoding(false) writes no byte order mark, so each entry starts with its first
            // real character.
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }
    }
}
