/*
 * Remembers, per Guid, the folder and filter index a file dialog was last used with, in a static
 * table that can be saved to and loaded from XML. StoreState reads the chosen file's directory and
 * the filter index after a dialog closes, RestoreState copies them onto a dialog before it is
 * shown, and the two stream methods persist the table in the same layout style as the form state
 * helper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ZalteVo.Common
{
	public static class FileDialogHelper
	{
		#region public functions

		/// <summary>
		/// A document that fails to load leaves the table unchanged; a State missing GUID,
		/// Directory or FilterIndex, or holding a non-numeric index, is skipped.
		/// </summary>
		public static void LoadStatesFromStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(stream);
				s_states.Clear();
				foreach (XmlNode state in doc.DocumentElement.ChildNodes)
				{
					if (state is XmlElement && ((XmlElement)state).Name == _stClassState)
					{
						try
						{
							Guid guid = new Guid(((XmlElement)state)[_stClassGuid].InnerXml);
							// Directory is read with InnerText so escaped characters such as &amp;
							// come back unescaped.
							FileDialogState dlgState = new FileDialogState
							{
								Directory = ((XmlElement) state)[_stClassDirectory].InnerText,
								FilterIndex = Int32.Parse(((XmlElement)state)[_stClassFilterIndex].InnerXml)
							};
							s_states[guid] = dlgState;
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}

		public static void RestoreState(FileDialog fd, Guid stateGuid)
		{
			if (fd == null)
				throw new ArgumentNullException("fd");

			FileDialogState dlgState;
			s_states.TryGetValue(stateGuid, out dlgState);
			// Each property is set in its own try so a failing InitialDirectory does not stop
			// FilterIndex from being restored.
			if (dlgState != null)
			{
				try
				{
					fd.InitialDirectory = dlgState.Directory;
				}
				catch
				{
				}
				try
				{
					fd.FilterIndex = dlgState.FilterIndex;
				}
				catch
				{
				}
			}
		}

		public static void SaveStatesToStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Default))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement(_stClsFileDialogHelper);
				foreach (KeyValuePair<Guid, FileDialogState> kv in s_states)
				{
					writer.WriteStartElement(_stClassState);
					writer.WriteElementString(_stClassGuid, kv.Key.ToString("B"));
					writer.WriteElementString(_stClassDirectory, kv.Value.Directory);
					// XmlConvert writes the integer without culture-specific formatting.
					writer.WriteElementString(_stClassFilterIndex, XmlConvert.ToString(kv.Value.FilterIndex));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		public static void StoreState(FileDialog fd, Guid stateGuid)
		{
			if (fd == null)
				throw new ArgumentNullException("fd");

			FileDialogState dlgState = new FileDialogState();
			try
			{
				dlgState.Directory = Path.GetDirectoryName(fd.FileName);
			}
			catch
			{
				dlgState.Directory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			}
			dlgState.FilterIndex = fd.FilterIndex;
			s_states[stateGuid] = dlgState;
		}

		#endregion

		#region private fields

		private static readonly Dictionary<Guid, FileDialogState> s_states = new Dictionary<Guid, FileDialogState>();
		internal const string _stClsFileDialogHelper = "FileDialogHelper";
		internal const string _stClassState = "State";
		internal const string _stClassGuid = "GUID";
		internal const string _stClassDirectory = "Directory";
		internal const string _stClassFilterIndex = "FilterIndex";

		#endregion
	}

	internal class FileDialogState
	{
		#region public functions

		public string Directory;
		public int FilterIndex;

		#endregion

	}
}
