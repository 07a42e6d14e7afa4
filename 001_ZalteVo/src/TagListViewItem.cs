/*
 * Holds one tag: a caller-supplied object, the label TagListView draws, and a mutable state that
 * clicks toggle.
 */
namespace ZalteVo
{
  public class TagListViewItem
  {
    TagListViewItemState _eState;
    object _tag;
    string _text;

    public TagListViewItem(object tag, string text)
    {
      _tag = tag;
      _text = text;
    }

    public TagListViewItemState State
    {
      get { return _eState; }
      set { _eState = value; }
    }

    public object Tag
    {
      get { return _tag; }
    }

    public string Text
    {
      get { return _text; }
    }
  }
}
