/*
 * Holds per-line layout values as plain settable properties with no logic of their own. These are
 * a chunk list with a validity flag, first and last subregion flags, a length, an offset, a
 * physical line number and a width. Every field starts at false, null or zero. Nothing in the
 * class ties ChunksValid to Chunks, so the two stay consistent only through whoever sets them.
 */
namespace ZalteVo 
{
    internal class LineInfo
    {
        /// <summary>
        /// Starts false, so a new instance reports its chunks as not yet valid.
        /// </summary>
        private bool _bChunksValid = false;
        private bool _bFirstSubregion = false;
        private bool _bLastSubregion = false;
        private Chunk _chunks = null;
        private int _nLength = 0;
        private int _nOffset = 0;
        private int _nPhysicalLine = 0;
        private int _nWidth = 0;

        /// <summary>
        /// Returns the stored reference as it is. Setting it leaves ChunksValid unchanged.
        /// </summary>
        public Chunk Chunks
        {
            get
            {
                return _chunks;
            }
            set
            {
                _chunks = value;
            }
        }

        public bool ChunksValid
        {
            get
            {
                return _bChunksValid;
            }
            set
            {
                _bChunksValid = value;
            }
        }

        public bool FirstSubregion
        {
            get
            {
                return _bFirstSubregion;
            }
            set
            {
                _bFirstSubregion = value;
            }
        }

        public bool LastSubregion
        {
            get
            {
                return _bLastSubregion;
            }
            set
            {
                _bLastSubregion = value;
            }
        }
        
        public int Length
        {
            get
            {
                return _nLength;
            }
            set
            {
                _nLength = value;
            }
        }

        public int Offset
        {
            get
            {
                return _nOffset;
            }
            set
            {
                _nOffset = value;
            }
        }

        public int PhysicalLine
        {
            get
            {
                return _nPhysicalLine;
            }
            set
            {
                _nPhysicalLine = value;
            }
        }

        public int Width
        {
            get
            {
                return _nWidth;
            }
            set
            {
                _nWidth = value;
            }
        }
    }
}
