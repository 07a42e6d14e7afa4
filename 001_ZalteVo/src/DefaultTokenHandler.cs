/*
 * Collects the tokens a token marker reports into a doubly linked list. HandleToken builds each
 * token through the overridable CreateToken and appends it. Tokens returns the head and LastToken
 * the tail. Init clears the list; without it, new tokens are appended to the old list.
 */
using System.Drawing;

namespace ZalteVo
{
	public class DefaultTokenHandler : ITokenHandler, ITokenHandler2
    {
        #region protected members
        protected Chunk _firstToken = null;
        protected Token _lastToken  = null;
        #endregion

        #region protected methods
        protected void AddToken(Chunk token)
        {
            // The first token becomes both head and tail; each later token is linked after the
            // tail, given a back link to it, and then becomes the new tail.
            if (_firstToken == null)
            {
                _firstToken = token;
                _lastToken = token;
            }
            else
            {
                _lastToken.Next = token;
                if(token != null)
                    token.Prev = _lastToken;
                _lastToken = _lastToken.Next;
            }
        }

        protected virtual Chunk CreateToken(byte nId, int nOffset, int nLength, Graphics g, IInlineTextBox inlineTextBox)
        {
            return new Chunk(nId, nOffset, nLength);
        }
        #endregion

        #region public methods
        public virtual void HandleToken(byte nId, int nOffset, int nLength, Graphics g, IInlineTextBox inlineTextBox)
        {
            Chunk token = CreateToken(nId, nOffset, nLength, g, inlineTextBox);
            // A subclass can return null from CreateToken to drop a token.
            if (token != null)
                AddToken(token);
        }

        public void Init()
        {
            _firstToken = null;
            _lastToken = null;
        }

        #endregion

        #region public properties
        public Token Tokens
        {
            get { return _firstToken;  }
        }

        public bool SupportIdentifierClassified => true;
        public Token LastToken => _lastToken;
        #endregion

    }
}
