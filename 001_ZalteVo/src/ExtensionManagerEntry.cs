/*
 * Pairs an extension with the layer number that sets its order in ExtensionManager.
 */
namespace ZalteVo
{
	class ExtensionManagerEntry
	{
		private TextAreaExtension _extension;
		private int _nLayer;

		public ExtensionManagerEntry(int nLayer, TextAreaExtension extension)
		{
			_nLayer = nLayer;
			_extension = extension;
		}

		public TextAreaExtension Extension
		{
			get
			{
				return _extension;
			}
		}

		public int Layer
		{
			get
			{
				return _nLayer;
			}
		}
	}
}
