using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.PInvoke;
using _3S.CoDeSys.Utilities;
using ZalteVo.Collections;
using TD.SandBar;

namespace ZalteVo
{
	/// <summary>
	/// A simple user control for editing properties.
	/// </summary>
	public class PropertyControl : UserControl
	{
		#region private members

		/// <summary>
		/// Lower bound for both columns in every width calculation.
		/// </summary>
		private const int MIN_COLUMN_WIDTH = 15;
		private bool _bChangeOfColumnWidthByHeaderDoubleClick;
		private bool _bColumnWidthLimited;
		// is true during EnablePropertyNodes function
		private bool _bInEnablePropertyNodes;
		private bool _bInLoadSaveProperties;
		private bool _bInRestoreExpandedNodes;
		private bool _bInRestoreSelectedNodes;
		private bool _bShowExpert = false;

		private WeakMulticastDelegate _ehColumnWidthsChanged;
		private int _iAvailableHorizontalSpace;
		private int _iLimitedColumnWidth;
		private int[] _lastValidColumnsWidths;
		private PropertyModel _model;
		private IPropertyModelProvider _modelProvider;
		private int[] _nColumnWidths;
		private bool _oldVerticalScrollbarVisible;
		private string _stPrevCategory = string.Empty;
		// they will be used if there is no IPropertyModelProvider2
		private string[] _tempExpandedNodes;
		private SelectedNode[] _tempSelectedNodes;

		#region VS Designer generated

		private IContainer components = null;
		private ButtonItem _expertButtonItem;
		private DropDownMenuItem _filterMenuItem;
		private GroupBox _groupBoxDesciption;
		private Label _labelDescription;
		private Panel _panelDescription;
		private MenuButtonItem _sortAscendingMenuItem;
		private DropDownMenuItem _sortByMenuItem;
		private MenuButtonItem _sortByNameMenuItem;
		private MenuButtonItem _sortByTypeMenuItem;
		private MenuButtonItem _sortDescendingMenuItem;
		private DropDownMenuItem _sortOrderMenuItem;
		private TD.SandBar.ToolBar _toolBar;
		private TreeTableView _treeTableView;

		#endregion
		#endregion
		#region private structures

		/// <summary>
		/// Snapshot of a selected node: its unique id and its child count at the time it was
		/// stored. RestoreSelectedNodes compares that count with the current one.
		/// </summary>
		private class SelectedNode
		{
			#region private members
			private int _iCountChilds;
			private string _stUniqueId;
			#endregion
			#region Construction

			internal SelectedNode(string stUniqueId, int iCountChilds)
			{
				_stUniqueId = stUniqueId;
				_iCountChilds = iCountChilds;
			}
			#endregion
			#region Internal properties
			internal int CountChilds
			{
				get { return _iCountChilds; }
			}

			internal string UniqueId
			{
				get { return _stUniqueId; }
			}
			#endregion
		}
		#endregion

		#region Construction

		public PropertyControl()
		{
			InitializeComponent();

			_expertButtonItem.Visible = _bShowExpert;
			
			_treeTableView.ColumnWidthChanged += OnColumnWidthChanged;
			_treeTableView.ColumnWidthChanging += OnColumnWidthChanging;
			// The last column is not user-resizable; its width is always derived by the width
			// handlers.
			_treeTableView.LastColumnResizable = false;
			_treeTableView.OnlyWhenFocused = true;

			_treeTableView.ColumnDblClick += OnColumnHeaderDblClick;
		}

		#endregion
		#region Public properties

		/// <summary>
		/// Gets all toolbar items of the 'by category' menu.
		/// </summary>
		private MenuButtonItem[] AllCategoryItems
		{
			get
			{
				MenuButtonItem[] items = new MenuButtonItem[_filterMenuItem.Items.Count];
				// cast to base class to be sure the array is filled from index 0...count of items.
				ToolbarItemBaseCollection itemsBase = _filterMenuItem.Items;
				ToolbarItemBase[] itemsArray = items;
				itemsBase.CopyTo(itemsArray, 0);
				return items;
			}
		}

		public int[] ColumnWidths
		{
			get { return _nColumnWidths; }
			set { _nColumnWidths = value; }
		}

		public IPropertyModelProvider PropertyModelProvider
		{
			get { return _modelProvider; }
			set
			{
				_modelProvider = value;
				if (_modelProvider != null && _modelProvider.PropertyModel != null)
				{
					// The provider's model must be a PropertyModel. The provider is attached only
					// if the model has none yet.
					_model = (PropertyModel)_modelProvider.PropertyModel;
					if (_model.PropertyModelProvider == null)
					{
						_model.PropertyModelProvider = _modelProvider;
					}
					_model.Reload();
				}
				else
				{
					_model = new PropertyModel();
				}

				try
				{
					_treeTableView.BeginUpdate();
					_treeTableView.Model = _model;
					LoadProperties(false);
					UpdateColumnWidths();
					ReloadCommandBar();
				}
				finally
				{
					_treeTableView.EndUpdate();
				}
			}
		}

		public event EventHandler ColumnWidthsChanged
		{
			add { _ehColumnWidthsChanged = WeakMulticastDelegate.CombineUnique(_ehColumnWidthsChanged, value); }
			remove { _ehColumnWidthsChanged = WeakMulticastDelegate.Remove(_ehColumnWidthsChanged, value); }
		}

		public bool ShowExpert
		{
			get { return _bShowExpert; }
			set
			{
				_bShowExpert = value;
				_expertButtonItem.Visible = _bShowExpert;
			}
		}

		/// <summary>
		/// Gets or sets whether the property items are sorted ascending or descending.
		/// </summary>
		public bool SortAscending
		{
			get { return _model.SortAscending; }
			set { _model.SortAscending = value; }
		}

