/*
 * Orders StudioToolBar objects by ascending DefaultPosition for non-generic sorts. Equal positions
 * compare as 0, so their relative order is left to the sort.
 */
using System.Collections.Generic;
using System.Collections;

namespace Devart.Shell.Studio
{
  internal sealed class ToolbarPositionComparer : IComparer
  {
    
    public int Compare(object x, object y)
    {
      StudioToolBar toolbar1 = x as StudioToolBar;
      StudioToolBar toolbar2 = y as StudioToolBar;
      if (toolbar1.DefaultPosition < toolbar2.DefaultPosition)
        return -1;
      if (toolbar1.DefaultPosition > toolbar2.DefaultPosition)
        return 1;
      return 0;
    }
  }
}
