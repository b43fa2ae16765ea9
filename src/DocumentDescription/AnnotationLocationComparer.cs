/*
 * Orders annotations by where they start in the book: each comparison turns both start bookmarks
 * into native Locations, lets NativeCommandExecutor compare them, and disposes both Locations
 * before returning.
 */
using System.Collections.Generic;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class AnnotationLocationComparer : IComparer<Annotation>
    {
        private readonly ViewModelDoc m_viewModelDoc;

        public AnnotationLocationComparer(ViewModelDoc viewModelDoc)
        {
            m_viewModelDoc = viewModelDoc;
        }

        public int Compare(Annotation x, Annotation y)
        {
            using (Location xLocation = m_viewModelDoc.GetLocationFromBookmark(x.Start))
            using (Location yLocation = m_viewModelDoc.GetLocationFromBookmark(y.Start))
            {
                return NativeCommandExecutor.Instance.CompareLocations(xLocation, yLocation);
            }
        }
    }
}
