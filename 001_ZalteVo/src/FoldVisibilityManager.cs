/*
 * Maps physical buffer lines to the virtual lines that stay on screen once folds are collapsed or
 * the view is narrowed. The OffsetManager holds the per-line visibility flags, the
 * explicit-collapse flags and the virtual line count. Fold levels come from the Buffer, and the
 * editor control is notified after each structural change and scrolled when a fold leaves the
 * view. Mutating methods hold the buffer's write lock and queries hold its read lock; Narrow and
 * ExpandFold call other locking members while already holding the write lock. A cached
 * physical/virtual line pair speeds up repeated conversions and is dropped whenever visibility
 * changes.
 */
using System;


namespace ZalteVo
{
    /// <summary>
    /// Keeps track of which physical lines are visible when folds are collapsed, expanded or narrowed.
    /// </summary>
    internal class FoldVisibilityManager
    {
        // Helper variables to improve performance of PhysicalToVirtual and VirtualToPhysical
        int _nLastPhysicalLine = -1;
        /// <summary>
        /// Together with _nLastPhysicalLine this forms a cached pair: visible physical line
        /// _nLastPhysicalLine is virtual line _nLastVirtualLine. Both are -1 when no pair is
        /// cached, which makes the conversions recount from the first visible line.
        /// </summary>
        int _nLastVirtualLine = -1;

        /// <summary>
        /// Set by Narrow and cleared by ExpandAllFolds and ExpandFolds. CollapseFold and ExpandFold
        /// leave it as it is.
        /// </summary>
        private bool _bNarrowed;
        private Buffer _buffer;
        private SynEdControl _control;
        private OffsetManager _offsetMgr;

        public FoldVisibilityManager(Buffer buffer, OffsetManager offsetMgr, SynEdControl control)
        {
            _buffer = buffer;
            _offsetMgr = offsetMgr;
            _control = control;
        }

        /// <summary>
        /// Collapses the fold at the specified line. The physical lines of the fold are hidden
        /// and no longer counted as virtual lines.
        /// </summary>
        public void CollapseFold(int nLine)
        {
            // These defaults cover a fold that runs to the end of the buffer: if no ending line is
            // found below, the hidden range stops at the last line.
            int fromPhysicalFold = 0;
            int toPhysicalFold = _buffer.LineCount - 1;
            try
            {
                _buffer.WriteLock();
                // When nLine starts a fold that is already collapsed (its next line hidden), the
                // fold is worked out from the line above instead. The first and last lines are
                // excluded so that nLine - 1 and nLine + 1 stay in range.
                if (nLine != 0 && nLine != _offsetMgr.LineCount - 1
                    && _buffer.IsFoldStart(nLine) && !_offsetMgr.IsLineVisible(nLine + 1))
                    nLine--;
                int nLevel = _buffer.GetFoldLevel(nLine);
                if (nLine != _buffer.LineCount - 1 && _buffer.GetFoldLevel(nLine + 1) > nLevel)
                {
                    // if next level has higher level then this is a collapse
                    // from nLine
                    fromPhysicalFold = nLine + 1;
                    for (int i = nLine + 1; i < _buffer.LineCount; i++)
                    {
                        if (_buffer.GetFoldLevel(i) <= nLevel)
                        {
                            toPhysicalFold = i - 1;
                            break;
                        }
                    }
                }
                else
                {
                    // search fold Level 
                    bool bfound = false;
                    for (int i = nLine - 1; i >= 0; i--)
                    {
                        if (_buffer.GetFoldLevel(i) < nLevel)
                        {
                            fromPhysicalFold = i + 1;
                            bfound = true;
                            break;
                        }
                    }
                    // A line at the outermost level has no enclosing fold. Returning here still
                    // releases the lock through finally, but skips the notification and the
                    // scrolling.
                    if (!bfound) // no lower level exists
                        return;
                    // find end of this fold level
                    for (int i = nLine + 1; i < _buffer.LineCount; i++)
                    {
                        if (_buffer.GetFoldLevel(i) < nLevel)
                        {
                            toPhysicalFold = i - 1;
                            break;
                        }
                    }
                }

                // hide physical lines
                int nVirtualLength = toPhysicalFold - fromPhysicalFold + 1;
                for (int i = fromPhysicalFold; i <= toPhysicalFold; i++)
                {
                    // Lines already hidden, for example by an inner collapsed fold, are not
                    // subtracted again. VirtualLineCount therefore drops only by the lines this
                    // call newly hides.
                    if (_offsetMgr.IsLineVisible(i))
                        _offsetMgr.SetLineVisible(i, false);
                    else
                        nVirtualLength--; // invisible lines are not counted for vitual length					
                }

                // mark as collapsed
                _offsetMgr.SetExplicitlyCollapsed(fromPhysicalFold - 1, true);

                // adjust total hidden physical lines count
                _offsetMgr.VirtualLineCount -= nVirtualLength;
            }
            finally
            {
                _buffer.WriteUnlock();
            }

            // The notification clears the cached line pair before PhysicalToVirtual runs below.
            // The pair no longer matches the new visibility.
            FoldStructureChanged();

            // Ensure that the collapsed fold is visible in the edit control
            int nLastVisibleLine = PhysicalToVirtual(fromPhysicalFold);
            // fromPhysicalFold is now hidden, so PhysicalToVirtual maps it back to the visible
            // header line above it. If the view's top line lies below that header, the view
            // scrolls up to it, less the control's ElectricBorders margin.
            if (_control.FirstLine > nLastVisibleLine)
                _control.FirstLine = nLastVisibleLine - _control.Properties.ElectricBorders;
        }

