/*
 * Professional color table that replaces selected-item highlighting, drop-down and check
 * backgrounds, and grip colors with system colors, so tool strips follow the current Windows color
 * scheme; the menu border keeps the base color.
 */
using System.Windows.Forms;
using System.Drawing;

namespace ZalteVo.Common
{
	public class SandBarColorTable : ProfessionalColorTable
	{
		#region public functions

		public SandBarColorTable()
			: base()
		{
		}

		#endregion

		#region overrides

		public override Color MenuBorder
		{
			get
			{
				// Returns the base value unchanged.
				return base.MenuBorder;
			}
		}

		public override Color MenuItemBorder
		{
			get
			{
				return SystemColors.Highlight;
			}
		}

		/// <summary>
		/// Selection fill and selection border both use the system highlight color.
		/// </summary>
		public override Color MenuItemSelected
		{
			get
			{
				return SystemColors.Highlight;
			}
		}

		public override Color ToolStripDropDownBackground
		{
			get
			{
				return SystemColors.Control;
			}
		}

		public override Color CheckBackground
		{
			get
			{
				return SystemColors.Control;
			}
		}

		public override Color CheckSelectedBackground
		{
			get
			{
				return SystemColors.Control;
			}
		}

		public override Color GripLight
		{
			get
			{
				return SystemColors.ControlLight;
			}
		}

		public override Color GripDark
		{
			get
			{
				return SystemColors.ControlDark;
			}
		}

		#endregion
	}
}
