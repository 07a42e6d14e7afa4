namespace ZalteVo
{

	#region delegates
	/// <summary>
	/// Represents the method that handles a PropertyModel event.
	/// </summary>
	public delegate void PropertyModelEventHandler(object sender, PropertyModelEventArgs e);
	#endregion

	/// <summary>
	/// The provider's node whose value changed, and its new value; both are null when a dialog
	/// closed.
	/// </summary>
	public class PropertyModelEventArgs : System.EventArgs
	{
		private IPropertyNode _node;
		private object _value;

		public PropertyModelEventArgs(IPropertyNode node, object value)
		{
			_node = node;
			_value = value;
		}

		public IPropertyNode Node
		{
			get { return _node; }
		}

		public object Value
		{
			get { return _value; }
		}
	}
}