		/// <summary>
		/// Gets or sets the category which should be shown.
		/// </summary>
		public string SortByCategory
		{
			get { return _model.SortByCategory; }
			set
			{
				_model.SortByCategory = value;
				SetCategoryCheckBox(value);

				System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyControl));
				// The normal icon marks the "all categories" state; the unchecked icon marks an
				// active category filter.
				if (String.IsNullOrEmpty(value))
				{
					_expertButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_expertButtonItem.Icon")));
				}
				else
				{
					_expertButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_expertButtonItemUnchecked.Icon")));
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the property items are sorted by type or by name.
		/// </summary>
		public bool SortByType
		{
			get { return _model.SortByType; }
			set { _model.SortByType = value; }
		}
		#endregion
		#region Public methods

		/// <summary>
		/// Selects the nodes specified by <paramref name="nodes" />. The nodes formerly selected get released.
		/// </summary>
		/// <param name="nodes"></param>
		public void ChangeSelection(IPropertyNode[] nodes)
		{
			// The selection is copied to an array first, because deselecting changes the
			// SelectedNodes collection.
			TreeTableViewNode[] releaseSelectedNodes = new TreeTableViewNode[_treeTableView.SelectedNodes.Count];
			_treeTableView.SelectedNodes.CopyTo(releaseSelectedNodes, 0);

			foreach (TreeTableViewNode selected in releaseSelectedNodes)
			{
				selected.Selected = false;
			}

			// only the first selected node should have the focus
			bool bIsFirstNode = true;
			foreach (IPropertyNode propertyNode in nodes)
			{
				// Nodes with no view node in the tree are skipped; only the first node that is
				// found gets focus.
				ITreeTableNode modelNode = _model.GetModelNode(propertyNode) as ITreeTableNode;
				TreeTableViewNode viewNode = _treeTableView.GetViewNode(modelNode);
				if (viewNode != null)
				{
					viewNode.Selected = true;
					if (bIsFirstNode)
					{
						viewNode.Focus();
						viewNode.EnsureVisible();
						bIsFirstNode = false;
					}
				}
			}
		}

		/// <summary>
		/// Collapses all nodes of the underlying PropertyModel.
		/// </summary>
		public void CollapseAll()
		{
			_treeTableView.CollapseAll();
		}

		/// <summary>
		/// Recursivly collects all expanded top-level nodes of the underlying ListView-Model into the list that is
		/// given by parameter <paramref name="listToFill"/>.
		/// </summary>
		/// <param name="nodes"></param>
		/// <param name="listToFill"></param>
		private void CollectExpandedNodes(TreeTableViewNodeCollection nodes, List<string> listToFill)
		{
			Debug.Assert(nodes != null);
			Debug.Assert(listToFill != null);

			foreach (TreeTableViewNode node in nodes)
			{
				if (node.Expanded && node.GetNodeCount(true) > 0)
				{
					AddUniqueNodeIdToList(node, listToFill);
				}

				CollectExpandedNodes(node.Nodes, listToFill);
			}
		}

		/// <summary>
		/// Ends the edit mode according to <PARAM NAME="bCancelEdit"></PARAM>.
		/// </summary>
		/// <param name="bCancelEdit"></param>
		public void EndEdit(bool bCancelEdit)
		{
			_treeTableView.EndEdit(bCancelEdit);
		}

		/// <summary>
		/// Gets the current edit position offset.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="nIndex"></param>
		/// <returns></returns>
		public long GetEditPositionOffset(IPropertyNode node, int nIndex)
		{
			IPropertyNode modelNode = _model.GetModelNode(node);
			if (modelNode != null)
			{
				TreeTableViewNode viewNode = _treeTableView.GetViewNode((ITreeTableNode)modelNode);
				return _treeTableView.GetEditPositionOffset(viewNode, nIndex);
			}

			return 0;
		}

		/// <summary>
		/// Gets the number of nodes in the underlying ListView.
		/// </summary>
		/// <returns></returns>
		public int GetNodeCount()
		{
			return _treeTableView.Nodes.Count;
		}

		/// <summary>
		/// <para>Gives the qualified name of <paramref name="viewNode"/> according to the naming conventions. E.g.: "parameters.controlwords.EnableLimit".</para>
		/// <para>The path is build from the root node down to the node according the parameter <paramref name="viewNode"/>.</para>
		/// </summary>
		/// <param name="viewNode"></param>
		/// <returns></returns>
		private string GetQualifiedNodeName(TreeTableViewNode viewNode)
		{
			if (viewNode == null)
				return string.Empty;
			PropertyNode node = _treeTableView.GetModelNode(viewNode) as PropertyNode;
			if (node == null)
				return string.Empty;

			string stUniqueId = node.UniqueId;
			// The qualified name is computed once and cached in UniqueId for later calls.
			if (String.IsNullOrEmpty(stUniqueId))
			{
				stUniqueId = GetQualifiedNodeName(node);
				node.UniqueId = stUniqueId;
			}
			return stUniqueId;
		}

		/// <summary>
		/// <para>Gives the qualified name of <paramref name="propertyNode"/> according to the naming conventions. E.g.: "parameters.controlwords.EnableLimit".</para>
		/// <para>The path is build from the root node down to the node according the parameter <paramref name="propertyNode"/>.</para>
		/// </summary>
		/// <param name="propertyNode"></param>
		/// <returns></returns>
		private string GetQualifiedNodeName(PropertyNode propertyNode)
		{
			if (propertyNode == null)
			{
				return string.Empty;
			}

			string stName = propertyNode.Id;

			IPropertyItem item = propertyNode.PropertyItem;
			if (item != null)
			{
				stName = item.Name;
			}

			// A root node's name is the whole path. Deeper nodes prepend their parent's path, e.g.
			// "a" + "." + "b" gives "a.b".
			if (propertyNode.Parent == null)
			{
				return stName;
			}

			TreeTableViewNode viewNode = _treeTableView.GetViewNode(propertyNode.Parent);
			PropertyNode parentNode = _treeTableView.GetModelNode(viewNode) as PropertyNode;
			return GetQualifiedNodeName(parentNode) + "." + stName;
		}

		/// <summary>
		/// Gets the currently selected nodes of the property model.
		/// </summary>
		/// <returns></returns>
		public IPropertyNode[] GetSelectedNodes()
		{
			IPropertyNode[] propertyNodes = new IPropertyNode[_treeTableView.SelectedNodes.Count];

			for (int i = 0; i < _treeTableView.SelectedNodes.Count; i++)
			{
				TreeTableViewNode viewNode = _treeTableView.SelectedNodes[i];
				IPropertyNode modelNode = _treeTableView.GetModelNode(viewNode) as IPropertyNode;
				propertyNodes[i] = _model.GetProviderNode(modelNode);
			}

			return propertyNodes;
		}

		/// <summary>
		/// Gets the number of currently selected nodes.
		/// </summary>
		/// <returns></returns>
		public int GetSelectionCount()
		{
			return _treeTableView.SelectedNodes.Count;
		}

		public TreeTableViewNode GetViewNode(IPropertyNode modelNode)
		{
			// If the node has no view node yet, its parent is expanded so the view node gets
			// created, and the lookup is tried again.
			TreeTableViewNode viewNode = modelNode != null ? _treeTableView.GetViewNode((ITreeTableNode)modelNode) : null;
			if (viewNode == null && modelNode != null && modelNode.ParentNode != null)
			{
				TreeTableViewNode viewNodeParent = _treeTableView.GetViewNode((ITreeTableNode)modelNode.ParentNode);
				if (viewNodeParent != null)
				{
					_treeTableView.BeginExpand(viewNodeParent, false);
				}
				viewNode = modelNode != null ? _treeTableView.GetViewNode((ITreeTableNode)modelNode) : null;
			}
			
			return viewNode;
		}

		private bool IsVerticalScrollbarVisible()
		{
			// Without a window there is no scrollbar; asking for the Handle would create the window
			// before the control is loaded, and Mono paints such a window while it is still hidden.
			if (!_treeTableView.Controls[0].IsHandleCreated)
				return false;
			// search for placement of vertical scrollbar (see http://www.syncfusion.com/FAQ/WindowsForms/FAQ_c4a4.aspx#q896q)
			Point screenpos = new Point(_treeTableView.Width - 3, 3);
			screenpos = this._treeTableView.PointToScreen(screenpos);
			const uint sercall = 0x84;
			const uint determine_rgn = 7; // hit test code of the vertical scrollbar
			// The screen point is packed with X in the low 16 bits and Y in the high bits.
			// Example: X=500, Y=200 gives 500 | (200 << 16) = 13107700. The message goes to the
			// view's first child control.
			int isrgn = (int)User32.SendMessage(_treeTableView.Controls[0].Handle, sercall, 0, (uint)(screenpos.X | (screenpos.Y << 16)));
			// The test point lies 3 px inside the top-right corner, where a vertical scrollbar
			// would sit.
			return isrgn == determine_rgn;
		}

		/// <summary>
		/// Reloads the properties, the column widths and the commandbar.
		/// </summary>
		public void UpdateModel()
		{
			try
			{
				_treeTableView.BeginUpdate();
				LoadProperties(false);
				UpdateColumnWidths();
				ReloadCommandBar();
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// Loads all properties.
		/// </summary>
		private void LoadProperties(bool bCancelEdit)
		{
			// Reentrancy guard: calls made while a load is running are ignored.
			if (!_bInLoadSaveProperties)
			{
				_treeTableView.GetNodeCount(false);

				_treeTableView.EndEdit(bCancelEdit);
				try
				{
					_treeTableView.BeginUpdate();
					_bInLoadSaveProperties = true;

					// Selection and expansion are captured before Load, because Load rebuilds the
					// nodes.
					StoreSelectedNodes();
					StoreExpandedNodes();

					IEnumerable<string> nodesToReexpand = _model.Load();

					// in case of empty Sort category, we show at least the most relevant category
					if (_treeTableView.GetNodeCount(false) <= 0 && _model.NodeCount > 0)
					{
						// The current category filter hides every node although the model has
						// some. Fall back to the provider's default category, or to all
						// categories, and load again.
						IPropertyModelProvider3 ppmp = _model.PropertyModelProvider as IPropertyModelProvider3;
						if (ppmp != null)
						{
							SortByCategory = ppmp.DefaultCategory;
						}
						else
						{
							SortByCategory = "";
						}
						
						// reload!
						nodesToReexpand = _model.Load();
					}

					// Expand everything if all nodes fit at roughly 20 px per row. Example: a
					// height of 400 allows up to 19 nodes (19*20=380 < 400); 20 nodes give 400,
					// which is not less, so the stored expansion is restored instead.
					Size v = _treeTableView.Size;
					// if there is enough space (value '20' was taken subjectively by looking onto the result),
					// we expand all nodes
					if (_treeTableView.GetNodeCount(true) * 20 < v.Height)
					{
						_treeTableView.ExpandAll();
					}
					else
					{
						RestoreExpandedNodes();
					}
					// Nodes returned by Load are opened together with all their descendants, and
					// their ancestors too (see ExpandNodesByIds), so they end up visible.
					if (nodesToReexpand != null)
					{
						ExpandNodesByIds(nodesToReexpand);
					}
					RestoreSelectedNodes();
					RestoreTopmostNode();
				}
				finally
				{
					_treeTableView.EndUpdate();
					_bInLoadSaveProperties = false;

				}
			}
		}

		private void ExpandNodesByIds(IEnumerable<string> nodeIdsToExpand)
		{
			Debug.Assert(nodeIdsToExpand != null, "nodeIdsToExpand != null");

			foreach (string nodeId in nodeIdsToExpand)
			{
				ITreeTableNode modelNode = (ITreeTableNode)_model.GetNodeFromStringId(nodeId);
				if (modelNode != null)
				{
					TreeTableViewNode viewNode = _treeTableView.GetViewNode(modelNode);
					if (viewNode != null)
					{
						viewNode.ExpandAll();
						// Walks up the parent chain so every ancestor is expanded as well.
						for (; viewNode != null; viewNode = (TreeTableViewNode)viewNode.Parent)
						{
							viewNode.Expand();
						}
					}
				}
			}
		}

		/// <summary>
		/// Restores the expansion-state of the nodes from the portable list.
		/// </summary>
		private void RestoreExpandedNodes()
		{
			try
			{
				// Without IPropertyModelProvider2 there is no persisted expansion state, so
				// everything is expanded.
				if (!(_modelProvider is IPropertyModelProvider2))
				{
					// default is to expand all, because we don't know anything
					_treeTableView.ExpandAll();
				}
				else
				{
					_bInRestoreExpandedNodes = true;

					string[] lstExpanded = null;

					// from version 2.0.6.32 of IPropertyModelProvider2 the persistence of expanded nodes is implemented
					IPropertyModelProvider2 ppP = _modelProvider as IPropertyModelProvider2;

					if (ppP.ExpansionType == PropertyNodeExpansionType.EXPAND_ALL)
					{
						_treeTableView.ExpandAll();
					}
					else if (ppP.ExpansionType == PropertyNodeExpansionType.COLLAPSE_ALL)
					{
						_treeTableView.CollapseAll();
					}
					else if (ppP.ExpansionType == PropertyNodeExpansionType.EXPAND_AS_BEFORE)
					{
						// An empty PersistenceGuid means nothing is persisted; the in-memory list
						// from StoreExpandedNodes is used instead.
						if (ppP.PersistenceGuid != Guid.Empty)
						{
							lstExpanded = ppP.GetExpandedNodes(ppP.PersistenceGuid);
						}
						else
						{
							lstExpanded = _tempExpandedNodes;
						}
                        
						if (lstExpanded != null)
						{
							foreach (string id in lstExpanded)
							{
								PropertyNode modelNode = (PropertyNode)_model.GetNodeFromStringId(id);
								TreeTableViewNode viewNode = _treeTableView.GetViewNode(modelNode);
								if (viewNode != null)
								{
									viewNode.Expand();
								}
							}
						}
					}
				}
			}
			finally
			{
				_bInRestoreExpandedNodes = false;
			}
		}

		/// <summary>
		/// Restores the selected nodes.
		/// </summary>
		private void RestoreSelectedNodes()
		{
			try
			{
				_bInRestoreSelectedNodes = true;
                // since bug 46350 we have to 'remember' (with a flag) if a selection could be done. Otherwise the property view can be empty without any line selected.
				bool bSelectionDone = false;

				if (_tempSelectedNodes != null)
				{
					TreeTableViewNode[] releaseSelectedNodes = new TreeTableViewNode[_treeTableView.SelectedNodes.Count];
					_treeTableView.SelectedNodes.CopyTo(releaseSelectedNodes, 0);
					IEnumerator enumSelectedNodes = releaseSelectedNodes.GetEnumerator();

					while (enumSelectedNodes.MoveNext())
					{
						TreeTableViewNode viewNode = (TreeTableViewNode)enumSelectedNodes.Current;
						viewNode.Selected = false;
					}

					foreach (SelectedNode node in _tempSelectedNodes)
					{
						string id = node.UniqueId;
						ITreeTableNode modelNode = _model.GetNodeFromStringId(id) as ITreeTableNode;
						TreeTableViewNode viewNode = _treeTableView.GetViewNode(modelNode);
						if (viewNode != null)
						{
							viewNode.EnsureVisible();
							viewNode.Selected = true;
							viewNode.Focus();
                            bSelectionDone = true;
                            
							// If the child count changed since the node was stored, the node is
							// expanded so its changed children are visible.
							if (node.CountChilds != modelNode.ChildCount)
							{
								viewNode.Expand();
							}
						}
					}
				}

                // Nothing from the stored selection could be found, so the first root node is
                // selected and the view never ends up without a selected line.
                if (!bSelectionDone)
                {
                    TreeTableViewNodeCollection nodes = _treeTableView.Nodes;

                    // select the first node
                    if (nodes.Count > 0)
                    {
                        nodes[0].EnsureVisible();
                        nodes[0].Selected = true;
                        nodes[0].Focus();
                    }
                }
			}
			finally
			{
				_bInRestoreSelectedNodes = false;
			}
		}

		/// <summary>
		/// Restore the topmost visible node if available.
		/// </summary>
		private void RestoreTopmostNode()
		{
			IPropertyModelProvider4 pmp4 = _modelProvider as IPropertyModelProvider4;
			if (pmp4 != null)
			{
				// The stored path is compared with the qualified names of the rows
				// 0..VisibleRowCount-1 only. If none matches, TopNode is left unchanged.
				string topmostPath = pmp4.GetTopmostNode(pmp4.PersistenceGuid);

				if (!String.IsNullOrEmpty(topmostPath))
				{
					bool done = false;
					int rows = _treeTableView.VisibleRowCount;
					int row = 0;
					while (!done && row < rows)
					{
						string qualifiedName = string.Empty;
						TreeTableViewNode treeNode = _treeTableView.GetNodeAtRow(row);
						if (treeNode != null)
						{
							PropertyNode propNode = _treeTableView.GetModelNode(treeNode) as PropertyNode;
							qualifiedName = GetQualifiedNodeName(propNode);
						}
						if (topmostPath.Equals(qualifiedName))
						{
							_treeTableView.TopNode = treeNode;
							done = true;
						}
						else
						{
							++row;
						}

					}
				}
			}
		}

		/// <summary>
		/// Selects all nodes in the ListView.
		/// </summary>
		public void SelectAll()
		{
			try
			{
				_treeTableView.BeginUpdate();

				TreeTableViewNode viewNode = null;
				if (_treeTableView.Nodes.Count > 0)
					viewNode = _treeTableView.Nodes[0];
				// A node is selected only when it has a next visible node, so the last visible
				// node is never selected.
				for (; viewNode != null; viewNode = viewNode.NextVisibleNode)
				{
					if (viewNode.NextVisibleNode != null)
					{
						// add if not last node
						viewNode.Selected = true;
					}
				}
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		/// <summary>
		/// Sets the current edit position offset or action.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="nIndex"></param>
		/// <param name="lPositionOffset"></param>
		/// <param name="bCancelEdit"></param>
		public void SetEditPositionOffset(IPropertyNode node, int nIndex, long lPositionOffset, bool bCancelEdit)
		{
			if (node != null)
			{
				IPropertyNode modelNode = _model.GetModelNode(node);
				if (modelNode != null)
				{
					TreeTableViewNode viewNode = _treeTableView.GetViewNode((ITreeTableNode)modelNode);

					_treeTableView.SetEditPositionOffset(viewNode, nIndex, lPositionOffset, bCancelEdit);
				}
				else if (bCancelEdit)
				{
					_treeTableView.SetEditPositionOffset(null, 0, 0, bCancelEdit);
				}
			}
			else if (bCancelEdit)
			{
				_treeTableView.SetEditPositionOffset(null, 0, 0, bCancelEdit);
			}
		}

		/// <summary>
		/// Expands all nodes of the underlying PropertyModel.
		/// </summary>
		public void ExpandAll()
		{
			_treeTableView.ExpandAll();
		}

		/// <summary>
		/// Reloads the commandbar after the SortContext is changed.
		/// </summary>
		private void ReloadCommandBar()
		{
			_filterMenuItem.Items.Clear();

			// 'All categories' is always the first entry
			_filterMenuItem.Items.Add(Strings.PropertyControl_Show_AllCategories, OnBtnShowAllCategoriesClick);

			// fill the filter dropdownbox with categories
			string[] categories = _model.GetCategories();
			bool bFirstCategory = true;
			if (categories != null)
			{
				foreach (string stCategory in categories)
				{
					// The first real category starts a new group, which separates it from the "all
					// categories" entry.
					MenuButtonItem menuItem = new MenuButtonItem(stCategory, OnFilterByCategory) { BeginGroup = bFirstCategory };
					bFirstCategory = false;
					_filterMenuItem.Items.Add(menuItem);
				}
			}

			SetCategoryCheckBox(SortByCategory);
		}

		/// <summary>
		/// Resets all categories check marks.
		/// </summary>
		private void ResetCheckboxes()
		{
			MenuButtonItem[] items = AllCategoryItems;
			foreach (MenuButtonItem item in items)
			{
				item.Checked = false;
			}
		}

		/// <summary>
		/// Reads all selected nodes into the temporary structure.
		/// </summary>
		private void StoreSelectedNodes()
		{
			// Skipped while a restore is running, so the saved selection is not replaced with a
			// partial one. An empty tree also leaves the previous saved selection in place.
			if (!_bInRestoreSelectedNodes)
			{
				if (_treeTableView.Nodes.Count == 0)
					return;

				List<SelectedNode> selectedNodes = new List<SelectedNode>();

				foreach (TreeTableViewNode node in _treeTableView.SelectedNodes)
				{
					string id = AddUniqueNodeIdToList(node, null);
					if (!String.IsNullOrEmpty(id))
					{
						PropertyNode propNode = _treeTableView.GetModelNode(node) as PropertyNode;
						selectedNodes.Add(new SelectedNode(id, propNode.ChildCount));
					}
				}

				_tempSelectedNodes = selectedNodes.ToArray();
			}
		}

		/// <summary>
		/// Adds the specified node into the temporary list of node IDs.
		/// </summary>
		/// <param name="node"></param>
		private string AddUniqueNodeIdToList(TreeTableViewNode node, List<string> listToFill)
		{
			PropertyNode propNode = _treeTableView.GetModelNode(node) as PropertyNode;
			string stUniqueId = null;
			if (propNode != null)
			{
				// IPropertyNode6 takes precedence: its qualified name is also written back as its
				// UniqueId. IPropertyNode2 supplies its Id. Any other node yields null and is not
				// added to the list.
				IPropertyNode2 node2 = propNode as IPropertyNode2;
				IPropertyNode6 node6 = propNode as IPropertyNode6;
				if (node6 != null)
				{
					stUniqueId = GetQualifiedNodeName(propNode);
					node6.UniqueId = stUniqueId;
				}
				else if (node2 != null)
				{
					stUniqueId = node2.Id;
				}
			}
			
			if (stUniqueId != null && listToFill != null)
			{
				listToFill.Add(stUniqueId);
			}

			return stUniqueId;
		}

		/// <summary>
		/// Stores the IDs of all nodes that are expanded into a list, loads this list to the <see cref="IPropertyModelProvider">provider</see>
		/// and raises the programm to store it.
		/// </summary>
		private void StoreExpandedNodes()
		{
			// Skipped while a restore is running, so a partly restored state does not overwrite
			// the saved one.
			if (!_bInRestoreExpandedNodes)
			{
				if (_treeTableView.Nodes.Count == 0)
					return;

				List<string> expandedNodes = new List<string>();
				CollectExpandedNodes(_treeTableView.Nodes, expandedNodes);
				string[] stIdArray = expandedNodes.ToArray();
				string topmostItem = GetQualifiedNodeName(_treeTableView.TopNode);

				// at version 2.0.6.32 of IPropertyModelProvider2 the persistence of expanded nodes is implemented
				// when control runs with an older version we have to use it the old way
				bool bUsingActive = true;

				// from version 2.0.6.32 of IPropertyModelProvider2 the persistence of expanded nodes is implemented
				IPropertyModelProvider2 ppP = _modelProvider as IPropertyModelProvider2;
				IPropertyModelProvider4 pmp4 = _modelProvider as IPropertyModelProvider4;
				// State is persisted through the provider only when it has a non-empty
				// PersistenceGuid. Otherwise it stays in _tempExpandedNodes for
				// RestoreExpandedNodes.
				if (ppP != null && Guid.Empty != ppP.PersistenceGuid)
				{
					bUsingActive = false;
					ppP.SetExpandedNodes(ppP.PersistenceGuid, stIdArray);

					if (pmp4 != null)
					{
						pmp4.SetTopmostNode(ppP.PersistenceGuid, topmostItem);
					}
				}

                if (bUsingActive)
                {
                    _tempExpandedNodes = stIdArray;
                }
			}
		}
		#endregion
		#region Overrides

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		// Displays all properties after the control is loaded for the first time.
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (_modelProvider != null && _modelProvider.PropertyModel != null)
			{
				_model = (PropertyModel)_modelProvider.PropertyModel;
				// Unlike the PropertyModelProvider setter, this always overwrites the model's
				// provider.
				_model.PropertyModelProvider = _modelProvider;
				_model.Reload();
			}
			else
			{
				_model = new PropertyModel();
			}
			
			try
			{
				_treeTableView.BeginUpdate();
				_treeTableView.Model = _model;
				LoadProperties(false);

				UpdateColumnWidths();
				ReloadCommandBar();
			}
			finally
			{
				_treeTableView.EndUpdate();
			}
		}

		#endregion
		#region Event handlers

		/// <summary>
		/// Sorts properties ascending.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSortAscending(object sender, EventArgs e)
		{
			SortAscending = true;
			LoadProperties(false);
			UpdateColumnWidths();
		}

		/// <summary>
		/// Updates the check marks.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSortByMenuItemBeforePopup(object sender, MenuPopupEventArgs e)
		{
			_sortByTypeMenuItem.Checked = SortByType;
			_sortByNameMenuItem.Checked = !SortByType;
		}

		/// <summary>
		/// Sort properties by name.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSortByName(object sender, EventArgs e)
		{
			// Changing the sort field also clears any category filter.
			SortByCategory = "";
			SortByType = false;
			LoadProperties(false);
			UpdateColumnWidths();
		}

		/// <summary>
		/// Sorts properties descending.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSortDescending(object sender, EventArgs e)
		{
			SortAscending = false;
			LoadProperties(false);
			UpdateColumnWidths();
		}

		/// <summary>
		/// Sorts properties by type.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSortByType(object sender, EventArgs e)
		{
			SortByCategory = "";
			SortByType = true;
			LoadProperties(false);
			UpdateColumnWidths();
		}

		/// <summary>
		/// Updates the check marks.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSortOrderMenuItemBeforePopup(object sender, MenuPopupEventArgs e)
		{
			_sortAscendingMenuItem.Checked = SortAscending;
			_sortDescendingMenuItem.Checked = !SortAscending;
		}

		/// <summary>
		/// After a node is collapsed just allow the property nodes under the cursor to be shown.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeTableViewAfterCollapse(object sender, TreeTableViewEventArgs e)
		{
			EnablePropertyNodes();
			AdaptColumnWidths();
		}

		/// <summary>
		/// After a node is expanded just allow the property nodes under the cursor to be shown.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeTableViewAfterExpand(object sender, TreeTableViewEventArgs e)
		{
			EnablePropertyNodes();
			AdaptColumnWidths();
		}

		/// <summary>
		/// Adapts the column widths whenever the vertical scrollbar appears or disappears.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeTableViewPaint(object sender, PaintEventArgs e)
		{
			// Widths are adapted only when scrollbar visibility flips, not on every paint.
			if (IsVerticalScrollbarVisible() != _oldVerticalScrollbarVisible)
			{
				_oldVerticalScrollbarVisible = IsVerticalScrollbarVisible();
				AdaptColumnWidths();
			}
		}

		/// <summary>
		/// After the tree was scrolled just allow the property nodes under the cursor to be shown.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeTableViewScroll(object sender, EventArgs e)
		{
			EnablePropertyNodes();
		}

		/// <summary>
		/// When selection changed show according description of property item in label control.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeTableViewSelectionChanged(object sender, EventArgs e)
		{
			IPropertyNode[] propNodes = GetSelectedNodes();
			_labelDescription.Text = string.Empty;
			if (propNodes != null && propNodes.Length > 0)
			{
                // only the description of the first node is shown
				IPropertyItem item = propNodes[0] != null ? propNodes[0].PropertyItem : null;

				// nodes without a property item (e.g. a new folder node) show no description
				if (item != null && item.Description != null && item.Description.Length > 0)
				{
					_labelDescription.Text = item.Description;
				}
			}
		}

		/// <summary>
		/// after scrolling or resizing the control recalculate the property nodes under the cursor.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTreeTableViewSizeChanged(object sender, EventArgs e)
		{
			DetermineAvailableHorizontalSpace();
			EnablePropertyNodes();
			UpdateColumnWidths();
		}

		/// <summary>
		/// Raises the ColumnWidthsChanged event.
		/// </summary>
		protected void RaiseColumnWidthsChanged(EventArgs e)
		{
			if (_ehColumnWidthsChanged != null)
			{
				_ehColumnWidthsChanged.Invoke(this, e);
			}
		}

		/// <summary>
		/// Iterate over all viewNodes and enable all properties under the cursor.
		/// </summary>
		private void EnablePropertyNodes()
		{
			// Guard against reentrant calls while the visible nodes are being walked.
			if (!_bInEnablePropertyNodes)
			{
				try
				{
					_bInEnablePropertyNodes = true;
					TreeTableViewNode viewNode = _treeTableView.TopNode;
					System.Collections.ArrayList aPropNodes = new System.Collections.ArrayList();
					while (viewNode != null && viewNode.Displayed)
					{
						PropertyNode node = _treeTableView.GetModelNode(viewNode) as PropertyNode;
						if (node != null)
						{
							aPropNodes.Add(node);
						}
						viewNode = viewNode.NextVisibleNode;
					}

					PropertyNode[] propNodes = new PropertyNode[aPropNodes.Count];
					aPropNodes.CopyTo(propNodes); // probably not needed anymore, not sure what the EnableProperties-method does
				}
				finally
				{
					_bInEnablePropertyNodes = false;
				}
			}
		}

		#endregion

		/// <summary>
		/// Updates the column widths.
		/// </summary>
		private void UpdateColumnWidths()
		{
			// Without a window handle, ClientSize and the scrollbar test are not meaningful, so
			// widths are left untouched.
			if (IsHandleCreated)
			{
                // Note: the following code is insanely complicated and has a lot of effects.
                // Consider the analysis before applying a fix (Bug 28247: delaying/suspending column-width adaption does not work, because of code changes in .NET 4.5).

                // I found out that a scrollbar does not change the widths of the columns, we always have to calculate it. The cause is the event firing in column class (see class _UltraTreeTableColumn_).
                // When the ClientRectangle changes the column fires maybe a WidthChanged event. This is better then the _treeTableView.KeepColumnWidthsAdjusted_ because this setting also keeps the scrolled columns on the screen.
				try
				{
					_treeTableView.BeginUpdate();

					ListView.ColumnHeaderCollection headers = _treeTableView.Columns;

					if (_nColumnWidths == null || _nColumnWidths.Length == 0)
					{
						// With no stored widths, the first column gets a third of the view width.
						// SetColumnWidths then records the result, so later calls take the else
						// branch.
						AssignColumnWidths(_treeTableView.Width / 3);
						SetColumnWidths();
					}
					else
					{
						// Only the stored first width is reused. The second column is always
						// derived from the remaining space.
						AssignColumnWidths(_nColumnWidths[0]);
					}
				}
				finally
				{
					_treeTableView.EndUpdate();
				}
			}
		}
		
		private void _expertButtonItem_Activate(object sender, EventArgs e)
		{
			// Toggles between all categories and the last single category. The current category is
			// remembered before switching to all.
			if (String.IsNullOrEmpty(SortByCategory))
			{
				ShowPrevCategory();
			}
			else
			{
				_stPrevCategory = SortByCategory;
				ShowAllCategories();
			}
		}

		private void OnBtnShowAllCategoriesClick(object sender, EventArgs e)
		{
			ShowAllCategories();
			(sender as MenuButtonItem).Checked = true;
		}

		private void OnColumnHeaderDblClick(object sender, ColumnClickEventArgs e)
		{
			_bChangeOfColumnWidthByHeaderDoubleClick = true;
		}

		private void OnColumnWidthChanged(object sender, EventArgs e)
		{
			// see comments on OnColumnWidthChanging
			if (_bColumnWidthLimited)
			{
				// Second pass after a width limit was hit in OnColumnWidthChanging. The flag is
				// cleared here so the correction runs only once.
				_bColumnWidthLimited = false;
				TreeTableView view = sender as TreeTableView;
				if (view != null && view.Columns[0].Width > _iLimitedColumnWidth)
				{
					view.Columns[0].Width = _iLimitedColumnWidth;
				}
			}
			else
			{
				TreeTableView view = sender as TreeTableView;
				if (view != null)
				{
					int sumOfColumnWidths = 0;
					ListView.ColumnHeaderCollection columns = view.Columns;
					// The loop length comes from _nColumnWidths, so this expects the stored widths
					// to exist and to match the column count.
					int[] proposedColumnsWidths = new int[_nColumnWidths.Length];
					for (int i = 0; i < _nColumnWidths.Length; ++i)
					{
						sumOfColumnWidths += columns[i].Width;
						proposedColumnsWidths[i] = columns[i].Width;
					}

					if (_bChangeOfColumnWidthByHeaderDoubleClick)
					{
						// After a header double-click, the second column fills whatever space the
						// first column leaves.
						_lastValidColumnsWidths = new int[_nColumnWidths.Length];
						_lastValidColumnsWidths[0] = columns[0].Width;
						_lastValidColumnsWidths[1] = _iAvailableHorizontalSpace - columns[0].Width;

						columns[1].Width = _lastValidColumnsWidths[1];
					}
					else if (sumOfColumnWidths <= _iAvailableHorizontalSpace)
					{
						// save last valid combination of columns widths
						_lastValidColumnsWidths = proposedColumnsWidths;
					}
					else if (_lastValidColumnsWidths != null)
					{
						// reset to last valid combination of columns widths
						for (int i = 0; i < _nColumnWidths.Length; ++i)
						{
							// The new widths would overflow the available space, so the last
							// combination that fit is put back. If none has been recorded yet, the
							// widths stay as they are.
							columns[i].Width = _lastValidColumnsWidths[i];
						}
					}
				}
			}

			// The stored widths are refreshed and listeners are notified on every path, including
			// after a reset.
			SetColumnWidths();
			RaiseColumnWidthsChanged(EventArgs.Empty);

			// Only the width change that directly follows a header double-click is treated as one.
			_bChangeOfColumnWidthByHeaderDoubleClick = false;
		}

		private void OnColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
		{
			Debug.Assert(_treeTableView.Columns.Count == 2, "_treeTableView.Columns.Count == 2");
			DetermineAvailableHorizontalSpace();

			// we handle changing of the left width only. The left width sticks on its limit and changes the right width the afterwards way. Aim: Second column width is never smaller than MIN_COLUMN_WIDTH
			if (e.ColumnIndex == 0)
			{
				// e.NewWidth is limited to MIN_COLUMN_WIDTH at least for second column and no widths greater than available horizontal space => MIN_COLUMN_WIDTH <= firstColWidth <= (availableSpace - MIN_COLUMN_WIDTH)
				int firstColWidth = Math.Max(MIN_COLUMN_WIDTH, Math.Min(_iAvailableHorizontalSpace - MIN_COLUMN_WIDTH, e.NewWidth));
				// a change of the first column width in this event handler will lead to another event firing after the current one has been finished. But the second columns width should have changed first. So we have to delay the handling of the first column width change
				if (e.NewWidth > firstColWidth)
				{
					// Clamp to keep the second column at least MIN_COLUMN_WIDTH wide, then cancel
					// the drag. Example: with 300 px available, a requested width of 295 becomes
					// 285, which leaves 15 for the second column. The follow-up WidthChanged pass
					// trims column 0 to _iLimitedColumnWidth.
					e.NewWidth = firstColWidth;
					e.Cancel = true;
					// OnChangingColumnWidth -> neue Spaltenbreiten werden gesetzt -> OnChangedColumnWidth -> Spaltenbreiten gespeichert
					// Wir müssen aber den neuen gespeicherten Spaltenbreiten noch entgegenkommen, weil der
					// Splitter irgendwie doppelt sensitive scheint. Einmal an der neuen Position und einmal
					// an der alten Position (10px und ein wenig links). Um einem Looping zu verhindern stelle
					// ich sicher, dass die Flag-Variable bColumnWidthLimited nach einmal drehrum zuruecksetze.
					_bColumnWidthLimited = true;
					// OnColumnWidthChanged reads this, caps column 0 at this width, and then
					// resets the flag. Because the flag is reset after one pass, the correction
					// cannot loop.
					_iLimitedColumnWidth = firstColWidth;
				}
				// When the first column shrinks, the second column is widened only after this
				// event has finished, so the first column's new width is applied first. When the
				// first column grows, the second column shrinks at once, so the sum of both widths
				// stays within the available space.
				if (e.NewWidth < _treeTableView.Columns[0].Width)
				{
					BeginInvoke(new TwoIntDelegate(AssignSecondColumnWidth),
						new object[] {(_iAvailableHorizontalSpace), e.NewWidth});
				}
				else
				{
					AssignSecondColumnWidth(_iAvailableHorizontalSpace, e.NewWidth);
				}
			}
		}

		private void OnFilterByCategory(object sender, EventArgs e)
		{
			MenuButtonItem item = sender as MenuButtonItem;

			ResetCheckboxes();
			item.Checked = true;
			// The menu text itself is used as the category name.
			SortByCategory = item.Text;
			LoadProperties(false);
			UpdateColumnWidths();
		}

		/// <summary>
		/// Adapts the column widths to the current width of the first column.
		/// </summary>
		private void AdaptColumnWidths()
		{
			Debug.Assert(_treeTableView.Columns.Count == 2, "_treeTableView.Columns.Count == 2");
			AssignColumnWidths(_treeTableView.Columns[0].Width);
		}

		/// <summary>
		/// Sets the other primitive types of column widths to each other. In AdaptColumnWidths the sum will never exceed the available horizontal space (<see cref="_iAvailableHorizontalSpace"/>).
		/// </summary>
		/// <param name="wishedFirstColumnWidth">Wished width of the first column</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "First refactoring of the mess!")]
		private void AssignColumnWidths(int wishedFirstColumnWidth)
		{
			Debug.Assert(_treeTableView.Columns.Count == 2, "_treeTableView.Columns.Count == 2");

			// The width under a visible vertical scrollbar is not usable by the columns.
			int availableSpace = _treeTableView.ClientSize.Width;
			if (IsVerticalScrollbarVisible())
			{
				availableSpace -= SystemInformation.VerticalScrollBarWidth;
			}

			// Minimale Spaltenbreite = 15
			int firstColWidth = Math.Max(MIN_COLUMN_WIDTH, Math.Min(availableSpace - MIN_COLUMN_WIDTH, wishedFirstColumnWidth));
			// > (availableSpace - minimumWidth)
			int nSecWidth = Math.Max(MIN_COLUMN_WIDTH, availableSpace - firstColWidth);

			// When the first column grows, the second column is narrowed first so the sum never
			// goes over the available space in between. Example: with 300 px and columns of
			// 100/200, a wish of 150 sets the second column to 150 first, then the first to 150.
			if (firstColWidth > _treeTableView.Columns[0].Width)
			{
				// zuerst die zweite Spalte verkleinern, so kann es kein Deadlock geben
				_treeTableView.Columns[1].Width = nSecWidth;
				_treeTableView.Columns[0].Width = firstColWidth;
			}
			else
			{
				_treeTableView.Columns[0].Width = firstColWidth;
				_treeTableView.Columns[1].Width = nSecWidth;
			}
		}

		/// <summary>
		/// <para>Whenever the first column width changes the second one gets his new width size. This method is just a helping method because it is asynchronoulsy called due the invoke procedure.</para>
		/// <para>Asynchrone calling is done, because the sum of all column with is limited by the value of we need ......... </para>
		/// </summary>
		/// <param name="availableSpace">Available horizontal space for the treetable view which is used for the two columns.</param>
		/// <param name="firstColWidth">Wished width of the first column. If this width exceeds the available horizontal space by taking into account the minimum width requirement that value is limitted when the required width for the whole available horizontal space is determined.</param>
		private void AssignSecondColumnWidth(int availableSpace, int firstColWidth)
		{
			Debug.Assert(_treeTableView.Columns.Count == 2, "_treeTableView.Columns.Count == 2");
			// > (availableSpace - minimumWidth)
            // Minimale Spaltenbreite = 15
			int secondColumnWidth = Math.Max(MIN_COLUMN_WIDTH, availableSpace - firstColWidth);
			// Example: 300 available and a first width of 290 give a second width of max(15, 10) =
			// 15.
			_treeTableView.Columns[1].Width = secondColumnWidth;
		}

		private void DetermineAvailableHorizontalSpace()
		{
			int nAvailableSpace = _treeTableView.ClientSize.Width;
			if (IsVerticalScrollbarVisible())
			{
				nAvailableSpace -= SystemInformation.VerticalScrollBarWidth;
			}

			// Used by OnColumnWidthChanging and OnColumnWidthChanged as the upper limit for the
			// sum of both column widths.
			_iAvailableHorizontalSpace = nAvailableSpace;
		}

		/// <summary>
		/// Resets the list of column widths.
		/// </summary>
		private void SetColumnWidths()
		{
			ListView.ColumnHeaderCollection columns = _treeTableView.Columns;

			_nColumnWidths = new int[columns.Count];
			for (int i = 0; i < _nColumnWidths.Length; i++)
			{
				_nColumnWidths[i] = columns[i].Width;
			}
		}

		/// <summary>
		/// Switches the sort type to show all categories, loads all properties and
		/// updates the columns widthes.
		/// </summary>
		private void ShowAllCategories()
		{
			// reset sorting to show all categories
			SortByCategory = "";
			LoadProperties(false);
			UpdateColumnWidths();
		}

		/// <summary>
		/// Switches the sort type to show only one category, loads all properties and
		/// updates the columns widthes.
		/// </summary>
		private void ShowPrevCategory()
		{
			// show the previously selected category again
			SortByCategory = _stPrevCategory;
			LoadProperties(false);
			UpdateColumnWidths();
		}

		/// <summary>
		/// Sets the category to show and check mark in the related menu item.
		/// </summary>
		/// <param name="stCategory"></param>
		private void SetCategoryCheckBox(string stCategory)
		{
			MenuButtonItem[] items = AllCategoryItems;

			foreach (MenuButtonItem item in items)
			{
				// The "all categories" entry is checked when no category is set.
				if (item.Text.Equals(stCategory) || item.Text.Equals(Strings.PropertyControl_Show_AllCategories) && String.IsNullOrEmpty(stCategory))
				{
					item.Checked = true;
				}
				else
				{
					item.Checked = false;
				}
			}
		}

		private delegate void TwoIntDelegate(int i1, int i2);

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertyControl));
			this._panelDescription = new System.Windows.Forms.Panel();
			this._groupBoxDesciption = new System.Windows.Forms.GroupBox();
			this._labelDescription = new System.Windows.Forms.Label();
			this._toolBar = new TD.SandBar.ToolBar();
			this._filterMenuItem = new TD.SandBar.DropDownMenuItem();
			this._sortByMenuItem = new TD.SandBar.DropDownMenuItem();
			this._sortByTypeMenuItem = new TD.SandBar.MenuButtonItem();
			this._sortByNameMenuItem = new TD.SandBar.MenuButtonItem();
			this._sortOrderMenuItem = new TD.SandBar.DropDownMenuItem();
			this._sortAscendingMenuItem = new TD.SandBar.MenuButtonItem();
			this._sortDescendingMenuItem = new TD.SandBar.MenuButtonItem();
			this._expertButtonItem = new TD.SandBar.ButtonItem();
			this._treeTableView = new TreeTableView();
			this._panelDescription.SuspendLayout();
			this._groupBoxDesciption.SuspendLayout();
			this.SuspendLayout();
			// 
			// _panelDescription
			// 
			this._panelDescription.Controls.Add(this._groupBoxDesciption);
			resources.ApplyResources(this._panelDescription, "_panelDescription");
			this._panelDescription.Name = "_panelDescription";
			// 
			// _groupBoxDesciption
			// 
			this._groupBoxDesciption.Controls.Add(this._labelDescription);
			resources.ApplyResources(this._groupBoxDesciption, "_groupBoxDesciption");
			this._groupBoxDesciption.Name = "_groupBoxDesciption";
			this._groupBoxDesciption.TabStop = false;
			// 
			// _labelDescription
			// 
			resources.ApplyResources(this._labelDescription, "_labelDescription");
			this._labelDescription.Name = "_labelDescription";
			// 
			// _toolBar
			// 
			this._toolBar.Guid = new System.Guid("37f86d71-d28e-48b0-923a-d41185de10f3");
			this._toolBar.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
				this._filterMenuItem,
				this._sortByMenuItem,
				this._sortOrderMenuItem,
				this._expertButtonItem});
			resources.ApplyResources(this._toolBar, "_toolBar");
			this._toolBar.Name = "_toolBar";
			this._toolBar.Overflow = TD.SandBar.ToolBarOverflow.Hide;
			this._toolBar.Renderer = new TD.SandBar.WhidbeyRenderer();
			// 
			// _filterMenuItem
			// 
			this._filterMenuItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_filterMenuItem.Icon")));
			resources.ApplyResources(this._filterMenuItem, "_filterMenuItem");
			// 
			// _sortByMenuItem
			// 
			this._sortByMenuItem.BeginGroup = true;
			this._sortByMenuItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_sortByMenuItem.Icon")));
			this._sortByMenuItem.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
				this._sortByTypeMenuItem,
				this._sortByNameMenuItem});
			resources.ApplyResources(this._sortByMenuItem, "_sortByMenuItem");
			this._sortByMenuItem.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this.OnSortByMenuItemBeforePopup);
			// 
			// _sortByTypeMenuItem
			// 
			resources.ApplyResources(this._sortByTypeMenuItem, "_sortByTypeMenuItem");
			this._sortByTypeMenuItem.Activate += new System.EventHandler(this.OnSortByType);
			// 
			// _sortByNameMenuItem
			// 
			resources.ApplyResources(this._sortByNameMenuItem, "_sortByNameMenuItem");
			this._sortByNameMenuItem.Activate += new System.EventHandler(this.OnSortByName);
			// 
			// _sortOrderMenuItem
			// 
			this._sortOrderMenuItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_sortOrderMenuItem.Icon")));
			this._sortOrderMenuItem.Items.AddRange(new TD.SandBar.ToolbarItemBase[] {
				this._sortAscendingMenuItem,
				this._sortDescendingMenuItem});
			resources.ApplyResources(this._sortOrderMenuItem, "_sortOrderMenuItem");
			this._sortOrderMenuItem.BeforePopup += new TD.SandBar.MenuItemBase.BeforePopupEventHandler(this.OnSortOrderMenuItemBeforePopup);
			// 
			// _sortAscendingMenuItem
			// 
			resources.ApplyResources(this._sortAscendingMenuItem, "_sortAscendingMenuItem");
			this._sortAscendingMenuItem.Activate += new System.EventHandler(this.OnSortAscending);
			// 
			// _sortDescendingMenuItem
			// 
			resources.ApplyResources(this._sortDescendingMenuItem, "_sortDescendingMenuItem");
			this._sortDescendingMenuItem.Activate += new System.EventHandler(this.OnSortDescending);
			// 
			// _expertButtonItem
			// 
			this._expertButtonItem.Icon = ((System.Drawing.Icon)(resources.GetObject("_expertButtonItem.Icon")));
			resources.ApplyResources(this._expertButtonItem, "_expertButtonItem");
			this._expertButtonItem.Activate += new System.EventHandler(this._expertButtonItem_Activate);
			// 
			// _treeTableView
			// 
			this._treeTableView.BackColor = System.Drawing.SystemColors.Window;
			this._treeTableView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			resources.ApplyResources(this._treeTableView, "_treeTableView");
			this._treeTableView.DoNotShrinkColumnsAutomatically = false;
			this._treeTableView.ForceFocusOnClick = false;
			this._treeTableView.GridLines = true;
			this._treeTableView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this._treeTableView.HideSelection = true;
			this._treeTableView.ImmediateEdit = true;
			this._treeTableView.Indent = 20;
			this._treeTableView.KeepColumnWidthsAdjusted = false;
			this._treeTableView.Model = null;
			this._treeTableView.MultiSelect = true;
			this._treeTableView.Name = "_treeTableView";
			this._treeTableView.OpenEditOnDblClk = true;
			this._treeTableView.ReadOnly = false;
			this._treeTableView.Scrollable = true;
			this._treeTableView.ShowLines = false;
			this._treeTableView.ShowPlusMinus = true;
			this._treeTableView.ShowRootLines = true;
			this._treeTableView.SelectionChanged += new System.EventHandler(this.OnTreeTableViewSelectionChanged);
			this._treeTableView.AfterCollapse += new TreeTableViewEventHandler(this.OnTreeTableViewAfterCollapse);
			this._treeTableView.AfterExpand += new TreeTableViewEventHandler(this.OnTreeTableViewAfterExpand);
			this._treeTableView.Scroll += new System.EventHandler(this.OnTreeTableViewScroll);
			this._treeTableView.SizeChanged += new System.EventHandler(this.OnTreeTableViewSizeChanged);
			this._treeTableView.Paint += new System.Windows.Forms.PaintEventHandler(this.OnTreeTableViewPaint);
			// 
			// PropertyControl
			// 
			this.Controls.Add(this._treeTableView);
			this.Controls.Add(this._toolBar);
			this.Controls.Add(this._panelDescription);
			resources.ApplyResources(this, "$this");
			this.Name = "PropertyControl";
			this._panelDescription.ResumeLayout(false);
			this._groupBoxDesciption.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
