/*
 * Tree table model that also raises ChangedProperties when its properties change.
 */
namespace ZalteVo
{
	public interface IPropertyModel : ITreeTableModel
	{
		event PropertyModelEventHandler ChangedProperties;
	}
}
