/*
 * Orders media items by their Title, ascending or descending as chosen when the comparer is built,
 * for sorts that take an IComparer.
 */
using System;
using System.Collections.Generic;

namespace CoverListViewTV
{
    class CoverFlowComparer : IComparer<MediaSourcesTV.MediaData>
    {
        private bool _sortDescending = false;

        public CoverFlowComparer(bool descending)
        {
            _sortDescending = descending;
        }

        public int Compare(MediaSourcesTV.MediaData x, MediaSourcesTV.MediaData y)
        {
            int d = 0;
            if (_sortDescending)
                d = y.Title.CompareTo(x.Title);
            else
                d = x.Title.CompareTo(y.Title);
            return d;
        }
    }
}
