/*
 * The read-only position, size and anchoring of a layout component, visible only inside this
 * assembly.
 */
namespace Galtarix.GALNEREL.DataLayer
{
  internal interface IComponent
  {
    int Height { get; }

    int Left { get; }

    int Top { get; }

    int Width { get; }

    AnchorStyles Anchor { get; }
  }
}