        /// <summary>
        /// Makes every line visible and clears every explicit-collapse flag. When the virtual count
        /// already equals the line count it returns at once: the flags and the control are left
        /// untouched, but the narrowed state is still cleared.
        /// </summary>
        public void ExpandAllFolds()
        {
            try
            {
                _buffer.WriteLock();
                _bNarrowed = false;
                if (_offsetMgr.VirtualLineCount == _buffer.LineCount)
                    return;
                _offsetMgr.VirtualLineCount = _buffer.LineCount;
                for (int i = 0; i < _buffer.LineCount; i++)
                {
                    _offsetMgr.SetLineVisible(i, true);
                    _offsetMgr.SetExplicitlyCollapsed(i, false);
                }
                FoldStructureChanged();
            }
            finally
            {
                _buffer.WriteUnlock();
            }
        }

        /// <summary>
        /// Expands the fold.
        /// </summary>
        /// <param name="nLine">The physical line of the fold to expand.</param>
        /// <param name="bFully">true, if explicitly collapsed inner folds are expanded, too</param>
        /// <returns>The first line above an inner fold level, or -1.</returns>
        public int ExpandFold(int nLine, bool bFully)
        {
            // nAdjustedTopLine stays -1 unless an inner fold header is met in the range.
            // iNumLinesShown counts only lines that change from hidden to visible, and it later
            // drives both VirtualLineCount and scrolling.
            int nAdjustedTopLine = -1;
            int iNumLinesShown = 0;
            int fromPhysicalFold = 0;
            int toPhysicalFold = _buffer.LineCount - 1;

            try
            {
                _buffer.WriteLock();
                // The mark on nLine is cleared before anything else, so it is gone even when the
                // method returns -1 early.
                _offsetMgr.SetExplicitlyCollapsed(nLine, false);
                int nLevel = _buffer.GetFoldLevel(nLine);
                // Header case: nLine is visible and its next line is hidden and deeper. The range
                // runs from nLine + 1 to the line before the next line whose level is not greater
                // than nLine's.
                if (nLine != _buffer.LineCount - 1 && _offsetMgr.IsLineVisible(nLine)
                    && !_offsetMgr.IsLineVisible(nLine + 1)
                    && _buffer.GetFoldLevel(nLine + 1) > nLevel)
                {
                    fromPhysicalFold = nLine + 1;
                    for (int i = nLine + 1; i < _buffer.LineCount; i++)
                    {
                        if (_buffer.GetFoldLevel(i) <= nLevel)
                        {
                            toPhysicalFold = i - 1;
                            break;
                        }
                    }
                }
                else
                {
                    // find correct fold level:
                    // Fold level is the last level < nLevel that is above a visible line
                    bool bfound = false;
                    // Otherwise the enclosing fold is searched among visible lines only. Hidden
                    // lines above are skipped, and the range starts after the first visible line
                    // with a lower level.
                    for (int i = nLine - 1; i >= 0; i--)
                    {
                        if (!_offsetMgr.IsLineVisible(i))
                            continue;
                        if (_buffer.GetFoldLevel(i) < nLevel)
                        {
                            fromPhysicalFold = i + 1;
                            bfound = true;
                            break;
                        }
                    }
                    if (!bfound) // no lower fold level exists
                        return -1;
                    for (int i = nLine + 1; i < _buffer.LineCount; i++)
                    {
                        // The range ends before the next visible line with a lower level, or
                        // before LastVisibleLine, whichever comes first. If neither is met, the
                        // range runs to the last buffer line.
                        if ((_offsetMgr.IsLineVisible(i) && _buffer.GetFoldLevel(i) < nLevel)
                            || (i == LastVisibleLine))
                        {
                            toPhysicalFold = i - 1;
                            break;
                        }
                    }
                }
                // Levels in the range are compared with the level of its first line. Lines at that
                // level are always shown. Deeper lines belong to inner folds and are shown only
                // when bFully is set or their fold start is not explicitly collapsed.
                nLevel = _buffer.GetFoldLevel(fromPhysicalFold);
                for (int i = fromPhysicalFold; i <= toPhysicalFold; i++)
                {
                    if (_buffer.GetFoldLevel(i) > nLevel)
                    {
                        // if expanding all, we have to remember the first line above the nFoldlevel
                        if (nAdjustedTopLine == -1 && i != 0 && _buffer.IsFoldStart(i - 1))
                            nAdjustedTopLine = i - 1;
                        // The explicit-collapse flag is read on the line GetFoldStart reports for
                        // i, not on i itself.
                        int nStart = _buffer.GetFoldStart(i);
                        bool bExplicitlyCollapsed = _offsetMgr.IsExplicitlyCollapsed(nStart);
                        if (!_offsetMgr.IsLineVisible(i) && (bFully || !bExplicitlyCollapsed))
                        {
                            iNumLinesShown++;
                            _offsetMgr.SetLineVisible(i, true);
                        }
                        continue;
                    }
                    if (!_offsetMgr.IsLineVisible(i))
                    {
                        iNumLinesShown++;
                        _offsetMgr.SetLineVisible(i, true);
                    }
                }
                // VirtualLineCount grows by exactly the lines shown here. For example, a collapsed
                // header over three hidden lines with no inner folds gives iNumLinesShown 3.
                _offsetMgr.VirtualLineCount += iNumLinesShown;

                // If nLine is still hidden, it sat inside a fold this pass did not reach. The call
                // repeats on the now larger visible region and returns early, leaving the
                // notification and scrolling below to the repeated call.
                if (!bFully && !_offsetMgr.IsLineVisible(nLine))
                {
                    ExpandFold(nLine, false);
                    return nAdjustedTopLine;
                }
            }
            finally
            {
                _buffer.WriteUnlock();
            }
            FoldStructureChanged();

            int firstVisibleLine = PhysicalToVirtual(fromPhysicalFold);
            int topLine = _control.FirstLine;
            int numLinesVisible = _control.VisibleLineCount;
            // Scrolls only when the shown block reaches the bottom of the view and fits inside it.
            // Worked: first 40, shown 5, top 30 and 12 visible give 45 >= 42, so FirstLine becomes
            // 40 + 5 - 12 + 1 = 34.
            if (firstVisibleLine + iNumLinesShown >= topLine + numLinesVisible)
            {
                if (iNumLinesShown < numLinesVisible - 1)
                    _control.FirstLine = firstVisibleLine
                        + iNumLinesShown
                        - numLinesVisible
                        + 1;
            }
            return nAdjustedTopLine;
        }

