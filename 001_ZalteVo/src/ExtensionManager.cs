/*
 * Keeps text-area extensions ordered by layer and fans out tooltip and paint calls to them in that
 * order.
 */
using System;
using System.Drawing;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
	class ExtensionManager
	{
		/// <summary>
		/// Kept sorted by ascending layer at all times.
		/// </summary>
		private LList<ExtensionManagerEntry> _extensionList =
			new LList<ExtensionManagerEntry>();
		
		public TextAreaExtension[] Extensions
		{
			get
			{
				// Returns a new array in layer order on each call.
				TextAreaExtension[] extensions =
					new TextAreaExtension[_extensionList.Count];
				for (int i = 0; i < _extensionList.Count; ++i)
				{
					extensions[i] = ((ExtensionManagerEntry)_extensionList[i]).Extension;
				}
				return extensions;
			}
		}

		/// <summary>
		/// Inserts before the first entry with a strictly higher layer, so extensions on equal
		/// layers keep the order they were added in.
		/// </summary>
		public void AddExtension(int nLayer, TextAreaExtension extension)
		{
			ExtensionManagerEntry newEntry = new ExtensionManagerEntry(nLayer, extension);
			for (int i = 0; i < _extensionList.Count; ++i)
			{
				int nOldLayer = ((ExtensionManagerEntry)_extensionList[i]).Layer;
				if (nLayer < nOldLayer)
				{
					_extensionList.Insert(i, newEntry);
					return;
				}
			}
			_extensionList.Add(newEntry);
		}

		/// <summary>
		/// The first extension in layer order that returns non-null text wins.
		/// </summary>
		public string GetToolTipText(int x, int y)
		{
			foreach (ExtensionManagerEntry extensionEntry in _extensionList)
			{
				string stResult = extensionEntry.Extension.GetToolTipText(x, y);
				if (stResult != null)
				{
					return stResult;
				}
			}
			return null;
		}

		public void PaintInvalidLine(Graphics g, int nScreenLine, int y)
		{
			foreach (ExtensionManagerEntry extensionEntry in _extensionList)
			{
				// A failing extension is logged to debug output, and painting continues with the
				// rest.
				try
				{
					extensionEntry.Extension.PaintInvalidLine(g, nScreenLine, y);
				}
				catch(Exception exc)
				{
					System.Diagnostics.Debug.WriteLine("SYNED: Exception in extension painter:");
					System.Diagnostics.Debug.WriteLine(exc.ToString());
				}
			}
		}

		public void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			foreach (ExtensionManagerEntry extensionEntry in _extensionList)
			{
				try
				{
					extensionEntry.Extension.PaintValidLine(g, nScreenLine, nPhysicalLine, nStart, nEnd, y);
				}
				catch (Exception exc)
				{
					System.Diagnostics.Debug.WriteLine("SYNED: Exception in extension painter:");
					System.Diagnostics.Debug.WriteLine(exc.ToString());
				}
			}
		}

		/// <summary>
		/// Removes only the first matching entry.
		/// </summary>
		public void RemoveExtension(TextAreaExtension extension)
		{
			for (int i = 0; i < _extensionList.Count; ++i)
			{
				if (((ExtensionManagerEntry)_extensionList[i]).Extension == extension)
				{
					_extensionList.RemoveAt(i);
					break;
				}
			}
		}
	}
}
