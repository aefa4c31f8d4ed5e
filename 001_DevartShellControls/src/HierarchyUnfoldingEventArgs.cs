using System;

namespace Devart.Shell.Controls
{
  /// <summary>
  /// Аргументы события раскрытия вложенной иерархии.
  /// </summary>
  public class HierarchyUnfoldingEventArgs : EventArgs
  {
    /// <summary>
    /// Ссылка на узел, раскрывший вложенную иерархию.
    /// </summary>
    public INode ParentNode;

    /// <summary>
    /// Вложенная иерархия.
    /// </summary>
    public IHierarchy NestedHierarchy;

    /// <param name="parentNode">Узел, раскрывший вложенную иерархию.</param>
    /// <param name="nestedHierarchy">Вложенная иерархия.</param>
    public HierarchyUnfoldingEventArgs(INode parentNode, IHierarchy nestedHierarchy)
    {
      // Both references are stored exactly as passed; neither is checked, so handlers must cope
      // with a null node or hierarchy.
      ParentNode = parentNode;
      NestedHierarchy = nestedHierarchy;
    }
  }
}
