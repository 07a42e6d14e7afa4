using System.Windows.Forms;

namespace ZalteVo
{
	/// <summary>
	/// A text box with a small button at its right, as the dialog cell editors show it.
	/// </summary>
	public class TextBoxWithButton : UserControl
	{
		private Button _button;
		private TextBox _textBox;

		public TextBoxWithButton()
		{
			_textBox = new TextBox { Dock = DockStyle.Fill };
			_button = new Button { Dock = DockStyle.Right, Text = "...", Width = 22, TabStop = false };
			Controls.Add(_textBox);
			Controls.Add(_button);
		}

		public Button Button
		{
			get { return _button; }
		}

		public TextBox TextBox
		{
			get { return _textBox; }
		}
	}
}
