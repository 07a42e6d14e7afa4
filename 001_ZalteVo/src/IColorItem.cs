/*
 * Internal contract for an item exposing a color and a name.
 */
using System.Drawing;

namespace ZalteVo
{
	internal interface IColorItem
	{
		Color Color { get; }

		string Name { get; }
	}
}
