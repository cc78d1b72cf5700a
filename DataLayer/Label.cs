/*
 * Builds the serializable description of a label from one of three project label kinds: a plain
 * validation label, a validation label bound to a field, or a verification label. Each constructor
 * copies text, position, size, anchoring and font. Plain and verification labels carry a Name,
 * while field labels carry a FieldName instead.
 */
using Galtarix.Cascade.Project;
using Galtarix.Transformation.Shared.Drawing;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class Label : IComponent
    {
        /// <summary>
        /// Name of the component
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; private set; }

        /// <summary>
        /// Set only for labels built from a field label and null for the other two kinds, so
        /// together with Name it tells which kind of label this is.
        /// </summary>
        [DataMember(Name = "fieldName")]
        public string FieldName { get; private set; }

        /// <summary>
        /// Text of the component
        /// </summary>
        [DataMember(Name = "text")]
        public string Text { get; private set; }

        /// <summary>
        /// Left relative to top.
        /// </summary>
        [DataMember(Name = "left")]
        public int Left { get; private set; }

        /// <summary>
        /// Top relative to parent.
        /// </summary>
        [DataMember(Name = "top")]
        public int Top { get; private set; }

        /// <summary>
        /// Height of the component
        /// </summary>
        [DataMember(Name = "height")]
        public int Height { get; private set; }

        [DataMember(Name = "width")]
        public int Width { get; private set; }

        /// <summary>
        /// Defines how label anchors/docks
        /// </summary>
        [DataMember(Name = "anchor")]
        public AnchorStyles Anchor { get; private set; }

        /// <summary>
        /// Font for the label
        /// </summary>
        [DataMember(Name = "font")]
        public Font Font { get; private set; }

        public Label(CscValidationLabel cscLabel)
        {
            FieldName = null;
            Name = cscLabel.Name;
            Text = cscLabel.Text.DecodeText();
            Left = cscLabel.Left;
            Top = cscLabel.Top;
            Height = cscLabel.Height;
            Width = cscLabel.Width;
            // The anchoring value is cast numerically, so it keeps its value unchanged in
            // AnchorStyles.
            Anchor = (AnchorStyles)cscLabel.Anchoring;
            // The font returned by the label's font description is wrapped in a new Font object
            // for serialization.
            Font = new Font(cscLabel.FontDesc.GetFont());
        }

        public Label(ICscValidationFieldLabel cscFieldLabel)
        {
            FieldName = cscFieldLabel.FieldName;
            // Name is cleared, so a field label is identified only through FieldName.
            Name = null;
            Text = cscFieldLabel.Text.DecodeText();
            Left = cscFieldLabel.Left;
            Top = cscFieldLabel.Top;
            Height = cscFieldLabel.Height;
            Width = cscFieldLabel.Width;
            Anchor = (AnchorStyles)cscFieldLabel.Anchoring;
            Font = new Font(cscFieldLabel.FontDesc.GetFont());
        }

        public Label(CscVerificationLabel cscLabel)
        {
            FieldName = null;
            Name = cscLabel.Name;
            Text = cscLabel.Text.DecodeText();
            Left = cscLabel.Left;
            Top = cscLabel.Top;
            Height = cscLabel.Height;
            Width = cscLabel.Width;
            Anchor = (AnchorStyles)cscLabel.Anchoring;
            Font = new Font(cscLabel.FontDesc.GetFont());
        }
    }
}
