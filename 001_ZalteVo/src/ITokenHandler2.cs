/*
 * Reports the last token and whether classified identifiers are supported.
 */
namespace ZalteVo
{
	public interface ITokenHandler2
	{
		bool SupportIdentifierClassified { get; } 

		Token LastToken { get; }  
	
	}
}