        /// <summary>
        /// Rebuilds visibility from fold levels alone down to a guide depth. Explicit-collapse
        /// flags are left as they are, and any narrowing is dropped.
        /// </summary>
        public void ExpandFolds(int nFoldLevel)
        {
            try
            {
                _buffer.WriteLock();
                _bNarrowed = false;
                _offsetMgr.VirtualLineCount = _buffer.LineCount;
                // translate guidelevel into foldlevel
                nFoldLevel = (nFoldLevel - 1) * _buffer.Properties.IndentSize + 1;
                int lines = 0;
                bool bIsCollapsed = false;
                for (int i = 0; i < _buffer.LineCount; i++)
                {
                    if (!bIsCollapsed || _buffer.GetFoldLevel(i) < nFoldLevel)
                    {
                        bIsCollapsed = true;
                        _offsetMgr.SetLineVisible(i, true);
                        lines++;
                    }
                    else
                    {
                        _offsetMgr.SetLineVisible(i, false);
                    }
                }
                _offsetMgr.VirtualLineCount = lines;
            }
            finally
            {
                _buffer.WriteUnlock();
            }
            FoldStructureChanged();
        }

        /// <summary>
        /// Notification that fold structure has changed.
        /// </summary>
        private void FoldStructureChanged()
        {
            // Any visibility change can shift the virtual numbering, so the cached pair is dropped
            // before the control is told.
            _nLastPhysicalLine = -1;
            _nLastVirtualLine = -1;
            _control.FoldStructureChanged();
        }

