using System;
using System.Collections.Generic;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class AnnotationDateComparer : IComparer<Annotation>
    {
        public int Compare(Annotation x, Annotation y)
        {
            // Not clear to me whether no date should come before or after a date
            // less than DateTime.Now.  For the time being, then, items without a
            // date are considered to all have the same date.
            if (!(x.Date.HasValue))
            {
                // Undated annotations sort before dated ones, and two undated ones compare equal.
                if (!(y.Date.HasValue))
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (!(y.Date.HasValue))
                {
                    return 1;
                }
            }

            DateTime xDate = x.Date.Value;
            DateTime yDate = y.Date.Value;

			return DateTime.Compare(xDate, yDate);
        }
    }
}
