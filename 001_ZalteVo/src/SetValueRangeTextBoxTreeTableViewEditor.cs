/*
 * Text box editor for a tree-table cell that accepts only numbers inside a range given as
 * "min;max". The constructor parses the bounds and shows a warning, without failing, for decimal
 * or equal bounds. ConvertFromString converts input with the target type's converter and throws
 * when the value falls outside the bounds.
 */
using System.ComponentModel;

namespace ZalteVo
{
    public class SetValueRangeTextBoxTreeTableViewEditor : TextBoxTreeTableViewEditor
    {
        private static ITreeTableViewEditor s_textBox = new TextBoxTreeTableViewEditor();
        /// <summary>
        /// Standardtextbox ohne Überprüfung
        /// </summary>
        public static ITreeTableViewEditor TextBox
        {
            get { return s_textBox; }
        }

        private int _iMax;
        private int _iMin;
        /// <summary>
        /// Both bounds stay 0 when Range is empty or does not split on ';' into exactly two parts,
        /// so only 0 passes later. A bound containing ',' or '.' becomes 1 (min) or 100 (max); any
        /// other text goes to int.Parse, which throws on non-numbers. The throw inside try exists
        /// only to show the warning, and construction continues. For "5;20", inputs 5 through 20
        /// pass.
        /// </summary>
        public SetValueRangeTextBoxTreeTableViewEditor(string Range)
        {
            if (Range.Length != 0)
            {
                char[] SplitTrenner = new char[] { ';' };
                string[] stringts = Range.Split(SplitTrenner);
                if (stringts.Length == 2)
                {
                    string Min = stringts[0];
                    string Max = stringts[1];
                    char[] Tringer = new char[] { ',', '.' };
                    bool bInvalid = false;
                    if ((Min.Split(Tringer).Length >= 2)) { _iMin = 1; bInvalid = true; } else { _iMin = int.Parse(Min); }
                    if ((Max.Split(Tringer).Length >= 2)) { _iMax = 100; bInvalid = true; } else { _iMax = int.Parse(Max); }
                    try
                    {
                        if (bInvalid || _iMin == _iMax) { throw new WarningException(Strings.ElementAttributeError); }
                    }
                    catch (WarningException webex)
                    {
                        MessageBoxes.DisplayMessage.Warning(webex.Message);
                    }
                }
            }

        }
        protected override object ConvertFromString(string stText, System.Type type)
        {

            if (stText != null)
            {
                System.ComponentModel.TypeConverter conv = System.ComponentModel.TypeDescriptor.GetConverter(type);

                if (conv != null && conv.CanConvertFrom(typeof(string)))
                {

                    object ok = conv.ConvertFromString(stText);
                    long iValue = (long)conv.ConvertTo(ok, typeof(long));
                    // The range test works on a long, and the returned object comes from a second
                    // conversion of the same text.
                    if (iValue < _iMin || iValue > _iMax) throw new System.Exception(Strings.InvalidInput_OutOfRange_Err);
                    return conv.ConvertFromString(stText);


                }
            }
            return null;
        }


    }
}
