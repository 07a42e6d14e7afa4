/*
 * Keeps remembered window sizes, positions, maximized flags and optional extra settings for forms
 * in one static table keyed by a Guid, and round-trips that table through XML. StoreState captures
 * a form into the table, SaveStatesToStream writes the table out, LoadStatesFromStream replaces it
 * from a stream, and RestoreState or RestoreStateWithPosition apply a stored entry to a form
 * before it is shown. Forms that implement IDialogStateExtension also contribute and receive a
 * string-to-string dictionary. Parse and restore errors are swallowed, so a bad or missing entry
 * leaves the form at its defaults.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace ZalteVo.Common
{
	public static class DialogHelper
	{
		#region public functions

		/// <summary>
		/// If the whole document fails to load, the table stays as it was, because Clear only runs
		/// after Load succeeds; an error inside one State element drops only that entry.
		/// </summary>
		public static void LoadStatesFromStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			try
			{
				XmlDocument doc = new XmlDocument();
				// With no resolver, DTDs and other external resources referenced by the stream are
				// not fetched.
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
							DialogState dlgState = new DialogState();
							// Maximized and AdditionalSettings are optional; a missing GUID,
							// Width, Height, X or Y element makes the indexer return null, the
							// access throws, and this State is skipped.
							XmlElement optMaximized = ((XmlElement)state)[_stClassMaximized];
							if (optMaximized != null)
								dlgState.Maximized = Boolean.Parse(optMaximized.InnerXml);
							dlgState.Size.Width = Int32.Parse(((XmlElement)state)[_stClassWidth].InnerXml);
							dlgState.Size.Height = Int32.Parse(((XmlElement)state)[_stClassHeight].InnerXml);
							dlgState.Location.X = Int32.Parse(((XmlElement)state)[_stClassX].InnerXml);
							dlgState.Location.Y = Int32.Parse(((XmlElement)state)[_stClassY].InnerXml);
							XmlElement optAdditional = ((XmlElement)state)[_stClassAdditionalSettings];
							if (optAdditional != null)
							{
								dlgState.OptAdditionalSettings = new Dictionary<string, string>();
								foreach (XmlElement setting in optAdditional.ChildNodes)
								{
									if (setting != null)
										dlgState.OptAdditionalSettings[setting.Name] = setting.InnerText;
								}
							}
							// A later State with the same Guid overwrites an earlier one.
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

		public static void RestoreState(Form form, Guid stateGuid)
		{
			RestoreState(form, stateGuid, false);
		}

		public static void RestoreStateWithPosition(Form form, Guid stateGuid)
		{
			RestoreState(form, stateGuid, true);
		}

		public static void SaveStatesToStream(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			using (XmlTextWriter writer = new XmlTextWriter(stream, Encoding.Default))
			{
				writer.Formatting = Formatting.Indented;
				writer.WriteStartDocument();
				writer.WriteStartElement(_stClsDialogHelper);
				foreach (KeyValuePair<Guid, DialogState> kv in s_states)
				{
					writer.WriteStartElement(_stClassState);
					// The "B" format writes the Guid inside braces, which the Guid constructor in
					// LoadStatesFromStream parses back.
					writer.WriteElementString(_stClassGuid, kv.Key.ToString("B"));
					writer.WriteElementString(_stClassMaximized, kv.Value.Maximized.ToString());
					writer.WriteElementString(_stClassWidth, kv.Value.Size.Width.ToString());
					writer.WriteElementString(_stClassHeight, kv.Value.Size.Height.ToString());
					writer.WriteElementString(_stClassX, kv.Value.Location.X.ToString());
					writer.WriteElementString(_stClassY, kv.Value.Location.Y.ToString());
					if (kv.Value.OptAdditionalSettings != null)
					{
						writer.WriteStartElement(_stClassAdditionalSettings);
						foreach (KeyValuePair<string, string> prop in kv.Value.OptAdditionalSettings)
						{
							// Each setting key becomes an element name, so keys must be valid XML
							// names for the write to succeed.
							writer.WriteElementString(prop.Key, prop.Value);
						}
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
		}

		public static void StoreState(Form form, Guid stateGuid)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			// Maximized is recorded only for forms that can be maximized; Size and Location are
			// the form's current values, whatever its window state.
			DialogState dlgState = new DialogState {
				Size = form.Size,
				Location = form.Location,
				Maximized = form.MaximizeBox && form.WindowState == FormWindowState.Maximized
			};
			IDialogStateExtension propExt = form as IDialogStateExtension;
			if (propExt != null)
			{
				dlgState.OptAdditionalSettings = propExt.GetAdditionalSettings();
			}
			// Replaces any earlier entry for this Guid; nothing reaches a stream until
			// SaveStatesToStream is called.
			s_states[stateGuid] = dlgState;
		}

		#endregion

		#region private functions

		/// <summary>
		/// Example: a saved rectangle at (3000,100) sized 800 by 600, with a single 1920 by 1080
		/// screen at the origin, overlaps nothing and returns false, so the saved position is
		/// ignored.
		/// </summary>
		private static bool IntersectsAnyVisibleScreen(Point ptLocation, Size size)
		{
			Rectangle formBounds = new Rectangle(ptLocation, size);
			foreach (Screen screen in Screen.AllScreens)
			{
				if (formBounds.IntersectsWith(screen.Bounds))
					return true;
			}
			return false;
		}

		private static void RestoreState(Form form, Guid stateGuid, bool bWithPosition)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			DialogState dlgState;
			s_states.TryGetValue(stateGuid, out dlgState);
			// An entry with an empty size (0 by 0) is treated as absent, so the form keeps its
			// designer size.
			if (dlgState != null && !dlgState.Size.IsEmpty)
			{
				try
				{
					// A maximized entry sets only the window state and leaves the form's own
					// normal size; otherwise the saved size is applied.
					if (form.MaximizeBox && dlgState.Maximized)
					{
						form.WindowState = FormWindowState.Maximized;
					}
					else
					{
						form.Size = dlgState.Size;
					}

					// Position is applied only when requested, never for maximized entries, and
					// only when the saved rectangle still overlaps a current screen; StartPosition
					// must be Manual or the form would ignore Location when first shown.
					if(bWithPosition && !dlgState.Maximized && IntersectsAnyVisibleScreen(dlgState.Location, dlgState.Size))
					{
						form.StartPosition = FormStartPosition.Manual;
						form.Location = dlgState.Location;
					}

					IDialogStateExtension propExt = form as IDialogStateExtension;
					if (propExt != null && dlgState.OptAdditionalSettings != null)
					{
						propExt.SetAdditionalSettings(dlgState.OptAdditionalSettings);
					}
				}
				catch
				{
				}
			}
		}

		#endregion

		#region private fields

		private static readonly Dictionary<Guid, DialogState> s_states = new Dictionary<Guid, DialogState>();
		internal const string _stClsDialogHelper = "DialogHelper";
		internal const string _stClassState = "State";
		internal const string _stClassGuid = "GUID";
		internal const string _stClassMaximized = "Maximized";
		internal const string _stClassWidth = "Width";
		internal const string _stClassHeight = "Height";
		internal const string _stClassX = "X";
		internal const string _stClassY = "Y";
		internal const string _stClassAdditionalSettings = "AdditionalSettings";
		#endregion
	}

	internal class DialogState
	{
		#region public functions

		public Size Size;
		public Point Location;
		public bool Maximized;
		public Dictionary<string, string> OptAdditionalSettings;

		#endregion

	}
}
