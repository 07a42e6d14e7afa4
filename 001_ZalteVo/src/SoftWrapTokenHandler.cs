/*
 * Splits one line of tokens into soft-wrapped display lines, collecting in a caller-supplied list
 * the chunk that begins each visual line. Init must run first, and HandleToken is then fed the
 * tokens in order. Each whitespace token records the latest break point. When a later word carries
 * the base handler's x position _x past the margin, the chunk chain is cut there and a new chunk
 * opens the next line, indented like the line's leading whitespace.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ZalteVo
{
    public class SoftWrapTokenHandler : DisplayTokenHandler
    {
        /// <summary>
        /// Value of _bSeenNonWhitespace as of the previous token, so the break test knows a word
        /// came before the current one; this keeps the indentation from being split off the first
        /// word.
        /// </summary>
        private bool     _bAddedNonWhitespace;
        private bool     _bSeenNonWhitespace ;
        private Token    _end                ;
        private IList<Chunk> _listToFill     ;
        private int      _nEndOfWhitespace   ;
        private int      _nEndX              ;
        private int      _nInitialSize       ;
        private int      _nWrapMargin        ;

        public override void HandleToken(byte nId, int nOffset, int nLength, Graphics g, IInlineTextBox inlineTextBox)
        {
            Chunk chunk = CreateToken(nId, nOffset, nLength, g, inlineTextBox);
            if (chunk != null)
            {
                AddToken(chunk);

                if ((nId == Token.WHITESPACE) || (nId == Token.TAB))
                {
                    if (!_bSeenNonWhitespace)
                    {
                        // Only leading whitespace moves this, so it ends up as the indentation
                        // width given to every wrapped line.
                        _nEndOfWhitespace = _x;
                    }
                }
                else
                {
                    _bSeenNonWhitespace = true;
                }

                if (_listToFill.Count == _nInitialSize)
                {
                    _listToFill.Add(_firstToken);
                }
                else if ((nId == Token.WHITESPACE) || (nId == Token.TAB))
                {
                    // just store the position
                    if (_listToFill.Count != _nInitialSize)
                    {
                        _end   = _lastToken;
                        _nEndX = _x        ;
                    }
                }
                else if ((_x > _nWrapMargin) && (_end != null) && _bAddedNonWhitespace)
                {
                    // add break (only at the end of the word and if non-whitespace tokens among them)
                    Chunk fakeSpace = new Chunk(_nEndOfWhitespace, _end.Offset + _end.Length);
                    // Splices fakeSpace in after _end and cuts _end's forward link, so _end closes
                    // the old line and fakeSpace heads the new one.
                    fakeSpace.Next = _end.Next;
                    _end.Next.Prev = fakeSpace;
                    _end.Next      = null;

                    // set new length of token
                    _x += (_nEndOfWhitespace - _nEndX);

                    _listToFill.Add(fakeSpace);

                    // Clearing the break point means another whitespace token must come before the
                    // next wrap.
                    _end   = null;
                    _nEndX = _x  ;
                }

                _bAddedNonWhitespace = _bSeenNonWhitespace;
            }
        }

        public void Init(string stText, SyntaxStyle[] styles, ITabExpander expander, IList<Chunk> listToFill, int nWrapMargin)
        {
            Init(stText, styles, expander);
            _nWrapMargin         = nWrapMargin;
            _listToFill          = listToFill;
            _nInitialSize        = listToFill.Count;
            _bSeenNonWhitespace  = false;
            _bAddedNonWhitespace = false;
            _nEndX               = 0;
            _nEndOfWhitespace    = 0;
            _end                 = null;
        }
        
        public IList<Chunk> ChunkList { get { return _listToFill; } }
    }
}
