using System;
using Galtarix.Cascade.Project.Runtime;
using Galtarix.Cascade.Project.Runtime.Definitions.Components;
using Galtarix.Cascade.Project.Runtime.Definitions.Components.Common;
using Galtarix.Cascade.Project.Runtime.Definitions.Components.Panels;

namespace Galtarix.GALNEREL.Services
{
    /// <summary>
    /// Read-only position, size and anchoring of a layout component. It has no access modifier, so
    /// it is internal to its assembly.
    /// </summary>
    interface IComponent
    {
        Int32 Height { get; }
        Int32 Left { get; }
        Int32 Top { get; }
        Int32 Width { get; }
        AnchorStyles Anchor { get; }
    }
}
