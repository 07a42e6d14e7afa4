namespace ZalteVo
{
	/// <summary>
	/// Describes the checked states a node can have.
	/// </summary>
	public enum SeveralCheckedStates : int
	{
		/// <summary>
		/// The values are fixed explicitly from 0 to 8, so they keep their numbers even if members
		/// are reordered.
		/// </summary>
		Unchecked = 0, UncheckedGrayed = 1, Checked = 2, CheckedGrayed = 3, CheckedLightGrayed = 4, CheckedRed = 5, CheckedYellow = 6, Crossed = 7, CrossedGrayed = 8
	};
}
