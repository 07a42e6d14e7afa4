/*
 * Static helpers that show error, information, question and warning message boxes owned by the
 * active form, all titled with one shared caption.
 */
using System.Windows.Forms;
using System.Reflection;

namespace ZalteVo.MessageBoxes
{
	public abstract class DisplayMessage
	{
		protected DisplayMessage()
		{
		}

		public static void Error(string stMessage)
		{
			MessageBox.Show(Form.ActiveForm, stMessage, Caption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		public static void Information(string stMessage)
		{
			MessageBox.Show(Form.ActiveForm, stMessage, Caption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		public static DialogResult Question(string stMessage, MessageBoxButtons buttons)
		{
			return MessageBox.Show(Form.ActiveForm, stMessage, Caption, buttons, MessageBoxIcon.Question);
		}

		public static DialogResult Question(string stMessage, MessageBoxButtons buttons, 
			MessageBoxDefaultButton defaultButton)
		{
			return MessageBox.Show(Form.ActiveForm, stMessage, Caption, buttons, MessageBoxIcon.Question, defaultButton);
		}

		public static void Warning(string stMessage)
		{
			MessageBox.Show(Form.ActiveForm, stMessage, Caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		/// <summary>
		/// Null means not yet computed; assigning null through the setter makes the next read
		/// compute it again.
		/// </summary>
		private static string s_stCaption;

		public static string Caption
		{
			get
			{
				if(s_stCaption == null)
				{
					try
					{
						// Defaults to the entry assembly's name; if that throws, e.g. when there
						// is no entry assembly, the caption becomes empty and stays cached.
						s_stCaption = Assembly.GetEntryAssembly().GetName().Name;
					}
					catch
					{
						s_stCaption = string.Empty;
					}
				}

				return s_stCaption;
			}
			set
			{
				s_stCaption = value;
			}
		}
	}
}
