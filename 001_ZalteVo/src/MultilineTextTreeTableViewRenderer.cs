/*
 * Draws tree-table cells whose text may hold CRLF line breaks. Only the part before the first
 * break is shown, cut with "..." to fit the cell, and a linefeed bitmap is drawn at the cell's
 * right edge to mark that more lines exist. The preferred width and the string used to measure it
 * also use only the first line, with extra room for the bitmap when a break exists. NeedsTooltip
 * reports such cells, and one shared instance is exposed through a static property.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using _3S.CoDeSys.Utilities;
namespace ZalteVo
{
	public class MultilineTextTreeTableViewRenderer:LabelTreeTableViewRenderer,ITreeTableViewRenderer2,ITreeTableViewRenderer
	{
		#region Declares
		private const string LINEFEED="\r\n";
		/// <summary>
		/// Loaded once from an embedded resource and shared by every cell this renderer draws.
		/// </summary>
		private static readonly Bitmap LINEFEED_BITMAP=_3S.CoDeSys.UtilitiesContrib.ResourceHelper.LoadBitmap(typeof (TreeTableView),"ZalteVo.Images.Linefeed.png",Point.Empty);
		private static readonly int LINEFEED_BITMAP_WIDTH=LINEFEED_BITMAP.Size.Width;
		#endregion
		public MultilineTextTreeTableViewRenderer():base(true)
		{
		}

		#region ITreeTableViewRenderer2 Members

		public override void DrawCell(TreeTableViewNode node,int nModelColumnIndex ,Graphics g)
		{
			if (node!=null && g!=null)
			{
				TreeTableView node_view=node.View;
				// Only string cell values are drawn; any other value leaves the cell blank here.
				if (node_view!=null && null!=node.CellValues[nModelColumnIndex] as string)
				{
					StringFormat format=GetStringFormat(node_view,nModelColumnIndex);
					Rectangle bounds=node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
					using (Brush fore_brush=GetForeColorBrush(node, nModelColumnIndex))
					{
						// The whole text is first cut to the full label width, so a line break
						// beyond the visible part is not found and no marker is drawn.
						string stTruncated=GetTruncatedText(node_view,node,nModelColumnIndex, bounds.Width);
						//try to find linefeed
						int nFeed=-1;
						if (!String.IsNullOrEmpty(stTruncated))
						{
							nFeed=stTruncated.IndexOf(LINEFEED);
						}

						if (0 >nFeed)
						{
							//no linefeed found
							g.DrawString(stTruncated,node_view.Font,fore_brush,bounds,format);
						}
						else
						{
							//linefeed found, cutoff at first
							stTruncated=stTruncated.Substring(0,nFeed);
							// The first line is cut again to the width left after reserving the
							// bitmap, so the text and the marker do not overlap.
							int iColWidth=bounds.Width-LINEFEED_BITMAP_WIDTH;
							stTruncated=GetTruncatedText(node_view,node,nModelColumnIndex, iColWidth,stTruncated);
							g.DrawString(stTruncated,node_view.Font,fore_brush,bounds,format);
							DrawIconRightJustified(LINEFEED_BITMAP,node,nModelColumnIndex,g);

						}

					}
				}
			}
		}

		private void DrawIconRightJustified(Bitmap bitmap, TreeTableViewNode node, int nModelColumnIndex, Graphics g)
		{
			Rectangle bounds=node.GetBounds(nModelColumnIndex, CellBoundsPortion.CellLabel);
			// Places the bitmap 2 pixels in from the right edge and 1 pixel below the top of the
			// label area.
			g.DrawImage(bitmap,bounds.Left+bounds.Width-bitmap.Width -2,
				bounds.Top+1,bitmap.Size.Width,bitmap.Size.Height);
		}

		public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
		{
			string stValue=GetStringRepresentation(node,nColumnIndex );
			if (null!=stValue && stValue.Contains(LINEFEED))
			{
				// Adds the bitmap width plus 4 pixels of padding to the base width when the value
				// spans several lines.
				return base.GetPreferredWidth (node , nColumnIndex, g)+LINEFEED_BITMAP_WIDTH+4;	
			}
			return base.GetPreferredWidth (node , nColumnIndex, g);
		}

		/// <summary>
		/// Returns only the first line, so multi-line values are measured by their first line
		/// alone.
		/// </summary>
		protected override string GetStringForPreferredWidth(TreeTableViewNode node, int nColumnIndex)
		{
			string stValue=GetStringRepresentation(node,nColumnIndex );
			if (null!=stValue )
			{
				int index=stValue.IndexOf(LINEFEED);
				if (0 >index)
				{
					return base.GetStringRepresentation(node, nColumnIndex);
				}
				return stValue.Substring(0,index);

			}
			return base.GetStringRepresentation(node, nColumnIndex);
		}

		/// <summary>
		/// Null values go to the base implementation; all others are converted with
		/// ConvertToString.
		/// </summary>
		public override string GetStringRepresentation(TreeTableViewNode node, int nModelColumnIndex)
		{
			object value=node.CellValues[nModelColumnIndex];
			if (value ==null)
			{
				return base.GetStringRepresentation(node, nModelColumnIndex);
			}
			
			return ConvertToString(value);
		}

		/// <summary>
		/// Shrinks text until it fits iColWidth. It appends "...", drops 20 characters at a time
		/// from before the ellipsis (one at a time near the start), then adds characters back one
		/// by one, at most 20, stopping before the first one that overflows. Example: 50 characters
		/// too wide become the first 30 plus "..."; if that is still too wide, the first 10 plus
		/// "..."; if that fits, characters from index 10 on are re-added until the width is
		/// exceeded. Text that already fits is returned unchanged.
		/// </summary>
		private static String GetTruncatedText(String stText,int iColWidth,Font font)
		{
			int iTextWidth = TextRenderer.MeasureText(stText,font).Width;
			if (iTextWidth > iColWidth)
			{
				LStringBuilder sbText = new LStringBuilder();
				String stCompleteText = stText;
				sbText.Append(stText).Append("...");
				int iTextLength = stText.Length - 1;
				while ((iTextWidth > iColWidth)&&(iTextLength >= 0))
				{
					if (iTextLength - 19 > 0)
					{
						sbText.Remove(iTextLength - 19,20);
					}
					else
					{
						sbText.Remove(iTextLength,1);
					}
					stText = sbText.ToString();
					iTextWidth = TextRenderer.MeasureText(stText,font).Width;
					if (iTextLength - 19 > 0)
					{
						iTextLength = iTextLength -20;
					}
					else
					{
						iTextLength --;
					}
				}
				// iTextLength pointed one before the last removed character; the increment makes
				// it the first index to re-insert.
				iTextLength ++;
				for (int ii = 0; ii < 20;ii++ )
				{
					// Every original character has been restored, so the text is returned with the
					// ellipsis still appended.
					if (iTextLength >= stCompleteText.Length)
					{
						stText = sbText.ToString();
						return stText;
					}
					sbText.Insert(iTextLength,stCompleteText[iTextLength]);
					stText = sbText.ToString();
					iTextWidth = TextRenderer.MeasureText(stText,font).Width;
					iTextLength ++;
					if (iTextWidth > iColWidth)
					{
						sbText.Remove(iTextLength - 1,1);
						stText = sbText.ToString();
						return stText;
					}
				}

			}
			return stText;
		}

		private string GetTruncatedText(TreeTableView view, TreeTableViewNode node, int nColumnIndex, int iColWidth)
		{
			string stText = GetStringRepresentation(node, nColumnIndex);
			return GetTruncatedText(view, node, nColumnIndex, iColWidth, stText);
		}

		private string GetTruncatedText(TreeTableView view, TreeTableViewNode node, int nColumnIndex, int iColWidth, string stText)
		{
			// A temporary font in the node's style is used for measuring and disposed afterwards.
			using (Font font = new Font(view.Font, GetFontStyle(node, nColumnIndex)))
			{
				stText = GetTruncatedText(stText, iColWidth, font);
			}
			return stText;
		}

		/// <summary>
		/// checks, if node must display a tool tip.
		/// </summary>
		public bool NeedsTooltip(TreeTableViewNode node, int nColumnIndex)
		{
			return GetStringRepresentation(node,nColumnIndex).Contains(LINEFEED);
		}
		#endregion

		#region static Properties

		public static ITreeTableViewRenderer MultilineString
		{
			get
			{
				return s_multilineString;
			}
		}
		#endregion

		/// <summary>
		/// The single instance handed out by the MultilineString property.
		/// </summary>
		private static ITreeTableViewRenderer s_multilineString=new MultilineTextTreeTableViewRenderer();
	}
}
