using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
	/// <summary>
	/// The model that PropertyControl shows: a filtered and sorted copy of the provider's property
	/// nodes, with a name column and a value column. An edited value is written back to the
	/// provider's node and reported through ChangedProperties.
	/// </summary>
	public class PropertyModel : DefaultTreeTableModel, IPropertyModel2
	{
		private bool _bLoading;
		private IPropertyComparer _comparer = new DefaultPropertyComparer();
		private WeakMulticastDelegate _ehChangedProperties;
		private WeakMulticastDelegate _ehDialogClosed;
		private IPropertyFilter _filter = new DefaultPropertyFilter();
		private LDictionary<IPropertyNode, PropertyNode> _modelNodes = new LDictionary<IPropertyNode, PropertyNode>();
		private int _nNodeCount;
		private LDictionary<string, PropertyNode> _nodesById = new LDictionary<string, PropertyNode>();
		private LDictionary<IPropertyNode, IPropertyNode> _providerNodes = new LDictionary<IPropertyNode, IPropertyNode>();

		public PropertyModel()
		{
			AddColumn(Strings.PropertyControl_Property, HorizontalAlignment.Left, GenericTreeTableViewRenderer.Control, GenericTreeTableViewEditor.Control, false);
			AddColumn(Strings.PropertyControl_Value, HorizontalAlignment.Left, GenericTreeTableViewRenderer.Control, GenericTreeTableViewEditor.Control, true);
		}

		public event PropertyModelEventHandler ChangedProperties
		{
			add { _ehChangedProperties = WeakMulticastDelegate.CombineUnique(_ehChangedProperties, value); }
			remove { _ehChangedProperties = WeakMulticastDelegate.Remove(_ehChangedProperties, value); }
		}

		public event PropertyModelEventHandler DialogClosed
		{
			add { _ehDialogClosed = WeakMulticastDelegate.CombineUnique(_ehDialogClosed, value); }
			remove { _ehDialogClosed = WeakMulticastDelegate.Remove(_ehDialogClosed, value); }
		}

		/// <summary>
		/// The number of the provider's root nodes at the last Load, shown or not.
		/// </summary>
		public int NodeCount
		{
			get { return _nNodeCount; }
		}

		public IPropertyModelProvider PropertyModelProvider { get; set; }

		public bool SortAscending
		{
			get { return _comparer.SortAscending; }
			set { _comparer.SortAscending = value; }
		}

		/// <summary>
		/// The category that the filter shows; empty shows all.
		/// </summary>
		public string SortByCategory
		{
			get { return _filter.SortByCategory; }
			set { _filter.SortByCategory = value; }
		}

		public bool SortByType
		{
			get { return _comparer.SortByType; }
			set { _comparer.SortByType = value; }
		}

		/// <summary>
		/// The categories of all the provider's nodes ('|' separates several), in the order first
		/// met.
		/// </summary>
		public string[] GetCategories()
		{
			List<string> categories = new List<string>();
			if (PropertyModelProvider != null && PropertyModelProvider.PropertyRootNodes != null)
			{
				CollectCategories(PropertyModelProvider.PropertyRootNodes, categories);
			}
			return categories.ToArray();
		}

		public IPropertyNode GetModelNode(IPropertyNode providerNode)
		{
			PropertyNode node = null;
			if (providerNode != null)
			{
				_modelNodes.TryGetValue(providerNode, out node);
			}
			return node;
		}

		/// <summary>
		/// Finds a shown node by its UniqueId: the names from the root down, joined by '.'.
		/// </summary>
		public PropertyNode GetNodeFromStringId(string stId)
		{
			PropertyNode node = null;
			if (stId != null)
			{
				_nodesById.TryGetValue(stId, out node);
			}
			return node;
		}

		public IPropertyNode GetProviderNode(IPropertyNode modelNode)
		{
			IPropertyNode node = null;
			if (modelNode != null)
			{
				_providerNodes.TryGetValue(modelNode, out node);
			}
			return node;
		}

		/// <summary>
		/// Rebuilds the nodes from the provider's, through the filter and the sort, and returns the
		/// UniqueIds of the nodes that were not there before (null at the first load).
		/// </summary>
		public IEnumerable<string> Load()
		{
			PropertyNode oldRoot = CreateRoot();
			IPropertyNode[] rootNodes = PropertyModelProvider != null ? PropertyModelProvider.PropertyRootNodes : null;
			try
			{
				_bLoading = true;
				ClearRootNodes();
				_modelNodes.Clear();
				_providerNodes.Clear();
				_nodesById.Clear();
				_nNodeCount = rootNodes != null ? rootNodes.Length : 0;
				if (rootNodes != null)
				{
					foreach (PropertyNode node in CreateSortedNodes(null, rootNodes))
					{
						AddRootNode(node);
					}
				}
			}
			finally
			{
				_bLoading = false;
			}
			RaiseStructureChanged(new TreeTableModelEventArgs(null, -1, null));

			if (oldRoot.ChildCount == 0)
			{
				return null;
			}
			PropertyTreeStructureComparer comparer = new PropertyTreeStructureComparer(oldRoot);
			return comparer.Compare(CreateRoot()).InsertedNodes.Select(node => node.UniqueId).ToArray();
		}

		public void OnDialogClosed(PropertyModelEventArgs e)
		{
			if (_ehDialogClosed != null)
			{
				_ehDialogClosed.Invoke(new object[] { this, e });
			}
		}

		/// <summary>
		/// Raised by a node appended to a shown node.
		/// </summary>
		public void RaiseInserted(ITreeTableNode node)
		{
			if (!_bLoading)
			{
				RaiseInserted(new TreeTableModelEventArgs(node.Parent, ((IPropertyNode)node).Index, node));
			}
		}

		public override void RaiseInserted(TreeTableModelEventArgs e)
		{
			if (!_bLoading)
			{
				base.RaiseInserted(e);
			}
		}

		public override void RaiseStructureChanged(TreeTableModelEventArgs e)
		{
			if (!_bLoading)
			{
				base.RaiseStructureChanged(e);
			}
		}

		/// <summary>
		/// Refreshes the node in the view; with bUpdateProvider, the provider's node gets the edited
		/// item and ChangedProperties is raised with it and the new value.
		/// </summary>
		public void RaiseValueChanged(TreeTableModelEventArgs e, bool bUpdateProvider)
		{
			RaiseChanged(e);
			PropertyNode node = (PropertyNode)e.Child;
			IPropertyNode providerNode = GetProviderNode(node);
			if (bUpdateProvider && providerNode != null)
			{
				providerNode.PropertyItem = node.PropertyItem;
				if (_ehChangedProperties != null)
				{
					_ehChangedProperties.Invoke(new object[] { this, new PropertyModelEventArgs(providerNode, node.GetValue(PropertyNode.COLUMNINDEX_DATA)) });
				}
			}
		}

		/// <summary>
		/// Takes the provider's comparer and filter, where it has them.
		/// </summary>
		public void Reload()
		{
			if (PropertyModelProvider != null && PropertyModelProvider.PropertyComparer != null)
			{
				_comparer = PropertyModelProvider.PropertyComparer;
			}
			if (PropertyModelProvider != null && PropertyModelProvider.PropertyFilter != null)
			{
				_filter = PropertyModelProvider.PropertyFilter;
			}
		}

		private static IEnumerable<IPropertyNode> GetChildren(IPropertyNode node)
		{
			for (int i = 0; i < node.ChildCount; i++)
			{
				yield return (IPropertyNode)((ITreeTableNode)node).GetChild(i);
			}
		}

		private void CollectCategories(IEnumerable<IPropertyNode> nodes, List<string> categories)
		{
			foreach (IPropertyNode node in nodes)
			{
				if (node.PropertyItem != null && !String.IsNullOrEmpty(node.PropertyItem.Category))
				{
					foreach (string stCategory in node.PropertyItem.Category.Split('|'))
					{
						if (!categories.Contains(stCategory))
						{
							categories.Add(stCategory);
						}
					}
				}
				CollectCategories(GetChildren(node), categories);
			}
		}

		/// <summary>
		/// Adds a model node for each shown node of providerNodes to nodes. A node that the filter
		/// hides alone leaves its children in its place.
		/// </summary>
		private void CreateNodes(PropertyNode parent, IEnumerable<IPropertyNode> providerNodes, List<PropertyNode> nodes)
		{
			foreach (IPropertyNode providerNode in providerNodes)
			{
				PropertyFilterType filterType = _filter.Filter(providerNode);
				if (filterType == PropertyFilterType.HIDE)
				{
					CreateNodes(parent, GetChildren(providerNode), nodes);
				}
				else if (filterType == PropertyFilterType.SHOW)
				{
					IPropertyNode2 node2 = providerNode as IPropertyNode2;
					IPropertyNode3 node3 = providerNode as IPropertyNode3;
					IPropertyNode4 node4 = providerNode as IPropertyNode4;
					PropertyNode node = new PropertyNode(this, parent, providerNode.PropertyItem, node2 != null ? node2.Id : string.Empty,
						node3 != null ? node3.SortFlag : PropertyNode.DEFAULT_SORT_FLAG);
					node.AdditionalFlag = node4 != null ? node4.AdditionalFlag : 0;
					node.UniqueId = parent != null ? parent.UniqueId + "." + node.PropertyItem.Name : node.PropertyItem.Name;
					_modelNodes[providerNode] = node;
					_providerNodes[node] = providerNode;
					_nodesById[node.UniqueId] = node;
					foreach (PropertyNode child in CreateSortedNodes(node, GetChildren(providerNode)))
					{
						node.AppendChild(child);
					}
					nodes.Add(node);
				}
			}
		}

		private IEnumerable<PropertyNode> CreateSortedNodes(PropertyNode parent, IEnumerable<IPropertyNode> providerNodes)
		{
			List<PropertyNode> nodes = new List<PropertyNode>();
			CreateNodes(parent, providerNodes, nodes);
			// OrderBy keeps the provider's order among equal nodes.
			return nodes.OrderBy(node => (IPropertyNode)node, Comparer<IPropertyNode>.Create(_comparer.Compare));
		}

		/// <summary>
		/// A root holding the shown top nodes, for the structure comparer; the top nodes keep no
		/// parent, as in the sentinel.
		/// </summary>
		private PropertyNode CreateRoot()
		{
			PropertyNode root = new PropertyNode();
			for (int i = 0; i < Sentinel.ChildCount; i++)
			{
				IPropertyNode node = (IPropertyNode)Sentinel.GetChild(i);
				root.AppendChild(node);
				node.ParentNode = null;
			}
			return root;
		}
	}
}
