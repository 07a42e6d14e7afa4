using System;
using System.ComponentModel;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    #region Classes
    #region Documentation
    /// <summary> 
    /// A model for internal store of the model. 
    /// 
    /// 
    /// </summary> 
    #endregion

    public class PropertyNode : IPropertyNode6, ITreeTableNode
    {
        #region Fields

        // #region Documentation
        /// <summary> 
        /// The index which indicates the description column. 
        /// </summary> 
        // #endregion         
        public const int COLUMNINDEX_DESCRIPTION = 0;

        // #region Documentation
        /// <summary> 
        /// The index which indicates the data column. 
        /// </summary> 
        // #endregion 
        public const int COLUMNINDEX_DATA = 1;

        // #region Documentation
        /// <summary> 
        /// With this flag, the ValueChanged event will not be raised if the set value is not different from current one. 
        /// </summary> 
        // #endregion 
        public const long RaiseValueChangedOnlyIfValueHasChanged = 0x1;

        // #region Documentation
        /// <summary> 
        /// With this flag, the object wrapper will change its value also if the object type is different from the current value one. 
        /// </summary> 
        // #endregion 
        public const long AllowNodeValueTypeChange = 0x2;

        // #region Documentation
        /// <summary> 
        /// The IPropertyItem object this node is based on. 
        /// </summary> 
        // #endregion 
        private IPropertyItem _propertyItem;

        // #region Documentation
        /// <summary> 
        /// Any user defined data. 
        /// </summary> 
        private int _iAdditionalFlag;

        // #region Documentation
        /// <summary> 
        /// The PropertyModel object this node is based on. 
        /// </summary> 
        // #endregion 
        protected PropertyModel _model;

        // #region Documentation
        /// <summary> 
        /// The ID of this node. 
        /// </summary> 
        // #endregion 
        private string _id;

        // #region Documentation
        /// <summary> 
        /// The unique ID of this node. 
        /// </summary> 
        // #endregion   
        private string _stUniqueId;

        // #region Documentation
        /// <summary> 
        /// Any user defined sort flag. 
        /// </summary> 
        // #endregion 
        private int _iSortFlag;

        // #region Documentation
        /// <summary> 
        /// The default sort flag value. 
        /// </summary> 
        // #endregion 
        public const int DEFAULT_SORT_FLAG = 100000;

        // #region Documentation
        /// <summary> 
        /// The parent object of this node. 
        /// </summary> 
        // #endregion 
        private PropertyNode _parent;

        // #region Documentation
        /// <summary> 
        /// The child nodes of this node. 
        /// </summary> 
        // #endregion 
        private System.Collections.ArrayList _childNodes;

        #endregion

        #region Constructors

        // #region Documentation
        /// <summary> 
        /// Initializes a new instance of the class <see cref="PropertyNode"/> 
        /// without a model, a parent node or an <see cref="IPropertyItem"/> object. 
        /// 
        /// 
        /// </summary> 
        // #endregion 
        public PropertyNode()
        {
            // The parameterless constructor leaves the model, parent and property item null, so
            // members that read them (GetValue, Path, Index, RaiseValueChanged) throw until they
            // are set.
            _id = string.Empty;
            _stUniqueId = string.Empty;
            _iSortFlag = DEFAULT_SORT_FLAG;
            _childNodes = new System.Collections.ArrayList();
        }

        // #region Documentation
        /// <summary> 
        /// Initializes a new instance of the class <see cref="PropertyNode"/> 
        /// using a model, a parent node and an <see cref="IPropertyItem"/> object. 
        /// 
        /// <param name="model"> 
        /// The model to use. 
        /// </param> 
        /// 
        /// <param name="parent"> 
        /// The parent node of the node to initialialize. 
        /// </param>   
        /// 
        /// <param name="propertyItem"> 
        /// A <see cref="IPropertyItem"/> object to be used as the <see cref="_propertyItem"/> of this node. 
        /// </param> 
        /// 
        /// 
        /// </summary> 
        // #endregion 
        public PropertyNode(PropertyModel model, PropertyNode parent, IPropertyItem propertyItem, string id)
            : this(model, parent, propertyItem, id, DEFAULT_SORT_FLAG)
        {
        }

        // #region Documentation
        /// <summary> 
        /// Initializes a new instance of the class <see cref="PropertyNode"/> 
        /// using a model, a parent node and an <see cref="IPropertyItem"/> object. 
        /// 
        /// <param name="model"> 
        /// The model to use. 
        /// </param> 
        /// 
        /// <param name="parent"> 
        /// The parent node of the node to initialialize. 
        /// </param>   
        /// 
        /// <param name="propertyItem"> 
        /// A <see cref="IPropertyItem"/> object to be used as the <see cref="_propertyItem"/> of this node. 
        /// </param> 
        /// 
        /// 
        /// </summary> 
        // #endregion 
        public PropertyNode(PropertyModel model, PropertyNode parent, IPropertyItem propertyItem, string id, int iSortFlag)
        {
            _id = string.Empty;
            _stUniqueId = string.Empty;
            // These defaults are overwritten below; they only matter if the null check throws
            // first.
            _iSortFlag = DEFAULT_SORT_FLAG;

            if (propertyItem == null)
            {
                throw new ArgumentNullException("propertyItem");
            }

            _model = model;
            _parent = parent;
            // The item is cloned, so later changes to the caller's object do not reach this node
            // and edits here do not reach the caller's object.
            _propertyItem = (IPropertyItem)propertyItem.Clone();
            _id = id;
            _iSortFlag = iSortFlag;
            _childNodes = new System.Collections.ArrayList();
        }
        #endregion

        // #region Documentation
        /// <summary> 
        /// Attaches a new child node to this parent node. 
        /// 
        /// <param name="node"> 
        /// The child node to attach. 
        /// </param> 
        /// </summary> 
        // #endregion 
        public void AppendChild(IPropertyNode node)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }
            // The parent is set before the type check, so a node that is rejected below still ends
            // up pointing at this node as its parent.
            node.ParentNode = this;
            ITreeTableNode node2 = node as ITreeTableNode;
            if (node2 == null)
            {
                throw new ArgumentException("The specified node must be a ITreeTableNode.");
            }
            // Inserting at ChildCount appends at the end of the list.
            _childNodes.Insert(ChildCount, node);

            if (_model != null)
            {
                // The model is told only after the node is in the list, so listeners can already
                // find it at its index.
                _model.RaiseInserted(node2);
            }
        }

        // #region Documentation
        /// <summary> 
        /// Called to create the event arguments. 
        /// 
        /// <returns> 
        /// A <see cref="TreeTableModelEventArgs"/> that contains the event args instance. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        private TreeTableModelEventArgs CreateEventArgs()
        {
            // Index is read at call time, so the node must still be in its parent's list, or in
            // the sentinel's list when it has no parent.
            return new TreeTableModelEventArgs(Parent, Index, this);
        }

        // #region Documentation
        /// <summary> 
        /// Searches for a child node of this instance that macthes the <paramref name="stPath"/> <p/> 
        /// <ins> 
        /// or returns null if there is no such node. 
        /// </ins> <p/> 
        /// 
        /// <param name="stPath"> 
        /// The property path of the child node to search.
        /// </param>  
        /// 
        /// <returns> 
        /// The child node with the property path specified by the <paramref name="stPath"/> parameter, 
        /// or null if there is no child node. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public PropertyNode FindChildNodeByPath(string stPath)
        {
            // Paths are dot separated. The node's own name and the dot after it are cut off before
            // searching further down; for "A.B.C" at node "A" the search continues with "B.C".
            PropertyNode res = null;

            //Node is still the parent node.
            if (HasChildren && stPath.Equals(this.PropertyItem.Name) == false)
            {
                //Search the child nodes recursively.
                for (int i = 0; i < ChildCount; i++)
                {
                    //Remove the parents node path part first.
                    if (this.PropertyItem.Name.Length > 0)
                    {
                        // The name must be the first segment of the path, followed by a dot;
                        // otherwise no child is searched.
                        int iPos = stPath.StartsWith(this.PropertyItem.Name + ".", StringComparison.Ordinal) ? 0 : -1;
                        if (iPos >= 0)
                        {
                            string stSearchPath = stPath.Substring(iPos + this.PropertyItem.Name.Length + 1);
                            res = ((PropertyNode)_childNodes[i]).FindChildNodeByPath(stSearchPath);
                        }
                    }
                    //The root node does not have a name and therefore has no path same as the complete path.
                    else
                    {
                        // A nameless node passes the path on unchanged, so the root adds no
                        // prefix.
                        res = ((PropertyNode)_childNodes[i]).FindChildNodeByPath(stPath);
                    }

                    if (res != null)
                    {
                        return res;
                    }
                }

                // Here res is always null, because any match has already been returned inside the
                // loop.
                return res;
            }
            else if (stPath.Equals(this.PropertyItem.Name) == true)
            {
                return this;
            }

            return res;
        }

        // #region Documentation
        /// <summary> 
        /// Gets a child of index <paramref name="nIndex"/> of this node. 
        /// 
        /// <param name="nIndex"> 
        /// The index of the child to get. 
        /// </param> 
        /// 
        /// <returns> 
        /// The child of index <paramref name="nIndex"/>. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public ITreeTableNode GetChild(int nIndex)
        {
            return (ITreeTableNode)_childNodes[nIndex];
        }

        public IPropertyNode GetChild(string stName)
        {
            foreach (PropertyNode child in _childNodes)
            {
                if (child.PropertyItem.Name.Equals(stName) == true)
                {
                    return child;
                }
            }

            return null;
        }

        // #region Documentation
        /// <summary> 
        /// Gets the index of a child node <paramref name="node"/> of this node. 
        /// 
        /// <param name="node"> 
        /// The child of this node. 
        /// </param> 
        /// 
        /// <returns> 
        /// The child index of the <paramref name="node"/> or -1 if the specified node is no child of this node. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public int GetIndex(ITreeTableNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Only PropertyNode children can be in the list, so any other node type gets -1
            // without a search.
            if (node is PropertyNode)
            {
                return _childNodes.IndexOf(node);
            }
            else
            {
                return -1;
            }
        }

        // #region Documentation
        /// <summary> 
        /// Gets the value for a given column. 
        /// 
        /// <param name="nColumnIndex"> 
        /// The zero-based index of the column whose value is to retrieve, in <see cref="COLUMNINDEX_DESCRIPTION"/> or <see cref="COLUMNINDEX_DATA"/>. 
        /// </param> 
        /// 
        /// <returns> 
        /// The value of the column <paramref name="nColumnIndex"/>. 
        /// </returns>     
        /// </summary> 
        // #endregion 
        public object GetValue(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMNINDEX_DESCRIPTION:
                    return _propertyItem.Name;
                case COLUMNINDEX_DATA:
                    // Column 1 prefers the wrapper's object, then the raw data object, and falls
                    // back to an empty string so the cell never shows null.
                    if (_propertyItem.ObjectWrapper != null)
                    {
                        return _propertyItem.ObjectWrapper.StandardObject;
                    }
                    else
                    {
                        if (_propertyItem.DataObject != null)
                        {
                            return _propertyItem.DataObject;
                        }
                        else
                        {
                            return string.Empty;
                        }

                    }
                default:
                    throw new ArgumentOutOfRangeException("nColumnIndex");
            }
        }

        // #region Documentation
        /// <summary> 
        /// Inserts a new child node at the specified index of this node.
        /// 
        /// <param name="nIndex"> 
        /// The index where the child node should be attached to this node.
        /// </param>  
        /// 
        /// <param name="node"> 
        /// The child node to attach.
        /// </param> 
        /// </summary> 
        // #endregion    
        public void InsertChild(int nIndex, PropertyNode node)
        {
            if (node == null)
            {
                throw new System.ArgumentNullException("node");
            }
            node.ParentNode = this;
            // Unlike AppendChild, this takes a PropertyNode and accepts any index the list allows;
            // an index above ChildCount throws from ArrayList.
            _childNodes.Insert(nIndex, node);

            if (_model != null)
            {
                _model.RaiseInserted(node);
            }
        }

        // #region Documentation
        /// <summary> 
        /// Determines whether the type of the specified value object is allowed to be assigned to the property item. 
        /// 
        /// <param name="value"> 
        /// The value object whose type must be allowed to be assigned to the property item.
        /// </param>  
        /// 
        /// <returns> 
        /// true if the specified value object type  matches to <b>ObjectWrapper.StandardObject</b> of the 
        /// <see cref="IPropertyObjectWrapper"/> object of the <see cref="IPropertyItem"/> object, 
        /// otherwise false. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        private bool IsAllowedObjectForObjectWrapper(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // An exact type match is accepted first; only otherwise is an IPropertyObjectWrapper2
            // asked whether it takes the value.
            if (_propertyItem.ObjectWrapper.StandardObject.GetType() == value.GetType())
            {
                return true;
            }
            IPropertyObjectWrapper2 objectWrapper2 = _propertyItem.ObjectWrapper as IPropertyObjectWrapper2;
            if (objectWrapper2 != null)
            {
                if (objectWrapper2.IsAllowedValueObject(value))
                {
                    return true;
                }
            }
            return false;
        }

        // #region Documentation
        /// <summary> 
        /// Gets a value indicating whether the specified column is a writeable column. 
        /// 
        /// <param name="nColumnIndex"> 
        /// The zero-based index of the column expressed as an <see cref="COLUMNINDEX_DESCRIPTION"/> or <see cref="COLUMNINDEX_DATA"/>. 
        /// </param> 
        /// 
        /// <returns> 
        /// true if the specified column is valid and writable, otherwise false. 
        /// </returns>   
        /// </summary> 
        // #endregion 
        public bool IsEditable(int nColumnIndex)
        {
            switch (nColumnIndex)
            {
                case COLUMNINDEX_DESCRIPTION:
                    return false;

                case COLUMNINDEX_DATA:
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException("nColumnIndex");
            }

            // Category rows are never editable, whatever their access setting.
            if (_propertyItem.Type == PropertyType.CATEGORY)
            {
                // A category item has to be readonly.
                return false;
            }
            return (_propertyItem.Access == PropertyAccess.WRITE_ACCESS);
        }

        /// <summary>
        /// Returns true when the value counts as changed. Null against non-null is a change; two
        /// nulls are not.
        /// </summary>
        private bool IsObjectChanged(object valueOrg, object valueNew, bool forceAllowChangedType)
        {
            if ((valueOrg == null) || (valueNew == null))
            {
                if ((valueOrg == null) && (valueNew == null))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            // When the types differ, the AllowNodeValueTypeChange flag decides, unless the caller
            // forces the type change to be accepted.
            if (valueOrg.GetType() != valueNew.GetType())
            {
                if (forceAllowChangedType == false)
                {
                    return (_iAdditionalFlag & AllowNodeValueTypeChange) != 0;
                }
                else
                {
                    return true;
                }
            }

            // Unless RaiseValueChangedOnlyIfValueHasChanged is set, every assignment of the same
            // type counts as a change and raises ValueChanged.
            if ((_iAdditionalFlag & RaiseValueChangedOnlyIfValueHasChanged) == 0)
            {
                // Do not care if objects are the same -> updating the items is not harmful and might have been forced
                // by a configuration action
                return true;
            }

            if (valueNew is string)
            {
                string stValue = valueNew as string;
                // Both branches compare with Object.Equals, so strings are compared by their
                // content.
                return (Object.Equals(valueOrg, valueNew) == false);
            }
            else
            {
                return (Object.Equals(valueOrg, valueNew) == false);
            }
        }

        // #region Documentation
        /// <summary> 
        /// Called when a dialog was closed, to ensure that the model is marked as invalid if necessary
        /// </summary> 
        // #endregion 
        public void OnDialogClosed()
        {
            // This needs a model; a node built with the parameterless constructor throws here.
            _model.OnDialogClosed(new PropertyModelEventArgs(null, null));
        }

        // #region Documentation
        /// <summary> 
        /// This method is called to raise the ValueChanged event. 
        /// </summary> 
        /// <param name="bUpdateProvider">A flag that tells whether the data provider should be updated after aqcuiring a write lock.</param>
        // #endregion 
        public void RaiseValueChanged(bool bUpdateProvider)
        {
            _model.RaiseValueChanged(CreateEventArgs(), bUpdateProvider);
        }

        // #region Documentation
        /// <summary> 
        /// Removes all children of this node.
        /// </summary> 
        // #endregion                 

        public void RemoveAllChilds()
        {
            if (ChildCount > 0)
            {
                // The children's parent references are left as they are, and the model is not
                // notified.
                _childNodes.Clear();
            }
        }

        // #region Documentation
        /// <summary> 
        /// Sets a value object to the column <paramref name="nColumnIndex"/>. 
        /// 
        /// <param name="nColumnIndex"> 
        /// The zero-based index of the column expressed as an <see cref="COLUMNINDEX_DESCRIPTION"/> or <see cref="COLUMNINDEX_DATA"/>. 
        /// </param> 
        /// 
        /// <param name="value"> 
        /// The value object to use. 
        /// </param> 
        /// </summary> 
        // #endregion 
        public void SetValue(int nColumnIndex, object value)
        {
            switch (nColumnIndex)
            {
                case COLUMNINDEX_DESCRIPTION:
                    {
                        throw new System.InvalidOperationException("This node is read-only.");
                    }

                case COLUMNINDEX_DATA:
                    {
                        // Null is rejected, so a data value cannot be cleared through this method.
                        if (value == null)
                        {
                            throw new System.ArgumentNullException("value");
                        }

                        if (_propertyItem.Type == PropertyType.CATEGORY)
                        {
                            // Values of property categories MUST NOT be changed.
                            return;
                        }

                        if (_propertyItem.ObjectWrapper != null)
                        {
                            // With a wrapper, the type must be acceptable to the wrapper; the
                            // change test then forces acceptance of a differing type.
                            if (IsAllowedObjectForObjectWrapper(value) &&
                                IsObjectChanged(_propertyItem.ObjectWrapper.StandardObject, value, true/*forceAllowChangedType*/)
                                )
                            {
                                _propertyItem.ObjectWrapper.StandardObject = value;
                                RaiseValueChanged(true);
                            }
                        }
                        else
                        {
                            // Support a hack so that we really update the properties tree.
                            if (value is string && (string)value == "UGLYHACK_RaisePropertiesChanged_{6490893A-F058-4F9C-93A6-179A743A27E5}") {
                                _propertyItem.DataObject = value;
                                RaiseValueChanged(true);
                            }
                            else
                            {
                                // Without a wrapper, a type change is accepted only if
                                // AllowNodeValueTypeChange is set in AdditionalFlag.
                                if (IsObjectChanged(_propertyItem.DataObject, value, false/*forceAllowChangedType*/))
                                {
                                    _propertyItem.DataObject = value;
                                    RaiseValueChanged(true);
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        throw new System.ArgumentOutOfRangeException("nColumnIndex");
                    }
            }
        }

        // #region Documentation
        /// <summary> 
        /// Swaps two children of this node. This node type leaves its children unchanged.
        /// </summary> 
        // #endregion 
        public void SwapChildren(int nIndex1, int nIndex2)
        {
        }

        // #region Documentation
        /// <summary> 
        /// Gets any user defined data. 
        /// </summary> 
        // #endregion         
        public int AdditionalFlag
        {
            get { return _iAdditionalFlag; }
            set { _iAdditionalFlag = value; }
        }

        // #region Documentation
        /// <summary> 
        /// Gets the number of children of this node. 
        /// 
        /// <returns> 
        /// The number of children of this node. 
        /// </returns> 
        /// </summary> 
        // #endregion                         
        public int ChildCount
        {
            get
            {
                // The list is null only if the constructor threw before creating it, so this guard
                // normally returns the real count.
                if (_childNodes != null)
                {
                    return _childNodes.Count;
                }
                return 0;
            }
        }

        // #region Documentation
        /// <summary> 
        /// Returns whether children are available, that is whether the model root tree has at least one child configured. 
        /// 
        /// <returns> 
        /// true if this node has any child nodes, otherwise false. 
        /// </returns> 
        /// </summary> 
        // #endregion                 

        public bool HasChildren
        {
            get { return ChildCount > 0; }
        }

        // #region Documentation 
        /// <summary> 
        /// Gets the ID of this ITreeTableNode. 
        /// 
        /// <returns> 
        /// The ID of this node. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        // #region Documentation
        /// <summary> 
        /// Gets the zero-based index of this node in the list of child nodes of the parent. 
        /// 
        /// <returns> 
        /// The zero-based index of this node in the list of child nodes of the parent. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public int Index
        {
            get
            {
                ITreeTableNode parentNode = Parent;
                if (parentNode != null)
                {
                    return parentNode.GetIndex(this);
                }
                else
                {
                    // A node without a parent is looked up among the model sentinel's children;
                    // this needs a model.
                    return _model.Sentinel.GetIndex(this);
                }
            }
        }

        // #region Documentation
        /// <summary> 
        /// Gets the parent of this node. 
        /// 
        /// <returns> 
        /// The parent of this node. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public ITreeTableNode Parent
        {
            get
            {
                return _parent;
            }
        }

        // #region Documentation
        /// <summary> 
        /// Gets or sets the IPropertyNode parent node of this node. 
        /// 
        /// <returns> 
        /// The IPropertyNode parent node of this node. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public IPropertyNode ParentNode
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = (PropertyNode)value;
            }
        }

        // #region Documentation
        /// <summary> 
        /// Gets the path of this node. 
        /// 
        /// The path is the propertypath of this node.
        /// 
        /// <returns> 
        /// The path of this node. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public string Path
        {
            get
            {
                // Start with the own name and add the designators of the parent nodes while
                // going up the hierarchy.
                string stPath = this._propertyItem.Name;
                PropertyNode posnode = this._parent;
                while (posnode != null)
                {
                    // The root, which has no parent, never adds its name, and neither does any
                    // nameless ancestor, so paths start at the first level below the root.
                    if (posnode.PropertyItem.Name.Length > 0 && posnode.Parent != null)
                    {
                        stPath = posnode.PropertyItem.Name + "." + stPath;
                    }
                    posnode = posnode.Parent as PropertyNode;
                }

                return stPath;
            }
        }

        // #region Documentation
        /// <summary> 
        /// Gets an instance of IPropertyItem object for the item displayed in the column 0. 
        /// 
        /// <returns> 
        /// The IPropertyItem object for the item displayed in the column 0. 
        /// </returns>  
        /// </summary> 
        // #endregion 
        public IPropertyItem PropertyItem
        {
            get
            {
                return _propertyItem;
            }

            set
            {
                // Setting null throws NullReferenceException, because Clone is called on the
                // value.
                _propertyItem = (IPropertyItem)value.Clone();
            }
        }

        // #region Documentation 
        /// <summary> 
        /// Gets the user defined sort flag of this ITreeTableNode. 
        /// 
        /// <returns> 
        /// The user defined sort flag of this node. 
        /// </returns> 
        /// </summary> 
        // #endregion         
        public int SortFlag
        {
            get
            {
                return _iSortFlag;
            }
            set
            {
                _iSortFlag = value;
            }
        }

        // #region Documentation
        /// <summary> 
        /// Gets or sets the unique ID of this node. 
        /// 
        /// <returns> 
        /// The ID of this node. 
        /// </returns> 
        /// </summary> 
        // #endregion 
        public string UniqueId
        {
            get
            {
                return _stUniqueId;
            }
            set
            {
                _stUniqueId = value;
            }
        }
    }
    #endregion
}
