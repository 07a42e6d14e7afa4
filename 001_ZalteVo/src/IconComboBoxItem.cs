using System.Drawing;

namespace ZalteVo
{
	public class IconComboBoxItem
	{
		#region Fields

		private Icon _icon;
		private string _stText;
		private object _tag;

		#endregion Fields

		#region Constructors (2)

		public IconComboBoxItem() : this(string.Empty)
		{
		}

		public IconComboBoxItem(string stText) : this(stText, null, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IconComboBoxItem"/> class.
		/// </summary>
		/// <param name="stText">The ST text.</param>
		/// <param name="icon">The icon.</param>
		/// <param name="tag">The tag.</param>
		public IconComboBoxItem(string stText, Icon icon, object tag)
		{
			_stText = stText;
			_icon = icon;
			_tag = tag;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// ToString returns the text, so a ComboBox shows the text even without owner-draw.
		/// </summary>
		public override string ToString()
		{
			return _stText;
		}

		#endregion Methods

		#region Properties

		public Icon Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}

		public object Tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		public string Text
		{
			get { return _stText; }
			set { _stText = value; }
		}

		#endregion Properties
	}
}