        /// <summary>
        /// Scans forward from the line after nLine and returns the first visible physical line, or
        /// -1 if there is none. nLine itself must be in range even though its own visibility is not
        /// checked.
        /// </summary>
        public int GetNextVisibleLine(int nLine)
        {
            try
            {
                _buffer.ReadLock();
                if (nLine < 0 || nLine >= _offsetMgr.LineCount)
                    throw new ArgumentOutOfRangeException("nLine");
                for (int i = nLine + 1; i < _buffer.LineCount; i++)
                {
                    if (_offsetMgr.IsLineVisible(i))
                        return i;
                }
                return -1;
            }
            finally
            {
                _buffer.ReadUnlock();
            }
        }

        /// <summary>
        /// Mirror of GetNextVisibleLine, scanning upward. It returns -1 when every line above is
        /// hidden or nLine is 0.
        /// </summary>
        public int GetPrevVisibleLine(int nLine)
        {
            try
            {
                _buffer.ReadLock();
                if (nLine < 0 || nLine >= _offsetMgr.LineCount)
                    throw new ArgumentOutOfRangeException("nLine");
                for (int i = nLine - 1; i >= 0; i--)
                {
                    if (_offsetMgr.IsLineVisible(i))
                        return i;
                }
                return -1;
            }
            finally
            {
                _buffer.ReadUnlock();
            }
        }

        /// <summary>
        /// Invalidates the fold level
        /// </summary>
        /// <param name="nStartLine">The first physical line whose fold level is invalid.</param>
        public void Invalidate(int nStartLine)
        {
            // Only a cached pair at or after nStartLine can be stale. A pair above the first
            // changed line still holds and is kept.
            if (_nLastPhysicalLine >= nStartLine)
            {
                _nLastPhysicalLine = -1;
                _nLastVirtualLine = -1;
            }
            _offsetMgr.InvalidateFoldLevel(nStartLine);
        }

        public bool IsLineVisible(int nLine)
        {
            try
            {
                _buffer.ReadLock();
                // Unlike the other queries, an out-of-range line reports false instead of
                // throwing.
                if (nLine < 0 || nLine >= _offsetMgr.LineCount)
                    return false;
                return _offsetMgr.IsLineVisible(nLine);
            }
            finally
            {
                _buffer.ReadUnlock();
            }
        }

