/*
 * Holds one value in two forms, a standard object and an ArrayList, with a conversion method for
 * each direction.
 */
using System.Collections;

namespace ZalteVo
{
	public interface IPropertyObjectWrapper
	{
		#region Properties
		
		ArrayList ArrayListObject { get; set; }

		object StandardObject { get; set; }
		
		#endregion
		
		#region Methods
		
		ArrayList ConvertToArrayObject(object standardObject);

		object ConvertToStandardObject(ArrayList arrayObject);
		
		#endregion
	}
}
