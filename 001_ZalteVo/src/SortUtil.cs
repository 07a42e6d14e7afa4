/*
 * Sorts the children of a tree-table node in place, using only GetChild and SwapChildren, and
 * reports whether any child actually moved. QuickSort partitions the inclusive range [start, end]
 * around the middle child and recurses on each side. It hands sides of eleven or fewer children to
 * InsertSort. DEFAULT_COMPARER is for children that implement IComparable.
 */
using System;
using System.Collections;
using System.Diagnostics;

namespace ZalteVo
{
    internal static class SortUtil 
	{
        #region Fields

        internal static readonly IComparer DEFAULT_COMPARER = new DefaultComparer();

        #endregion
        
        #region Methods

        private static bool InsertSort(ITreeTableNode node, IComparer comparer, int nStart, int nEnd)
        {
            Debug.Assert(node     != null);
            Debug.Assert(comparer != null);

            bool bSwappedNodes = false;
            if (nEnd > nStart)
            {
                for (int i = nStart + 1; i <= nEnd; i++)
                {
                    for (int j = i; j > nStart; j--)
                    {                             				    
                        // Stops on equal keys, so equal children keep their order and cause no
                        // reported swap.
                        if (comparer.Compare(node.GetChild(j), node.GetChild(j - 1)) >= 0)
                        {
                            break;
                        }
                        node.SwapChildren(j, j - 1);
                        bSwappedNodes = true;
                    }
                }
            }
            return bSwappedNodes;
        }

        internal static bool QuickSort(ITreeTableNode node, IComparer comparer, int start, int end)
        {
            bool bSwappedNodes = false;
            int begin = start;
            int finish = end;

            // The pivot is held as the child itself, not its index, so it stays correct while
            // swaps move children around.
            ITreeTableNode pivot = node.GetChild((start + end) / 2);

            do
            {
                // The bound checks keep both scans inside [start, end].
                while (comparer.Compare(node.GetChild(begin), pivot) < 0 && begin < end)
                {
                    ++begin;
                }
                while (comparer.Compare(pivot, node.GetChild(finish)) < 0 && finish > start)
                {
                    --finish;
                }

                if (begin <= finish)
                {
                    // Children that compare equal are passed over without swapping, so the result
                    // flag only turns true on a real reordering.
                    if (begin != finish && comparer.Compare(node.GetChild(begin), node.GetChild(finish)) != 0)
                    {
                        node.SwapChildren(begin, finish);						
                        bSwappedNodes = true;
                    }
					++begin;
					--finish;               
                }
            }
            while (begin <= finish);

            if (start < finish)
            {
                // For example, with start 0 and finish 8 the difference is 8, so the left side
                // goes to InsertSort; a difference of 11 or more recurses instead.
                if (finish - start > 10)
                {
                    bSwappedNodes |= QuickSort(node, comparer, start, finish);
                }
                else
                {
                    bSwappedNodes |= InsertSort(node, comparer, start, finish);
                }
            }
            if (begin < end)
            {
                if (end - begin > 10)
                {
                    return QuickSort(node, comparer, begin, end) || bSwappedNodes;
                }
                else
                {
                    return InsertSort(node, comparer, begin, end) || bSwappedNodes;
                }
            }
            return bSwappedNodes;
        }

        #endregion

        private class DefaultComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                // Throws InvalidCastException if x does not implement IComparable.
                return ((IComparable) x).CompareTo(y);
            }
        }
	}
}