        /// <summary>
        /// Narrows the view frame
        /// </summary>
        /// <param name="nStartLine">The first physical line that stays visible.</param>
        /// <param name="nEndLine">The last physical line that stays visible.</param>
        public void Narrow(int nStartLine, int nEndLine)
        {
            try
            {
                _buffer.WriteLock();
                if (!(nStartLine <= nEndLine && nStartLine >= 0)
                    || nEndLine >= _offsetMgr.LineCount)
                    throw new ArgumentOutOfRangeException("nStartLine, nEndLine");
                // If the range reaches past the current visible region, all folds are opened
                // first. Otherwise, if nStartLine is a collapsed header, its fold is opened so the
                // range's own lines can be shown.
                if (nStartLine < FirstVisibleLine || nEndLine > LastVisibleLine)
                    ExpandAllFolds();
                else if (nStartLine != _offsetMgr.LineCount - 1
                         && !_offsetMgr.IsLineVisible(nStartLine + 1))
                    ExpandFold(nStartLine, false);
                // Starting from the current virtual count, each line outside nStartLine..nEndLine
                // that is still visible is hidden and subtracted. Lines already hidden cost
                // nothing.
                int lines = _offsetMgr.VirtualLineCount;
                for (int i = 0; i < nStartLine; i++)
                {
                    if (_offsetMgr.IsLineVisible(i))
                    {
                        lines--;
                        _offsetMgr.SetLineVisible(i, false);
                    }
                }
                for (int i = nEndLine + 1; i < _buffer.LineCount; i++)
                {
                    if (_offsetMgr.IsLineVisible(i))
                    {
                        lines--;
                        _offsetMgr.SetLineVisible(i, false);
                    }
                }
                _offsetMgr.VirtualLineCount = lines;
                // Set after the nested ExpandAllFolds call, which clears the flag, so the flag
                // ends true.
                _bNarrowed = true;
            }
            finally
            {
                _buffer.WriteUnlock();
            }
            FoldStructureChanged();
        }

        /// <summary>
        /// Returns the virtual index of a physical line. A hidden line maps to the nearest visible
        /// line above it, and a hidden line with no visible line above it maps to 0.
        /// </summary>
        public int PhysicalToVirtual(int nLine)
        {
            int result = 0;

            try
            {
                _buffer.ReadLock();
                if (nLine < 0 || nLine >= _offsetMgr.LineCount)
                    throw new ArgumentOutOfRangeException("nLine");

                // With nothing hidden the mapping is the identity, and the cached pair is neither
                // used nor updated.
                if (VirtualLineCount == _buffer.LineCount)
                    return nLine;

                while (!_offsetMgr.IsLineVisible(nLine) && nLine > 0)
                    nLine--;
                if (nLine == 0 && !_offsetMgr.IsLineVisible(nLine))
                    return 0;

                if (_nLastPhysicalLine == nLine)
                {
                }
                else if (_nLastPhysicalLine != -1 && nLine > _nLastPhysicalLine)
                {
                    while (true)
                    {
                        if (_nLastPhysicalLine == nLine)
                            break;
                        if (_offsetMgr.IsLineVisible(_nLastPhysicalLine))
                            ++_nLastVirtualLine;
                        if (_nLastPhysicalLine == _buffer.LineCount - 1)
                            break;
                        ++_nLastPhysicalLine;
                    }
                }
                else if (nLine < _nLastPhysicalLine && _nLastPhysicalLine - nLine > nLine)
                {
                    // Walks back from the cached pair only when the gap from the cache exceeds
                    // nLine itself. Each visible line left behind lowers the virtual index by one.
                    while (true)
                    {
                        if (_nLastPhysicalLine == nLine)
                            break;
                        if (_offsetMgr.IsLineVisible(_nLastPhysicalLine))
                            --_nLastVirtualLine;
                        if (_nLastPhysicalLine == 0)
                            break;
                        --_nLastPhysicalLine;
                    }
                }
                else
                {
                    // Otherwise counting restarts at the first visible line, which is virtual 0,
                    // and adds one for each visible line passed on the way to nLine.
                    _nLastPhysicalLine = 0;
                    while (!_offsetMgr.IsLineVisible(_nLastPhysicalLine))
                        ++_nLastPhysicalLine;
                    _nLastVirtualLine = 0;
                    while (_nLastPhysicalLine != nLine)
                    {
                        if (_offsetMgr.IsLineVisible(_nLastPhysicalLine))
                            ++_nLastVirtualLine;
                        if (_nLastPhysicalLine == _buffer.LineCount - 1)
                            break;
                        ++_nLastPhysicalLine;
                    }
                }
                // A result outside 0..VirtualLineCount - 1 is raised as IndexOutOfRangeException
                // rather than returned.
                if (_nLastVirtualLine < 0 || _nLastVirtualLine >= _offsetMgr.VirtualLineCount)
                    throw new IndexOutOfRangeException("_nLastVirtualLine");
                result = _nLastVirtualLine;
            }
            finally
            {
                _buffer.ReadUnlock();
            }
            return result;
        }

