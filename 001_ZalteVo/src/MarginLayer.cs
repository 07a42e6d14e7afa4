/*
 * Orders margin layers by integer value; Lowest and Highest take the int extremes around zero.
 */
namespace ZalteVo
{
	public enum MarginLayer : int
	{
		Lowest = int.MinValue,
		Default = 0,
		Highest = int.MaxValue
	}
}
