/*
 * Packs an offset and a length into one long, with the offset in the high 32 bits and the length
 * in the low 32 bits; SplitPosition reverses this using the two masks.
 */
namespace ZalteVo
{
	public abstract class ControlPositionHelper
	{
		#region protected methods

		protected ControlPositionHelper()
		{
		}

		#endregion

		#region statics

		public static long CombinePosition(int nOffset, int nLength)
		{
			// For example, offset 3 and length 5 give 0x0000000300000005.
			return ((long)(nOffset) << 32) + nLength;
		}

		public static void SplitPosition(long nPosition, out int nOffset, out int nLength)
		{
			nOffset = (int)((s_OFFSETMASK & (ulong)nPosition) >> 32);
			nLength = (int)(s_POSITIONMASK & (ulong)nPosition);
		}

		#endregion

		#region private fields
		private static ulong s_OFFSETMASK = (ulong)(0xFFFFFFFF) << 32;
		private static ulong s_POSITIONMASK = (ulong)(0xFFFFFFFF);
		#endregion

	}
}
