/*
 * Adds a check that tells whether a value object is allowed.
 */
namespace ZalteVo
{
	public interface IPropertyObjectWrapper2 : IPropertyObjectWrapper
	{
		bool IsAllowedValueObject(object value);
	}
}
