/*
 * Carries the TagListViewItem whose state a click just set, sent with TagStateChanged.
 */
using System;

namespace ZalteVo
{
  [Serializable]
  public class TagStateChangeEventArgs : EventArgs
  {
    TagListViewItem _item;

    public TagStateChangeEventArgs(TagListViewItem item)
    {
      _item = item;
    }

    public TagListViewItem Item
    {
      get { return _item; }
    }
  }
}
