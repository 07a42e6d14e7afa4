/*
 * Draws a Windows Forms toolbar entirely by itself, with highlight colours derived from system
 * colours. Pressing the left mouse button on a non-separator button captures the mouse and records
 * that button, and any mouse release clears it. On each paint, every visible button gets a state
 * worked out from the captured button, the cursor position and its Pushed flag. That state picks
 * the background fill and whether the image is lightened, shadowed or drawn plain. Separators get
 * a vertical line in place of an image.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using _3S.CoDeSys.ControlsContrib.Common;

namespace ZalteVo
{
	public class ToolBarEx : ToolBar
	{
		
		#region Private Fields

		private SolidBrush          _brushControlL = null;

		
		private ToolBarButton		_capturedButton = null; //the currently pressed button, used for hot tracking	

		private Color			_colorBack;
		private Color			_colorHighlightDark;
		private Color			_colorHighlightLight;
		private Color			_colorHighlightMedium;
		
		#endregion

		public ToolBarEx()
		{
			// These styles make OnPaint the only drawing path, skip separate background erasing
			// and draw through an off-screen buffer.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);

			// Colours must be defined first, since the brush is computed from _colorBack.
			DefineColors();
			DefineBrushes();
		}

		private void DefineBrushes()
		{
			_brushControlL = new SolidBrush(ColorHelper.CalculateColor(_colorBack, Color.White, 200));
		}

		private void DefineColors()
		{
			_colorHighlightDark	= SystemColors.Highlight;
			// The highlight colour at alpha 95 and 70 serves as a translucent fill over white for
			// pressed and hover backgrounds.
			_colorHighlightMedium = Color.FromArgb(95, _colorHighlightDark);
			_colorHighlightLight =  Color.FromArgb(70, _colorHighlightDark);
			_colorBack = SystemColors.Control;
		}
		
		/// <summary>
		/// With no captured button, a pushed button under the cursor shows Hover rather than
		/// Pressed. While a button is captured, dragging off it shows Hover and moving back shows
		/// Pressed, and every other button shows Pressed only if Pushed.
		/// </summary>
		private ToolBarButtonState GetButtonState(ToolBarButton button) 
		{

			
			if (button.Style == ToolBarButtonStyle.Separator) return ToolBarButtonState.None;
						
			// The screen cursor position is converted to client coordinates so it can be compared
			// with button rectangles.
			Point mousePosition = PointToClient(System.Windows.Forms.Control.MousePosition); 
			if (_capturedButton == null) 
			{ 
				if (button.Rectangle.Contains(mousePosition)) 
				{ 
					return ToolBarButtonState.Hover; 
				} 
				else if (button.Pushed) 
				{ 
					return ToolBarButtonState.Pressed; 
				} 
				else return ToolBarButtonState.None;
			} 

			else if (_capturedButton == button) 
			{ 
				if (button.Rectangle.Contains(mousePosition)) 
				{ 
					return ToolBarButtonState.Pressed; 
				} 
				return ToolBarButtonState.Hover; 
			}

				//this is anyway other button
			else if (button.Pushed) return ToolBarButtonState.Pressed; 
			return ToolBarButtonState.None;
		}

		protected override void OnMouseDown(MouseEventArgs e) 
		{ 
			base.OnMouseDown (e); 
			if (e.Button == MouseButtons.Left) 
			{ 
				// Only the first non-separator button under the cursor is captured. Capture keeps
				// mouse events coming to this control after the cursor leaves it, and Invalidate
				// plus Update repaints at once rather than waiting for a later paint message.
				foreach (ToolBarButton button in Buttons) 
				{ 
					if (button.Rectangle.Contains(e.X, e.Y)) 
					{ 
						//separators are not captured
						if (button.Style == ToolBarButtonStyle.Separator) continue;

						Capture = true; 
						_capturedButton = button; 
						Invalidate(); 
						Update(); 
						break; 
					} 
				} 
			} 
		} 

		protected override void OnMouseUp(MouseEventArgs e) 
		{ 
			base.OnMouseUp (e); 
			// Capture is released on any mouse button, not only the left one.
			Capture = false; 
			_capturedButton = null; 
			Invalidate(); 
			Update(); 
		} 


		protected override void OnPaint(PaintEventArgs e)
		{
			// The base paint is not called, so only buttons are drawn, and hidden ones are
			// skipped.
			foreach(ToolBarButton button in Buttons) 
			{
				if (!button.Visible) continue;
				PaintButton(e.Graphics, button);
			}
		}
		private void PaintButton(Graphics g, ToolBarButton button) 
		{

			ToolBarButtonState state = GetButtonState(button);

			PaintButtonBackground(g, button, state);

			if (button.Style == ToolBarButtonStyle.Separator) PaintSeparator(g, button);
			else PaintImage(g, button, state);			
		}


		private void PaintButtonBackground(Graphics g, ToolBarButton button, ToolBarButtonState state) 
		{
			switch(state) 
			{ 
				case ToolBarButtonState.None: 
					// White goes down first so the brush derived from the control colour lands on
					// a known base.
					g.FillRectangle(Brushes.White, button.Rectangle);
					g.FillRectangle(_brushControlL, button.Rectangle);
					break; 
				case ToolBarButtonState.Hover: 
					Rectangle rect = button.Rectangle; 
					// Shrinking by one keeps the outline drawn by DrawRectangle inside the button
					// bounds.
					rect.Width -= 1; 
					rect.Height -= 1; 
					using (Pen colorHighlightDarkPen = new Pen(_colorHighlightDark)) 
					{ 
						g.FillRectangle(Brushes.White, rect);
						using (SolidBrush colorHighlightLight = new SolidBrush(_colorHighlightLight)) 
						{
							g.FillRectangle(colorHighlightLight, rect); 
							g.DrawRectangle(colorHighlightDarkPen, rect); 
						}

						if (button.Style == ToolBarButtonStyle.DropDownButton)
						{
							// A divider 11 pixels from the right edge sets off the drop-down part.
							g.DrawLine(colorHighlightDarkPen, 
								rect.Right - 11, rect.Top, 
								rect.Right - 11, rect.Bottom);
						}
					} 
					break; 
				case ToolBarButtonState.Pressed: 
					rect = button.Rectangle; 
					rect.Width -= 1; 
					rect.Height -= 1; 
					using (Pen colorHighlightDarkPen = new Pen(_colorHighlightDark)) 
					{ 
						g.FillRectangle(Brushes.White, rect);
						using (SolidBrush colorHighlightMedium = new SolidBrush(_colorHighlightMedium)) 
						{
							g.FillRectangle(colorHighlightMedium, rect); 
							g.DrawRectangle(colorHighlightDarkPen, rect); 
						}

						if (button.Style == ToolBarButtonStyle.DropDownButton)
						{
							g.DrawLine(colorHighlightDarkPen, 
								rect.Right - 11, rect.Top, 
								rect.Right - 11, rect.Bottom);
						}

					} 
					break; 
			} 
		} 


		// Draws the image of the specified button.
		private void PaintImage(Graphics g,  ToolBarButton button, ToolBarButtonState state) 
		{

			Image img = null;
			if (ImageList != null && 
				button.ImageIndex >= 0 && 
				button.ImageIndex < ImageList.Images.Count) 
				img = ImageList.Images[button.ImageIndex];
			
			if (img != null) 
			{
				// Centers the image: Left 0, Width 23 and a 16-pixel image give x = 0 + 11 - 8 =
				// 3.
				int x = (int)(button.Rectangle.Left + button.Rectangle.Width / 2 - img.Width / 2); 
				int y = (int)(button.Rectangle.Top + button.Rectangle.Height / 2 - img.Height / 2); 
				if (button.Style == ToolBarButtonStyle.DropDownButton && DropDownArrows) 
				{
					// The image moves 6 pixels left to make room, and the three lines below draw a
					// small down-pointing arrow 5, 3 and 1 pixels wide on successive rows,
					// centered 7 pixels from the right edge.
					x = x - 6;
					g.DrawLine(Pens.Black, button.Rectangle.Right - 9, button.Rectangle.Top + button.Rectangle.Height/2 -1, 
										   button.Rectangle.Right - 5, button.Rectangle.Top + button.Rectangle.Height/2 -1);
					g.DrawLine(Pens.Black, button.Rectangle.Right - 8, button.Rectangle.Top + button.Rectangle.Height/2 , 
										  button.Rectangle.Right - 6, button.Rectangle.Top + button.Rectangle.Height/2);
					g.DrawLine(Pens.Black, button.Rectangle.Right - 7, button.Rectangle.Top + button.Rectangle.Height/2, 
										  button.Rectangle.Right - 7, button.Rectangle.Top + button.Rectangle.Height/2 + 1);


				}

				// A disabled button is drawn greyed whatever its state.
				if (!button.Enabled) ControlPaint.DrawImageDisabled(g, img, x, y, SystemColors.HighlightText);
				else if (state == ToolBarButtonState.None)
				{	
					// Edits a copy so the ImageList image stays unchanged.
					Bitmap original = new Bitmap((Bitmap) img);
					Color backColor = Color.FromArgb(0, 0, 0, 0);
					for(int i = 0; i < img.Width; i++)
					{
						for(int j = 0; j < img.Height; j++)
						{
							Color buttonColor = original.GetPixel(i, j);
							// Fully transparent black pixels are skipped. Every other pixel has
							// each channel raised by 76, 57, 38, 19 or 0 for the bands 0–31,
							// 32–95, 96–159, 160–223 and 224–255, made opaque, and kept within
							// 255. For example, 100 becomes 138 and 255 stays 255.
							if(buttonColor != backColor)
							{
								int G = (buttonColor.G + 76) - ((buttonColor.G + 32) / 64 * 19);
								int B = (buttonColor.B + 76) - ((buttonColor.B + 32) / 64 * 19);
								buttonColor = Color.FromArgb((buttonColor.R + 76) - ((buttonColor.R + 32) / 64 * 19), G, B);
								original.SetPixel(i, j, buttonColor);
							}
						}
					}
					g.DrawImage(original, x, y);
				}
				else if (state == ToolBarButtonState.Hover)
				{
					// Every non-transparent pixel of a copy becomes one flat colour, drawn 1 pixel
					// down-right. The unchanged image is then drawn 1 pixel up-left over it,
					// giving an offset shadow.
					Bitmap original = new Bitmap((Bitmap) img);
					
					Color darkenned = Color.FromArgb(154, 156, 146);
					Color previous = Color.FromArgb(0, 0, 0, 0);
					for(int i = 0; i < img.Width; i++)
					{
						for(int j = 0; j < img.Height; j++)
						{
							if(original.GetPixel(i, j) != previous)
							{
								original.SetPixel(i, j, darkenned);
							}
						}
					}
					g.DrawImage(original, x + 1, y + 1);
					g.DrawImage(img, x - 1, y - 1);
				}
				else if (state == ToolBarButtonState.Pressed) g.DrawImage(img, x, y);
			}
		}

		// Draws the specified separator
		private void PaintSeparator(Graphics g, ToolBarButton button) 
		{ 
			// The line sits at the horizontal midpoint and ends one pixel above Bottom so it stays
			// inside the button.
			int x = (button.Rectangle.Left + button.Rectangle.Right) / 2; 
			int ytop = button.Rectangle.Top ; 
			int ybottom = button.Rectangle.Bottom - 1; 
			using (Pen darkPen = new Pen(ControlPaint.Dark(BackColor))) 
			{ 
				g.DrawLine(darkPen, x, ytop, x, ybottom); 
			} 
		} 


	}
}
