/*
 * Describes a validation-form mini viewer as a serializable component. Its name comes from the
 * viewer's field name, its position and size are copied, and its anchoring is cast to
 * AnchorStyles. As an IComponent, its Top and Height feed the group collapse overlap check.
 */
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;

namespace Galtarix.GALNEREL.DataLayer
{
	[DataContract]
	public class MiniViewer : IComponent
	{
		public MiniViewer (CscValidationViewer cscViewer)
		{
			Name = cscViewer.FieldName;
			Left = cscViewer.Left;
			Top = cscViewer.Top;
			Height = cscViewer.Height;
			Width = cscViewer.Width;
			Anchor = (AnchorStyles)cscViewer.Anchoring;
		}

		[DataMember(Name = "name")]
		public string Name { get; private set; }
		[DataMember(Name = "left")]
		public int Left { get; private set; }
		[DataMember(Name = "top")]
		public int Top { get; private set; }
		[DataMember(Name = "height")]
		public int Height { get; private set; }
		[DataMember(Name = "width")]
		public int Width { get; private set; }
		[DataMember(Name = "anchor")]
		public AnchorStyles Anchor { get; private set; }
	}
}
