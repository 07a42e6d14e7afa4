/*
 * Holds one token as a byte id plus an offset and length, chained to its neighbours through Next
 * and Prev. Callers set those links; the constructor leaves both null.
 */
namespace ZalteVo
{
	public class Token
	{
		public static readonly byte		NULL		= 0x00;		//<NULL>
		public static readonly byte WHITESPACE	= 0xfd;
		public static readonly byte TAB = 0xfe;
		public static readonly byte		END			= 0xff;
		private byte _nId;
		private Token _next;
		private Token _prev;
		
		public byte   Id		{get { return _nId;}}
		/// <summary>
		/// Offset and length are protected fields so subclasses can change them after construction,
		/// while outside code can only read them.
		/// </summary>
		protected int _nOffset;
		public int    Offset	{get { return _nOffset;}}
		protected int _nLength;
		public int    Length	{get { return _nLength;}}
		
		public Token Next { 
			get { 
				return _next; 
			} 
			set {
				_next = value;
			}
		}
		
		public Token Prev { 
			get { 
				return _prev; 
			} 
			set {
				_prev = value;
			}
		}					
				
		public Token(byte nId, int nOffset, int nLength)
		{
			_nId = nId;
			_nOffset = nOffset;
			_nLength = nLength;
		}
	}
}