        /// <summary>
        /// Inverse of PhysicalToVirtual: finds the visible physical line that holds virtual index
        /// nLine, reusing and updating the same cached pair.
        /// </summary>
        public int VirtualToPhysical(int nLine)
        {
            int result = 0;
            try
            {
                _buffer.ReadLock();
                if (nLine < 0 || nLine >= _offsetMgr.VirtualLineCount)
                {
                    throw new ArgumentOutOfRangeException("nLine");
                }

                if (VirtualLineCount == _buffer.LineCount)
                    return nLine;

                if (_nLastVirtualLine == nLine)
                {
                }
                else if (_nLastVirtualLine != -1 && nLine > _nLastVirtualLine)
                {
                    while (true)
                    {
                        if (_offsetMgr.IsLineVisible(_nLastPhysicalLine))
                        {
                            if (_nLastVirtualLine == nLine)
                                break;
                            _nLastVirtualLine++;
                        }
                        if (_nLastPhysicalLine == _buffer.LineCount - 1)
                            break;
                        _nLastPhysicalLine++;
                    }
                }
                else if (nLine < _nLastVirtualLine && _nLastVirtualLine - nLine > nLine)
                {
                    while (true)
                    {
                        if (_offsetMgr.IsLineVisible(_nLastPhysicalLine))
                        {
                            if (_nLastVirtualLine == nLine)
                                break;
                            --_nLastVirtualLine;
                        }
                        if (_nLastPhysicalLine == 0)
                            break;
                        --_nLastPhysicalLine;
                    }
                }
                else
                {
                    // The restart counts from the first visible line as virtual 0. If nLine is
                    // never matched, the walk stops at the last buffer line.
                    _nLastPhysicalLine = 0;
                    while (!_offsetMgr.IsLineVisible(_nLastPhysicalLine))
                        ++_nLastPhysicalLine;
                    _nLastVirtualLine = 0;
                    while (true)
                    {
                        if (_offsetMgr.IsLineVisible(_nLastPhysicalLine))
                        {
                            if (_nLastVirtualLine == nLine)
                                break;
                            ++_nLastVirtualLine;
                        }
                        if (_nLastPhysicalLine == _buffer.LineCount - 1)
                            break;
                        ++_nLastPhysicalLine;
                    }
                }

                if (_nLastPhysicalLine < 0 || _nLastPhysicalLine >= _buffer.LineCount)
                    throw new IndexOutOfRangeException("_nLastPhysicalLine");
                result = _nLastPhysicalLine;
            }
            finally
            {
                _buffer.ReadUnlock();
            }
            return result;
        }

        /// <summary>
        /// First visible physical line. 
        /// </summary>
        public int FirstVisibleLine
        {
            // Returns -1 only when no line is visible.
            get
            {
                try
                {
                    _buffer.ReadLock();
                    for (int i = 0; i < _buffer.LineCount; i++)
                    {
                        if (_offsetMgr.IsLineVisible(i))
                        {
                            return i;
                        }
                    }
                    return -1;
                }
                finally
                {
                    _buffer.ReadUnlock();
                }
            }
        }

        /// <summary>
        /// Returns true, if narrowed
        /// </summary>
        public bool IsNarrowed
        {
            get { return _bNarrowed; }
        }

        /// <summary>
        /// Last visible physical line.
        /// </summary>
        public int LastVisibleLine
        {
            get
            {
                // Scans from the bottom and returns -1 only when no line is visible.
                try
                {
                    _buffer.ReadLock();
                    for (int i = _buffer.LineCount - 1; i >= 0; i--)
                    {
                        if (_offsetMgr.IsLineVisible(i))
                        {
                            return i;
                        }
                    }
                }
                finally
                {
                    _buffer.ReadUnlock();
                }
                return -1;
            }
        }

        /// <summary>
        /// Read straight from the offset manager, so it reflects every change made by the methods
        /// here.
        /// </summary>
        public int VirtualLineCount
        {
            get { return _offsetMgr.VirtualLineCount; }
        }
    }
}
