/*
 * Exposes one GfxCell to UI Automation as a fragment in a tree that mirrors the cell hierarchy.
 * Each provider knows its cell, its index in the parent's cell collection, and the path of indices
 * leading to the parent. Child and sibling navigation build new providers on demand from those
 * indices, and the same index path forms both the AutomationId and the runtime id. The selection
 * pattern writes through to the cell's Selected flag, while the value pattern is read-only and
 * returns JSON built from GfxCellInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using System.Windows.Forms;
using ZalteVo.Common;
using Newtonsoft.Json;

namespace ZalteVo
{
    public class GfxCellUiaProvider : AbstractFragmentProvider, IValueProvider, ISelectionItemProvider
    {
        /// <summary>
        /// path holds the ancestors' indices from outermost down to the parent and excludes this
        /// cell's own index. Siblings from GetNextSibling and GetPreviousSibling reuse the same
        /// list instance.
        /// </summary>
        public GfxCellUiaProvider(GfxCell gfxCell, IRawElementProviderFragment fragmentParent, int indexInParent, List<int> path)
            : base(fragmentParent, fragmentParent.FragmentRoot)
        {
            _path = path;
            _gfxCell = gfxCell;
            _nIndexInParent = indexInParent;

            AddStaticProperty(AutomationElementIdentifiers.ControlTypeProperty.Id, ControlType.Custom.Id);
            AddStaticProperty(AutomationElementIdentifiers.LocalizedControlTypeProperty.Id, "GfxCell");

            AddStaticProperty(30107, "UI Automation Provider for GfxCell");
            // AutomationId is the parent path followed by this cell's own index, joined by
            // underscores.
            AddStaticProperty(AutomationElementIdentifiers.AutomationIdProperty.Id, String.Join("_", _path.Concat(new[] { _nIndexInParent })));
            AddStaticProperty(AutomationElementIdentifiers.IsKeyboardFocusableProperty.Id, true);

            AddStaticProperty(AutomationElementIdentifiers.IsControlElementProperty.Id, true);
            AddStaticProperty(AutomationElementIdentifiers.IsContentElementProperty.Id, true);
        }

        #region Public Functions

        #region ISelectionItemProvider
        /// <summary>
        /// AddToSelection and Select both only set the cell's Selected flag; neither clears any
        /// other cell here.
        /// </summary>
        public void AddToSelection()
        {
            _gfxCell.Selected = true;
        }

        public void RemoveFromSelection()
        {
            _gfxCell.Selected = false;
        }

        public void Select()
        {
            _gfxCell.Selected = true;
        }
        #endregion ISelectionItemProvider

        #region IValueProvider interface

        public void SetValue(string value)
        {
            // We are read-only...
        }
        #endregion // IValueProvider interface

        #endregion Public Functions

        #region Protected Functions

        /// <summary>
        /// The child's path is this provider's path plus its own index. With path [0] and index 2,
        /// the first child gets path [0, 2], index 0 and AutomationId "0_2_0".
        /// </summary>
        protected override IRawElementProviderFragment GetFirstChild()
        {
            if (_gfxCell.HasChildren)
            {
                int index = 0;
                List<int> path = new List<int>(_path.Count + 1);
                path.AddRange(_path);
                path.Add(_nIndexInParent);
                return new GfxCellUiaProvider(_gfxCell.Cells[index], this, index, path);
            }
            return null;
        }

        protected override IRawElementProviderFragment GetLastChild()
        {
            if (_gfxCell.HasChildren)
            {
                int index = _gfxCell.Cells.Count - 1;
                List<int> path = new List<int>(_path.Count + 1);
                path.AddRange(_path);
                path.Add(_nIndexInParent);
                return new GfxCellUiaProvider(_gfxCell.Cells[index], this, index, path);
            }
            return null;
        }

        /// <summary>
        /// Returns the cell's runtime class name, so cells of the same type share one name.
        /// </summary>
        protected override string GetName()
        {
            return _gfxCell.GetType().Name;
        }

        /// <summary>
        /// Siblings come from the cell's Container and share this provider's parent and path; the
        /// last index yields null.
        /// </summary>
        protected override IRawElementProviderFragment GetNextSibling()
        {
            GfxCellCollection parentCells = _gfxCell.Container;

            if (_nIndexInParent < parentCells.Count - 1)
            {
                int index = _nIndexInParent + 1;
                return new GfxCellUiaProvider(parentCells[index], _fragmentParent, index, _path);
            }

            return null;
        }

        #region IRawElementProviderSimple
        /// <summary>
        /// Answers both the value and selection-item patterns with this object; other pattern ids
        /// go to the base.
        /// </summary>
        public override object GetPatternProvider(int patternId)
        {
            if (patternId == ValuePatternIdentifiers.Pattern.Id || patternId == SelectionItemPatternIdentifiers.Pattern.Id)
                return this;

            return base.GetPatternProvider(patternId);
        }

        protected override IRawElementProviderFragment GetPreviousSibling()
        {
            GfxCellCollection parentCells = _gfxCell.Container;
            if (_nIndexInParent > 0)
            {
                int index = _nIndexInParent - 1;
                return new GfxCellUiaProvider(parentCells[index], _fragmentParent, index, _path);
            }

            return null;
        }

        public override object GetPropertyValue(int propertyId)
        {
            return base.GetPropertyValue(propertyId);
        }

        /// <summary>
        /// The runtime id is 3, then the path, then the own index. Path [1, 4] with index 2 gives
        /// [3, 1, 4, 2], so distinct tree positions get distinct ids.
        /// </summary>
        public override int[] GetRuntimeId()
        {
            List<int> runtimeId = new List<int>(_path.Count + 1);
            runtimeId.Add(3);
            runtimeId.AddRange(_path);
            runtimeId.Add(_nIndexInParent);

            return runtimeId.ToArray();
        }
        #endregion IRawElementProviderSimple

        #endregion Protected Functions

        #region Public Properties

        public override Rect BoundingRectangle
        {
            get
            {
                // Converts AbsoluteBounds from the control's client coordinates to screen
                // coordinates, then copies the result into a WPF Rect.
                System.Drawing.Rectangle bounds = _gfxCell.Control.RectangleToScreen(_gfxCell.AbsoluteBounds);
                return new System.Windows.Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }
        }

        #region IValueProvider interface

        public bool IsReadOnly { get { return true; } }

        /// <summary>
        /// Builds a fresh snapshot on every read. A JsonSerializationException becomes the literal
        /// text "Exception", while other exceptions propagate.
        /// </summary>
        public string Value
        {
            get
            {
                // prepare cell information and serialize

                GfxCellInfo cellInfo = new GfxCellInfo(_gfxCell);
                try
                {
                    return JsonConvert.SerializeObject(cellInfo, Newtonsoft.Json.Formatting.Indented);
                }
                catch (JsonSerializationException)
                {
                    return "Exception";
                }
            }
        }
        #endregion

        #region ISelectionItemProvider

        public bool IsSelected { get { return _gfxCell.Selected; } }
        /// <summary>
        /// The parent fragment serves as the selection container.
        /// </summary>
        public IRawElementProviderSimple SelectionContainer { get { return _fragmentParent;  } }
        #endregion

        #endregion Public Properties

        #region Private Fields

        GfxCell _gfxCell;
        /// <summary>
        /// Position of this cell in its Container's list; sibling navigation and the runtime id
        /// both rely on it.
        /// </summary>
        int _nIndexInParent;

        /// <summary>
        /// This is a sequence of indices (list indexes) that is required to
        /// get the GfxCell in the GUI tree via bottom-up traversal. 
        /// 
        /// Each index identifies a certain item which is located in the list of child 
        /// items of the containing parent item, etc. until the root item is reached.
        /// 
        /// So this is basically the location of the GfxCell (i.e. its path).
        /// </summary>
        List<int> _path;
        #endregion
    }
}
