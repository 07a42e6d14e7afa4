/*
 * Holds a fixed array of intellisense items plus an optional filtered subset, narrowed by a
 * case-insensitive substring match on each item's main text and by a selected scope drawn from the
 * items' own scope names. Each new search text goes through CheckFilter, which clears the subset
 * when the text got shorter and then either resets it or hands it to AdaptFilter to rebuild or
 * narrow it. UpdateScopeFilter only stores the scope index and raises a read-once flag that the
 * caller passes back into CheckFilter. ItemCount, GetItemAtIndex and HighlightSearchString use the
 * subset while it is enabled and non-empty, otherwise the full array. LastSearchText is read here
 * but never written, so the shrink check and the highlighting compare against whatever the caller
 * last stored there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Utilities;
using System.Drawing;
using System.Windows.Forms;

namespace ZalteVo
{
    /// <summary>
    /// Provides items for intellisense and also the filter functionality for it
    /// </summary>
    class IntellisenseItemProvider
    {
        /// <summary>
        /// The full array from the constructor; it is indexed directly whenever the filter is
        /// inactive.
        /// </summary>
        private IntelliSenseItem[] _items;
        /// <summary>
        /// An empty subset normally means no filter is applied, unless _bScopeFilterReturnedNull
        /// marks it as an empty scope result.
        /// </summary>
        private LList<IntelliSenseItem> _filteredItems;
        /// <summary>
        /// Index 0 is always the all-scope entry, followed by distinct non-empty scope names in the
        /// order they first appear.
        /// </summary>
        private LList<String> _availableScopes;
 
        /// <summary>
        /// Position in _availableScopes; 0 selects the all-scope.
        /// </summary>
        private int _currentScopeFilterIndex;
        private bool _bEnableFilter;
        /// <summary>
        /// Set by a scope rebuild that matched nothing, because an empty result and an inactive
        /// filter both leave _filteredItems empty.
        /// </summary>
        private bool _bScopeFilterReturnedNull = false;
        private bool _bScopeRecentlyChanged = false;
        string stScopeAll = Strings.IntellisenseView_FilterName_All;
        
        internal String LastSearchText { get; set; }
        
        /// <summary>
        /// Indicates whether the filter is active i.e. internal list has items.
        /// </summary>
        internal bool IsFilterActive
        {
            get { if (_bEnableFilter)
                    return _filteredItems.Count > 0;
                else
                    return false;
            }
        }
        
        /// <summary>
        /// Indicates whether the filter may get active i.e. gets triggered for input.
        /// </summary>
        private bool IsFilterEnabled
        {
            get { return _bEnableFilter; }
        }
        
        /// <summary>
        /// Returns the amount of items. 
        /// </summary>
        internal int ItemCount
        {
            get{
                // Example: a scope with no matching items leaves the flag set and the subset
                // empty, so this returns 0 rather than _items.Length.
                if (_bScopeFilterReturnedNull && _filteredItems.Count == 0)
                    return 0;
                else if(IsFilterActive)
                return _filteredItems.Count;
                else
                    return _items.Length;
            }
        }
        
        /// <summary>
        /// Notification that the scope has been changed
        /// </summary>
        internal bool ScopeChanged {
            get { 
                // Reading clears the flag, so a second read returns false until UpdateScopeFilter
                // runs again.
                bool bReturn = _bScopeRecentlyChanged;
                _bScopeRecentlyChanged = false;
                return bReturn;
            }       
            private set {
                _bScopeRecentlyChanged = value;
            }
        }
        
        /// <summary>
        /// Returns the amount of registered scopes
        /// </summary>
        internal int ScopeCount
        {
            get{
                return _availableScopes.Count;
            }
        }

        /// <summary>
        /// Returns the list of all scopes
        /// </summary>
        internal IEnumerable RegisteredScopes
        {
            get { return _availableScopes; }
        }
        
        /// <summary>
        /// Constructor for IntelliSenseItems
        /// </summary>
        /// <param name="items">Array of items</param>
        /// <param name="bEnableFiltering">Indicates whether the filter is to be enabled</param>
        public IntellisenseItemProvider(IntelliSenseItem[] items, bool bEnableFiltering)
        {
            _items = items;
            _filteredItems = new LList<IntelliSenseItem>();
            _bEnableFilter = bEnableFiltering;

            LastSearchText = String.Empty;
            
            _currentScopeFilterIndex = 0;
            
            _availableScopes = new LList<string>();
            // Added first so that index 0 maps to the all-scope, which DetermineNavigation and
            // CheckFilter rely on.
            _availableScopes.Add(stScopeAll);
            
            foreach (var item in items)
            {
                // Items without scopes are only matched by the all-scope.
                if (item.FilterScopes == null)
                    continue;
                
                foreach (String s in item.FilterScopes)
                {
                    // Example: items scoped {"A","B"} and {"B",""} yield the list [all, A, B].
                    if (!String.IsNullOrEmpty(s) && !_availableScopes.Contains(s))
                        _availableScopes.Add(s);
                }
            }
        }

        #region Filter Handling

        /// <summary>
        /// Returns an enumerable object for displaying the items corresponding to the current filter settings
        /// </summary>
        /// <returns> Enumerable object containing the contents shown in intellisense</returns>
        internal System.Collections.IEnumerable GetEnumerable()
        {
            // Chooses by count alone, so an empty subset yields the full array whether the filter
            // is off or a scope matched nothing.
            if (_filteredItems.Count != 0)
                return _filteredItems as IEnumerable;
            else
                return _items as IEnumerable;
        }
        
        /// <summary>
        /// Returns the item at the specified index
        /// </summary>
        /// <param name="index">Index of the item</param>
        /// <returns>IntelliSenseItem at the spcified index</returns>
        internal IntelliSenseItem GetItemAtIndex(int index)
        {
             // A negative index or an empty scope result returns a placeholder item instead of
             // indexing into either collection.
             if (index < 0 || (_bScopeFilterReturnedNull && _filteredItems.Count == 0))
                 return new IntelliSenseItem(null, null, "<< ??? >>", "", null, null);
             else if (IsFilterActive)
            {
                 // Clamps to the last filtered item, e.g. 3 items and index 5 give index 2; the
                 // unfiltered path has no such clamp.
                 if (index > _filteredItems.Count - 1)
                    index = _filteredItems.Count - 1;
                return _filteredItems[index];
            }
            else
                return _items[index];
        }
        
        /// <summary>
        /// Highlights the search string in the intellisense view if filter is active
        /// </summary>
        internal void HighlightSearchString(int currentIndex, Font font, Rectangle currentTextRectangle, TextFormatFlags formatFlags, Graphics g, Brush highlightBrush)
        {
            if (IsFilterActive)
            {
                int indexOfFilteredString = -1;
                // currentIndex is a position in the filtered list, not in _items.
                string stItemMainText = _filteredItems[currentIndex].MainText;
                indexOfFilteredString = stItemMainText.IndexOf(LastSearchText, StringComparison.OrdinalIgnoreCase);

                // One-character searches are not highlighted, matching CheckFilter, which does not
                // narrow by text under two characters.
                if (indexOfFilteredString >= 0 && LastSearchText.Length > 1)
                {
                    string stSubstringLeftOfFilteredText = stItemMainText.Substring(0, indexOfFilteredString);
                    string stFilteredText = stItemMainText.Substring(indexOfFilteredString, LastSearchText.Length);

                    // Wrapping the text in "<" and ">" and subtracting the width of "<>" cancels
                    // the fixed padding MeasureText adds and keeps whitespace at either end
                    // counted; e.g. "<ab>" at 30 px minus "<>" at 14 px gives an offset of 16.
                    int nHighlightStartXPosition = TextRenderer.MeasureText("<" + stSubstringLeftOfFilteredText + ">",
                                                                            font,
                                                                            currentTextRectangle.Size,
                                                                            formatFlags).Width -
                                                   TextRenderer.MeasureText("<>", font, currentTextRectangle.Size,
                                                                            formatFlags).Width;

                    int nHighlightBoxWidth = TextRenderer.MeasureText("<" + stFilteredText + ">",
                                                                      font,
                                                                      currentTextRectangle.Size,
                                                                      formatFlags).Width -
                                             TextRenderer.MeasureText("<>", font, currentTextRectangle.Size,
                                                                      formatFlags).Width;

                    // The box starts 2 px below the row top and is 2 px shorter.
                    Rectangle highlightRect = new Rectangle(
                        currentTextRectangle.X + nHighlightStartXPosition,
                        currentTextRectangle.Y + 2,
                        nHighlightBoxWidth,
                        currentTextRectangle.Height - 2);

                    // Clipped to the row so a match past the visible width is not painted outside
                    // it.
                    highlightRect.Intersect(currentTextRectangle);

                    g.FillRectangle(highlightBrush, highlightRect);
                }
            }
        }

        /// <summary>
        /// Resets the filter
        /// </summary>
        private void ResetFilter()
        {
            _filteredItems.Clear();
        }
        
        /// <summary>
        /// Adapts the filter based on search string
        /// </summary>
        private void AdaptFilter(string stSearchString, out bool bRefreshControl, bool bScopeChanged)
        {
            bRefreshControl = false;
            // Kept to detect whether the subset size changed.
            int nCount = _filteredItems.Count;

            // A scope change rebuilds from the full array, since the old subset may lack items of
            // the new scope.
            if (bScopeChanged)
            {
                //Complete rebuild needed
                _filteredItems.Clear();
                foreach (var item in _items)
                {
                    if (IsItemPartOfCurrentScope(item))
                    {
                        // Under two characters only the scope is applied, so the whole scope is
                        // listed.
                        if (stSearchString.Length < 2)
                        {
                            _filteredItems.Add(item);
                        }
                        else if ((item.MainText.IndexOf(stSearchString, StringComparison.OrdinalIgnoreCase) < 0)
                            == false)
                        {
                            _filteredItems.Add(item);
                        }
                    }
                }
                bRefreshControl = true;
                // Lets ItemCount and GetItemAtIndex report an empty result instead of falling back
                // to the full array.
                _bScopeFilterReturnedNull = _filteredItems.Count == 0;
            }
            else if (!IsFilterActive)
            {
                // The subset is empty here, so it is filled from the full array by the same scope
                // and text rules, without a clear.
                foreach (var item in _items)
                {
                    if (IsItemPartOfCurrentScope(item))
                    {
                        if (stSearchString.Length < 2)
                        {
                            _filteredItems.Add(item);
                        }
                        else if ((item.MainText.IndexOf(stSearchString, StringComparison.OrdinalIgnoreCase) < 0)
                            == false)
                        {
                            _filteredItems.Add(item);
                        }
                    }
                }                
            }
            else // Filter extension
            {
                //copy to achieve expected behaviour in case last char is deleted
                LList<IntelliSenseItem> collectionCopy = new LList<IntelliSenseItem> ();
                // Snapshot taken before narrowing so it can be restored.
                collectionCopy.AddRange (_filteredItems);
                
                // Walks backwards so RemoveAt does not shift indices still to be visited.
                for (int i=_filteredItems.Count-1;i>=0;i--)
                {
                    if ((_filteredItems [i].MainText.IndexOf (
                        stSearchString, StringComparison.OrdinalIgnoreCase) < 0) == true)
                    {
                        _filteredItems.RemoveAt(i);
                    }
                }
                
                //still nothing left, take back this order
                if (_filteredItems.Count == 0)
                {
                    // A character that matches nothing keeps the previous list shown and the
                    // filter active, instead of an empty view.
                    _filteredItems.AddRange (collectionCopy);
                }
            }
            
            // A rebuild always asks for a refresh even when the count is unchanged.
            if (nCount != _filteredItems.Count || bScopeChanged)
            {
                bRefreshControl = true;
            }            
        }
        
        /// <summary>
        /// Checks the filter based on search string.
        /// </summary>
        internal void CheckFilter(String stSearchString, out bool bRefreshControl, bool bScopeChanged)
        {
            bRefreshControl = false;

            if (IsFilterEnabled)
            {
                // On deletion the subset is cleared so AdaptFilter rebuilds from the full array,
                // since narrowing can only remove items.
                if (LastSearchText.Length > stSearchString.Length)
                {
                    ResetFilter();
                }
                // Example traces: "a" under the all-scope resets even if the scope just changed;
                // "" under scope 2 adapts; "ab" under the all-scope adapts.
                if ((stSearchString.Length > 1  || bScopeChanged ||
                        _currentScopeFilterIndex != 0) &&
                        !(stSearchString.Length == 1  &&
                        _currentScopeFilterIndex == 0))
                {
                    AdaptFilter(stSearchString, out bRefreshControl, bScopeChanged);
                }
                else
                {
                    // Clearing the flag here lets the full array show again.
                    ResetFilter();
                    _bScopeFilterReturnedNull = false;
                    bRefreshControl = true;
                }
            }
        }
        
        /// <summary>
        /// Returns whether the item is part of the current scope
        /// </summary>
        private bool IsItemPartOfCurrentScope(IntelliSenseItem item)
        {
            // Looked up per item, so the whole rebuild uses the scope stored in
            // _currentScopeFilterIndex.
            string stCurrentScope = CurrentScopeName();

            // Compared by string value against the resource name placed at index 0.
            if (stCurrentScope == stScopeAll)
                return true;

            if (item.FilterScopes != null)
            {
                foreach (String s in item.FilterScopes)
                {
                    if (s == stCurrentScope)
                        return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Update the scope filter
        /// </summary>
        internal void UpdateScopeFilter(int filterindex)
        {
            // No range check here; an out-of-range index makes CurrentScopeName return an empty
            // name.
            _currentScopeFilterIndex = filterindex;            
            // Nothing is rebuilt here; the flag is consumed by reading ScopeChanged.
            ScopeChanged = true;
        }
        
        /// <summary>
        /// Returns the string of the current scope name
        /// </summary>
        internal string CurrentScopeName()
        {
            if (_availableScopes.Count > _currentScopeFilterIndex
                && _currentScopeFilterIndex >= 0)
                return _availableScopes [_currentScopeFilterIndex];
            
            return "";
        }
        #endregion
        
        #region UI Navigation Methods
        /// <summary>
        /// Calculates the new position of the filter button.
        /// </summary>
        internal void DetermineNavigation(out bool bLeft, out bool bRight, out int currentItemCounter)
        {
            // The first entry only offers moving right.
            if (_currentScopeFilterIndex == 0)
            {
                bLeft = false;
                bRight = true;
            }
            else if (_currentScopeFilterIndex == _availableScopes.Count - 1)
            {
                bLeft = true;
                bRight = false;
            }
            else
            {
                bLeft = true;
                bRight = true;
            }

            // Counter is 1-based, e.g. index 2 of four scopes shows 3 with both arrows enabled.
            currentItemCounter = _currentScopeFilterIndex + 1;
        }
        #endregion
    }
}
