/*
 * Formats integer field values as text and parses them back, and gives the field's maximum length,
 * its regular expression, the size of a character and a check for valid keys.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LORREVIA.ControlContrib
{
	internal interface IValueFormatter
	{
		int MaxFieldLength { get; }

		string RegExString { get; }

		Size GetCharacterSize(Graphics g, Font font, CharacterCasing casing);

		bool IsValidKey(KeyEventArgs e);

		int MaxValue(int fieldLength);

		int Value(string text);

		string ValueText(int value, CharacterCasing casing);
	}
}
