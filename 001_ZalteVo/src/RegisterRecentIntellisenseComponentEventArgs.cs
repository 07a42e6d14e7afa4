using System;

namespace ZalteVo
{
	/// <summary>
	/// Carries the text that has to be registered as a recently used intellisense component
	/// </summary>
	public class RegisterRecentIntellisenseComponentEventArgs : EventArgs
	{
		/// <summary>
		/// Text, which contains information about the current text @ the text cursor in the editor
		/// </summary>
		public string TextToRegister
		{
			get { return _textToRegister; }
			set { _textToRegister = value; }
		}
		/// <summary>
		/// Defaults to empty, but the constructor overwrites it with its argument, which may be
		/// null.
		/// </summary>
		private string _textToRegister = string.Empty;

		public RegisterRecentIntellisenseComponentEventArgs(string textToRegister)
		{
			_textToRegister = textToRegister;
		}

	}
}
