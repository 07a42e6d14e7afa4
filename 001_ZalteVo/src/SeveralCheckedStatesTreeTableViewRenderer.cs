/*
 * Renders cells whose value is a SeveralCheckedStates as one of nine bitmaps, each loaded once
 * from embedded resources into static fields. The base class calls IsValidValue first and draws
 * GetImageByValue only when it passes. GetImageByValue maps each state to its own image. The
 * preferred width is taken from the checked image alone, so the column is sized to that one
 * bitmap.
 */
using System;

using System.Drawing;
using _3S.CoDeSys.UtilitiesContrib;

namespace ZalteVo
{
  /// <summary>
  /// Renders a SeveralCheckedStates value as the matching check box image.
  /// </summary>
  public class SeveralCheckedStatesTreeTableViewRenderer : SmallImageBasedTreeTableViewRenderer
  {
    /// <summary>
    /// This field is initialized before the image fields below, because static initializers run in
    /// textual order. That is harmless, because the constructor does not touch the images, and they
    /// are only read when drawing or sizing, after every static field is set.
    /// </summary>
    private static ITreeTableViewRenderer s_checkBox = new SeveralCheckedStatesTreeTableViewRenderer();

    /// <summary>
    /// Returns the TreeViewRenderer singelton that should be used to render SeveralChekedStates.
    /// </summary>
    public static ITreeTableViewRenderer CheckBox
    {
      get { return s_checkBox; }
    }

    /// <summary>
    /// Each bitmap is looked up by its manifest resource name in the assembly that defines
    /// TreeTableView, so renaming or moving an image file means updating the matching string here.
    /// </summary>
    private static readonly Image s_checkedGrayedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.CheckedGrayed.bmp", Point.Empty);
    private static readonly Image s_checkedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.Checked.bmp", Point.Empty);
    private static readonly Image s_checkedLightGrayedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.CheckedLightGrayed.bmp", Point.Empty);
    private static readonly Image s_checkedRedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.CheckedRed.bmp", Point.Empty);
    private static readonly Image s_checkedYellowImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.CheckedYellow.bmp", Point.Empty);
    private static readonly Image s_crossedGrayedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.CrossedGrayed.bmp", Point.Empty);
    private static readonly Image s_crossedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.Crossed.bmp", Point.Empty);
    private static readonly Image s_uncheckedGrayedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.UncheckedGrayed.bmp", Point.Empty);
    private static readonly Image s_uncheckedImage = ResourceHelper.LoadBitmap(typeof(TreeTableView), "ZalteVo.Images.Unchecked.bmp", Point.Empty);

    protected override Image GetImageByValue(object value)
    {
      // The cast relies on IsValidValue having passed. A value of another type would throw
      // InvalidCastException here, and an enum number not listed falls to default and throws
      // InvalidOperationException.
      switch ((SeveralCheckedStates)value)
      {
        case SeveralCheckedStates.Unchecked:
          return s_uncheckedImage;
        case SeveralCheckedStates.UncheckedGrayed:
          return s_uncheckedGrayedImage;
        case SeveralCheckedStates.Checked:
          return s_checkedImage;
        case SeveralCheckedStates.CheckedGrayed:
          return s_checkedGrayedImage;
        case SeveralCheckedStates.CheckedLightGrayed:
          return s_checkedLightGrayedImage;
        case SeveralCheckedStates.CheckedRed:
          return s_checkedRedImage;
        case SeveralCheckedStates.CheckedYellow:
          return s_checkedYellowImage;
        case SeveralCheckedStates.Crossed:
          return s_crossedImage;
        case SeveralCheckedStates.CrossedGrayed:
          return s_crossedGrayedImage;
        default:
          throw new InvalidOperationException("Unsupported Checked State");
      }
    }

    public override int GetPreferredWidth(TreeTableViewNode node, int nColumnIndex, Graphics g)
    {
      // The result does not depend on the node, column or graphics.
      return s_checkedImage.Width;
    }

    protected override bool IsValidValue(object value)
    {
      return value is SeveralCheckedStates;
    }
  }
}
