/*
 * Cell data for a tree table cell that holds an integer as text, with an inclusive range from Min
 * to Max and a converter from text to long. Trim clamps a text value into the range and returns it
 * as text, and Validate reports whether the value lies inside. Both call the converter, which by
 * default uses long.Parse and throws on text it cannot parse.
 */
using System;
using System.Globalization;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
    internal class Range32CellOutOfRangeException : Exception
    {
        #region Fields (1) 

        private string _stMessage;
        #endregion Fields 

        /// <summary>
        /// The message is formatted from a resource string, with the value, minimum and maximum as
        /// arguments 0, 1 and 2.
        /// </summary>
        public Range32CellOutOfRangeException(string stValue, long lMin, long lMax)
        {
            _stMessage = String.Format(Strings.Range32Cell_OutOfRangeException_Text, stValue, lMin, lMax);
        }

        public override string Message { get { return _stMessage; } }
    }
    public class Range32CellTreeTableViewCellData : GenericCellTreeTableViewCellData
    {
        #region Fields (5) 

        private bool _bSigned;
        private Range32ValueConverter _converter;
        private long _lMax;
        private long _lMin;
        private string _stValue;
        #endregion Fields 
        #region Delegates and Events (1) 

        // Delegates (1) 

        public delegate long Range32ValueConverter(string stValue, bool bSigned);

        #endregion Delegates and Events 

        /// <summary>
        /// Signed cells get the int range and unsigned ones 0 to uint.MaxValue. Both ranges fit in
        /// the long fields, and the default converter is used.
        /// </summary>
        public Range32CellTreeTableViewCellData(string stValue, bool bSigned)
        {
            if (bSigned)
            {
                Initialize(stValue, int.MinValue, int.MaxValue, bSigned, null);
            }
            else
            {
                Initialize(stValue, uint.MinValue, uint.MaxValue, bSigned, null);
            }
        }

        public Range32CellTreeTableViewCellData(string stValue, long lMin, long lMax, bool bSigned, Range32ValueConverter converter)
        {
            Initialize(stValue, lMin, lMax, bSigned, converter);
        }

        #region Methods (6) 

        /// <summary>
        /// Compares the string forms, so ordering is textual rather than numeric: "10" sorts before
        /// "9".
        /// </summary>
        public override int CompareTo(object obj) {
            return this.ToString().CompareTo(obj.ToString());
        }

        /// <summary>
        /// Only surrounding white space is allowed, plus a leading sign when the cell is signed, so
        /// "-5" throws FormatException for an unsigned cell. Values past 32 bits still parse into
        /// long and are left to the range checks.
        /// </summary>
        private long DefaultConverter(string stValue, bool bSigned) {
            NumberStyles styles = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite;
            if (bSigned)
            {
                styles |= NumberStyles.AllowLeadingSign;
            }
            return long.Parse(stValue, styles);
        }

        private void Initialize(string stValue, long lMin, long lMax, bool bSigned, Range32ValueConverter converter) {
            _converter = converter;
            if (_converter == null)
            {
                _converter = DefaultConverter;
            }
            _stValue = stValue;
            _bSigned = bSigned;
            _lMin = lMin;
            _lMax = lMax;
        }

        public override string ToString() {
            string stResult;
            try {
                // A null value throws here and is turned into an empty string.
                stResult = _stValue.ToString();
            }
            catch {
                stResult = String.Empty;
            }
            return stResult;
        }

        public string Trim(string stValue) {
            long lValue = _converter(stValue, _bSigned);
            // Out-of-range values are clamped: with Min 0 and Max 100, "150" yields "100" and "42"
            // stays "42".
            if (lValue < _lMin)
                lValue = _lMin;
            else if (lValue > _lMax)
                lValue = _lMax;
            return lValue.ToString();
        }

        public bool Validate(string stValue) {
            long lValue = _converter(stValue, _bSigned);
            return lValue >= _lMin && lValue <= _lMax;
        }
        #endregion Methods 
        #region Properties (6) 

        // Public Properties (6) 

        public Range32ValueConverter Converter {
            get {
                return _converter; 
            }
        }

        public long Max {
            get {
                return _lMax; 
            }
        }

        public long Min {
            get {
                return _lMin; 
            }
        }

        public bool Signed {
            get {
                return _bSigned; 
            }
        }

        public override GenericCellDataType Type {
            get {
                return GenericCellDataType.Range32; 
            }
        }

        public string Value {
            get {
                return _stValue; 
            }
        }
        #endregion Properties 
    }
}
