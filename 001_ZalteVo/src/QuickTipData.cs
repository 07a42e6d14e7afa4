/*
 * Holds the content of a quick tip as two ordered lists, header lines and parameter lines. The
 * lists are filled through the Add methods and read back by index or count. Equals and GetHashCode
 * treat two instances with equal lines in the same order as the same value.
 */
using _3S.CoDeSys.Utilities;
using System;
using System.Collections.Generic;

namespace ZalteVo {
    public class QuickTipData {

        #region Fields (2) 

        private LList<QuickTipHeaderLine> _headerLines = new LList<QuickTipHeaderLine>();
        private LList<QuickTipParameterLine> _parameterLines = new LList<QuickTipParameterLine>();

        #endregion Fields 

        #region Methods (6) 

        // Public Methods (6) 

        public void AddHeaderLine(QuickTipHeaderLine headerLine) {
            // Null lines are rejected here, which lets Equals and GetHashCode call methods on
            // every stored line.
            if (headerLine == null) {
                throw new ArgumentNullException("headerLine");
            }
            _headerLines.Add(headerLine);
        }

        public void AddParameterLine(QuickTipParameterLine parameterLine) {
            if (parameterLine == null) {
                throw new ArgumentNullException("parameterLine");
            }
            _parameterLines.Add(parameterLine);
        }

        /// <summary>
        /// Compares the header lines first and then the parameter lines, each element by element in
        /// order, using the line types' own Equals. A differing count or any unequal pair returns
        /// false.
        /// </summary>
        public override bool Equals(object obj) {
            QuickTipData data2 = obj as QuickTipData;
            if (data2 == null) {
                return false;
            }
            if (this._headerLines.Count != data2._headerLines.Count) {
                return false;
            }
            for (int i = 0; i < this._headerLines.Count; i++)
            {
                if (!this._headerLines[i].Equals(data2._headerLines[i]))
                {
                    return false;
                }
            }
            if (this._parameterLines.Count != data2._parameterLines.Count)
            {
                return false;
            }
            for (int j = 0; j < this._parameterLines.Count; j++)
            {
                if (!this._parameterLines[j].Equals(data2._parameterLines[j]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts from the runtime type's hash and XORs in each line's hash. XOR ignores order, so
        /// equal instances always get equal hashes, though the same lines in another order also
        /// hash alike; for example, lines with hashes 5 and 3 give 6 either way.
        /// </summary>
        public override int GetHashCode() {
            int num = base.GetType().GetHashCode();
            foreach (object obj2 in this._headerLines)
            {
                num ^= obj2.GetHashCode();
            }
            foreach (object obj3 in this._parameterLines)
            {
                num ^= obj3.GetHashCode();
            }
            return num;
          }

        public QuickTipHeaderLine GetHeaderLine(int index) {
            return this._headerLines[index];
        }

        public QuickTipParameterLine GetParameterLine(int index) {
          return this._parameterLines[index];
        }

        #endregion Methods 
        #region Properties (4) 

        // Public Properties (2) 

        public int HeaderLineCount {
            get {
                return this._headerLines.Count; 
            }
        }

        /// <summary>
        /// Hands out the list field itself, not a copy.
        /// </summary>
        internal IEnumerable<QuickTipHeaderLine> HeaderLines {
            get {
                return this._headerLines; 
            }
        }

        public int ParameterLineCount {
            get {
                return this._parameterLines.Count; 
            }
        }

        internal IEnumerable<QuickTipParameterLine> ParameterLines {
            get {
                return this._parameterLines; 
            }
        }
        #endregion Properties 
    }
}
