using System;

namespace ZalteVo
{
	/// <summary>
	/// Event arguments carrying an error text.
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		/// <summary>
		/// This stays null when the parameterless constructor is used.
		/// </summary>
		private string _errorText;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public ErrorEventArgs()
		{
		}

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		public ErrorEventArgs( string errorText )
			: this()
		{
			ErrorText = errorText;
		}

		/// <summary>
		/// Gets or sets the text to display describing the error.
		/// </summary>
		public string ErrorText
		{
			get { return _errorText; }
			set { _errorText = value; }
		}
	}
}
