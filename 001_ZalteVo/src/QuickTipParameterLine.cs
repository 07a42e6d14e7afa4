/*
 * An ordered list of quick tip parameter cells that is compared by value. Two lines are equal when
 * they have the same number of cells and each pair at the same position is equal by the cells'
 * Equals.
 */
using _3S.CoDeSys.Utilities;
using System;
using System.Collections.Generic;

namespace ZalteVo {

    public class QuickTipParameterLine {
        #region Fields (1) 

        private LList<QuickTipParameterCell> _parameterCells = new LList<QuickTipParameterCell>();

        #endregion Fields 

        #region Methods (4) 

        // Public Methods (4) 

        public void AddParameterCell(QuickTipParameterCell parameterCell) {
          // Null cells are refused, so Equals and GetHashCode can call into every cell.
          if (parameterCell == null) {
            throw new ArgumentNullException("parameterCell");
          }
          _parameterCells.Add(parameterCell);
        }

        public override bool Equals(object obj) {
          QuickTipParameterLine parameterLine2 = obj as QuickTipParameterLine;
          if (parameterLine2 == null) {
            return false;
          }
          if (this._parameterCells.Count != parameterLine2._parameterCells.Count)
          {
            return false;
          }
          for (int i = 0; i < this._parameterCells.Count; i++)
          {
            if (!this._parameterCells[i].Equals(parameterLine2._parameterCells[i]))
            {
              return false;
            }
          }
          return true;
        }

          /// <summary>
          /// XOR of the runtime type's hash and each cell's hash. It ignores order, which stays
          /// consistent with the ordered Equals, since equal lines hold the same cells.
          /// </summary>
          public override int GetHashCode() {
              int num = base.GetType().GetHashCode();
              foreach (object obj2 in this._parameterCells) {
                  num ^= obj2.GetHashCode();
              }
              return num;
          }

        /// <summary>
        /// Indices follow the order in which AddParameterCell was called.
        /// </summary>
        public QuickTipParameterCell GetParameterCell(int index) {
          return this._parameterCells[index];
        }

        #endregion Methods 

        #region Properties (2) 

        // Public Properties (1) 

        public int ParameterCellCount {
          get {
            return this._parameterCells.Count; 
          }
        }

        // Internal Properties (1) 

        internal IEnumerable<QuickTipParameterCell> ParameterCells {
          // Returns the underlying list field, not a copy.
          get {
            return this._parameterCells; 
          }
        }
        #endregion Properties 
    }
}
