/*
 * Extends the property model with a DialogClosed event of the same handler type.
 */
namespace ZalteVo
{
	public interface IPropertyModel2 : IPropertyModel, ITreeTableModel
	{
		event PropertyModelEventHandler DialogClosed;
	}
}
