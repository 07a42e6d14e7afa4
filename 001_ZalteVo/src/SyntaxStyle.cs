/*
 * Holds one syntax style's colours and font style, and lazily builds the GDI resources drawn with
 * it: a solid background brush, and a native font handle made from the shared Properties font at
 * its zoomed size. Each is created on first access. Dispose or the finalizer deletes the handle
 * and disposes the brush, while InvalidateFontHandle drops only the handle so the next FontHandle
 * read rebuilds it.
 */
using System;
using System.Drawing;
using _3S.CoDeSys.PInvoke;

namespace ZalteVo {
	public class SyntaxStyle : IDisposable {

		private Brush _backgroundBrush;
		private Color _backgroundColor;
		private bool _bDisposed;
		private FontStyle _fontStyle;
		private IntPtr _fontHandle = IntPtr.Zero;
		private Font _font;
		private Color _foregroundColor;
		private Properties _properties;

		public SyntaxStyle(Properties properties, Color foregroundColor, Color backgroundColor, FontStyle fontStyle) {
			_properties = properties;
			_foregroundColor = foregroundColor;
			_backgroundColor = backgroundColor;
			_fontStyle = fontStyle;
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool bDisposing) {
			if(!_bDisposed) {
				InvalidateFontHandle();
				if(_backgroundBrush != null) {
					_backgroundBrush.Dispose();
					_backgroundBrush = null;
				}
			}
			// The flag is set on every call, so repeated Dispose calls do nothing further.
			_bDisposed = true;
		}
		~SyntaxStyle() {
			Dispose(false);
		}
		internal void InvalidateFontHandle() {
			if(_fontHandle != IntPtr.Zero) {
				// DeleteObject frees the GDI font, and resetting to zero makes the getter create a
				// new one.
				Gdi32.DeleteObject(_fontHandle);
				_fontHandle = IntPtr.Zero;
			}
		}
		
		internal Brush BackgroundBrush {
			get {
				if(_backgroundBrush == null) {
					_backgroundBrush = new SolidBrush(_backgroundColor);
				}
				return _backgroundBrush;
			}
		}
		public Color BackgroundColor {
			get {return _backgroundColor;}
		}
		internal IntPtr FontHandle {
			get {
				if(_fontHandle == IntPtr.Zero) {
					// The handle stays cached until InvalidateFontHandle or Dispose, so font or
					// zoom changes need an invalidate to take effect.
					// The Font is kept with its handle: under Mono the handle is the Font's own.
					_font = new Font(_properties.Font, _properties.ZoomedFontSize, _fontStyle);
					_fontHandle = _font.ToHfont();
				}
				return _fontHandle;
			}
		}
		public FontStyle FontStyle {
			get {return _fontStyle;}
		}
		public Color ForegroundColor {
			get {return _foregroundColor;}
		}
	}
}
