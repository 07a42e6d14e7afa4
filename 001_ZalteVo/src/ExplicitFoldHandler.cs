/*
 * Works out a line's fold level from the line above it: that line's level, raised by one tab width
 * for each run of three '{' and lowered for each run of three '}', never going below zero.
 */
using System;

namespace ZalteVo
{
	public class ExplicitFoldHandler : IFoldHandler
	{
		/// <summary>
		/// Example with TabSize 4: a previous line at level 0 containing "{{{" gives 4, "{{{{{{"
		/// gives 8 and "{{}" gives 0. Markers therefore take effect on the line after the one they
		/// appear on.
		/// </summary>
		public int GetFoldLevel(Buffer buffer, int nLine)
		{
			if (nLine == 0)
			{
				return 0;
			}

			int nLev = buffer.GetFoldLevel(nLine - 1);
			string stLine = buffer.GetLineText(nLine - 1);
			int nObra = 0;
			int nCbra = 0;

			for (int i = 0; i < stLine.Length; i++)
			{
				switch (stLine[i])
				{
					case '{':
						nObra++;
						nCbra = 0;
						if (nObra == 3)
						{
							nLev += buffer.Properties.TabSize;
							nObra = 0;
						}
						break;

					case '}':
						nObra = 0;
						nCbra++;
						if (nCbra == 3)
						{
							// Closing markers are ignored once the level is below one tab width.
							if (nLev >= buffer.Properties.TabSize)
								nLev -= buffer.Properties.TabSize;
							nCbra = 0;
						}
						break;

					default:
						nObra = 0;
						nCbra = 0;
						break;
				}
			}
			return nLev;
		}
	}
}
