/*
 * Holds the key that identifies a book to the cloud service: the DRM identifier when one exists,
 * otherwise an uppercase hex MD5 of the book file. It starts empty and is set by
 * ResetIdentifier(filename, drmId). The copy constructor copies both the view model reference and
 * the current identifier.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class CloudSyncBookIdentifier
    {
        private readonly ReaderViewModel m_readerViewModel;

        public ReaderViewModel ReaderViewModel
        {
            get { return m_readerViewModel; }
        }

        public string Identifier { get; private set; }

        public CloudSyncBookIdentifier(ReaderViewModel readerViewModel)
        {
            m_readerViewModel = readerViewModel;
            this.ResetIdentifier();
        }

        public CloudSyncBookIdentifier(CloudSyncBookIdentifier source)
        {
            m_readerViewModel = source.ReaderViewModel;
            this.Identifier = source.Identifier;
        }

        public void ResetIdentifier()
        {
            this.Identifier = String.Empty;
        }

        public void ResetIdentifier(string filename, string drmId)
        {
            // A null or empty drmId both fall back to hashing the file.
            if (String.IsNullOrEmpty(drmId))
                this.Identifier = ComputeFileHash(filename);
            else
                this.Identifier = drmId;
        }

        private string ComputeFileHash(string filename)
        {
            byte[] computedHash;
            // FileShare.ReadWrite lets hashing proceed while other handles have the file open for
            // writing. A missing file throws to the caller.
            using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))   // allow for the ePub to be currently open
            using (MD5 md5 = new MD5CryptoServiceProvider())                                                                // NOTE: we are not concerned with the cryptographic strength of the hash algorithm
                computedHash = md5.ComputeHash(fileStream);

            var hexBuilder = new StringBuilder(computedHash.Length * 2);
            foreach (byte b in computedHash)
                hexBuilder.AppendFormat("{0:X2}", b);

            return hexBuilder.ToString();
        }
    }
}
