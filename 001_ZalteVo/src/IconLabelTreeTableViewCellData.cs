using System;
using System.Drawing;

namespace ZalteVo
{
	/// <summary>
	/// Cell data made of an image and a label, compared by label.
	/// </summary>
	public class IconLabelTreeTableViewCellData : IComparable
	{
		#region Fields (2)


		private readonly Image _image;
		private readonly object _label;

		#endregion Fields


		#region Constructors (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="IconLabelTreeTableViewCellData"/> class.
		/// </summary>
		/// <param name="image">The image.</param>
		/// <param name="label">The label.</param>
		public IconLabelTreeTableViewCellData( Image image, object label )
		{
			_image = image;
			_label = label;
		}

		#endregion Constructors


		#region Methods (1)

		/// <summary>
		/// Compares by label: with IComparable when both labels implement it, else by ToString. obj
		/// must be another IconLabelTreeTableViewCellData.
		/// </summary>
		public int CompareTo(object obj)
		{
			object left = _label;
			object rigth = ((IconLabelTreeTableViewCellData)obj)._label;
			if ((left is IComparable) && (rigth is IComparable))
			{
				return ((IComparable)left).CompareTo(rigth);
			}
			return left.ToString().CompareTo(rigth.ToString());
		}
		#endregion Methods

		#region Properties (2)

		public Image Image
		{
			get { return _image; }
		}

		public object Label
		{
			get { return _label; }
		}
		#endregion Properties
	}
}
