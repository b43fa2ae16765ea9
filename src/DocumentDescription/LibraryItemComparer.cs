/*
 * Orders library items for sorting by a switchable Order, which starts at ByTitle and can be
 * changed between calls to Compare.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Comparer used to sort LibraryItems
    /// </summary>
    public class LibraryItemComparer : IComparer<LibraryItem>
    {
        #region Properties

        public DocumentLibraryOrder Order { get; set; }

        #endregion

        #region Constructors

        public LibraryItemComparer()
        {
            Order = DocumentLibraryOrder.ByTitle;
        }

        #endregion

        #region Implementation of IComparer<in LibraryItem>

        public int Compare(LibraryItem x, LibraryItem y)
        {
            switch (Order)
            {
                case DocumentLibraryOrder.ByTitle :
                    // Title and author use culture-sensitive string.Compare, under which a null
                    // name sorts before any string.
                    return string.Compare(x.Name, y.Name);

                case DocumentLibraryOrder.ByAuthor :
                    return string.Compare(x.Author, y.Author);

                case DocumentLibraryOrder.ByAddedDate :
                    // Negating the result puts newer items first: an item added later compares as
                    // less than an older one.
                    return -1 * DateTime.Compare(x.AddDate, y.AddDate);           

                case DocumentLibraryOrder.ByExpiredDate :
                    // Items with no expiration date sort after dated ones, two undated items
                    // compare equal, and dated items go earliest first.
                    if (!x.LoanExpirationDate.HasValue)
                        return y.LoanExpirationDate.HasValue ? 1 : 0;
                    else if (!y.LoanExpirationDate.HasValue)
                        return -1;
                    else
                        return DateTime.Compare(x.LoanExpirationDate.Value, y.LoanExpirationDate.Value);

                default :
                    // Reached only for an Order value outside the four handled cases.
                    throw new InvalidDataException("Somehow DocumentLibraryItemComparer is set to an order of " +
                                                   "documents that we haven't defined.");
            }
        }

        #endregion
    }
}
