/*
 * Draws dotted grey vertical guides in a line's leading whitespace while the control's
 * ViewIndentationGuides is on. A guide appears at each whitespace offset whose column, with tabs
 * expanded, is a non-zero multiple of IndentSize. The pen is owned by this object and released by
 * Dispose or the finalizer.
 */
using System;
using System.Drawing;
using _3S.CoDeSys.Utilities;

namespace ZalteVo
{
	public class IndentationGuideExtension : TextAreaExtension, IDisposable
	{
		#region Construction
		public IndentationGuideExtension(TextArea textArea)
		{
			_textArea = textArea;
			_control = _textArea.Owner;
			_pen = new Pen(Brushes.Gray);
			_pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
		}
		#endregion

		#region publication: IDisposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		#region finalization, disposition
		/// <summary>
		/// The _disposed flag makes repeated calls harmless; the pen is released whether the call
		/// comes from Dispose or from the finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (_pen != null)
				{
					_pen.Dispose();
					_pen = null;
				}
				_disposed = true;
			}
		}
		~IndentationGuideExtension()
		{
			Dispose(false);
		}
		#endregion

		#region implementations: TextAreaExtension abstraction
		public override void PaintValidLine(Graphics g, int nScreenLine, int nPhysicalLine, int nStart, int nEnd, int y)
		{
			if (_control.Properties.ViewIndentationGuides == true)
			{
				String stLine = _control.Buffer.GetLineText(nPhysicalLine);

				for (int n = 0; n < stLine.Length; n++)
				{
					// Scanning stops at the first non-whitespace character, so guides appear only
					// in the indentation.
					if (!Char.IsWhiteSpace(stLine, n))
						break;

					// Example: IndentSize 4 and eight leading spaces give columns 4 and 8 at n = 4
					// and 8, so two guides. A column of 0 draws nothing.
					int iLen = TextUtilities.TabsToSpaces(stLine.Substring(0, n), _control.Properties.IndentSize).Length;

					if (iLen != 0
						&& (iLen % _control.Properties.IndentSize) == 0)
					{
						Object o = _control.OffsetToXY(nPhysicalLine, n);
						if (o != null && o is Point)
						{
							int iX = ((Point)o).X;
							int iY = ((Point)o).Y;
							// Each guide is one line height tall, starting at the offset's Y.
							int iY1 = ((Point)o).Y + _textArea.LineHeight;

							g.DrawLine(_pen, iX, iY, iX, iY1);
						}
					}
				}
			}
		}
		#endregion


		#region internal fields
		private SynEdControl _control;
		private bool _disposed;
		private Pen _pen;
		private TextArea _textArea;
		#endregion
	}
}
