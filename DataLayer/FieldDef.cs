/*
 * Describes one field of a form for the data layer: its name, caption, layout rectangle,
 * anchoring, font, tab order and entry options. These values are copied from a project definition
 * when a subclass is built. Each protected constructor reads a different kind of source: a plain
 * field definition, a verification field, a validation field or a validation table. The subclasses
 * pick one of these through their base call. The DataContract members set the serialized names,
 * and the KnownType list lets a value declared as FieldDef carry any of the six listed subclasses.
 * Instances sort by tab order.
 */
using Galtarix.Cascade.Project;
using Galtarix.Transformation.Shared.Drawing;
using System;
using System.Runtime.Serialization;

using CascadeFieldDef = Galtarix.Cascade.Project.CscFieldDef;
using StandardFieldDef = Galtarix.Cascade.Project.CscValidationField;
using TableFieldDef = Galtarix.Cascade.Project.CscValidationTable;
using VerificationField = Galtarix.Cascade.Project.CscVerificationField;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    [KnownType(typeof(FieldCheckBox))]
    [KnownType(typeof(FieldComboBox))]
    [KnownType(typeof(FieldTable))]
    [KnownType(typeof(FieldStandard))]
    [KnownType(typeof(FieldDefVerification))]
    [KnownType(typeof(FieldDefCorrection))]
    public abstract class FieldDef : IComponent, IComparable<FieldDef>
    {
        [DataMember(Name = "name")]
        public string Name { get; private set; }

        [DataMember(Name = "displayname")]
        public string DisplayName { get; private set; }

        [DataMember(Name = "isFolder")]
        public bool IsFolder { get; private set; }

        [DataMember(Name = "style")]
        public FieldDefStyle FieldStyle { get; private set; }

        [DataMember(Name = "readonly")]
        public bool ReadOnly { get; private set; }

        [DataMember(Name = "tab")]
        public int TabIndex { get; private set; }

        [DataMember(Name = "autocomplete")]
        public bool AutoComplete { get; protected internal set; }

        [DataMember(Name = "autocompleteignorecase")]
        public bool AutoCompleteIgnoreCase { get; private set; }

        [DataMember(Name = "toolbarVisible")]
        public bool ToolbarVisible { get; private set; }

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

        [DataMember(Name = "font")]
        public Font Font { get; private set; }

        [DataMember(Name = "rightToLeft")]
        public bool RightToLeft { get; private set; }

        /// <summary>
        /// IsDerived and ExecuteAutomaticTraining carry no DataMember, so they are left out of the
        /// serialized form; IsDerived can only be assigned in a constructor.
        /// </summary>
        public bool IsDerived { get; }

        public bool ExecuteAutomaticTraining { get; internal set; }

        [DataMember(Name = "forceCapital")]
        public bool ForceCapital { get; protected internal set; }

        /// <summary>
        /// Takes only name, caption and ForceCapital from the plain definition, so position and
        /// size stay 0, Anchor keeps its default value and Font stays null.
        /// </summary>
        protected FieldDef(CascadeFieldDef fieldDef)
        {
            FieldStyle = FieldDefStyle.Standard;
            Name = fieldDef.Name;
            DisplayName = fieldDef.DisplayName;
            IsFolder = false;
            IsDerived = false;
            TabIndex = 0;
            ReadOnly = false;
            AutoComplete = false;
            AutoCompleteIgnoreCase = false;
            ToolbarVisible = false;
            RightToLeft = false;
            ForceCapital = fieldDef.ForceCapital;
        }

        /// <summary>
        /// Placement, tab index, read-only flag, font and right-to-left come from the verification
        /// field itself, while caption, folder, derived and capitalisation flags come from the
        /// wrapper; autocomplete stays off and ExecuteAutomaticTraining is not set here.
        /// </summary>
        protected FieldDef(VerificationField field, CscFieldDefWrappper cscFieldDefWrappper)
        {
            FieldStyle = FieldDefStyle.Standard;
            Name = field.FieldName;
            DisplayName = cscFieldDefWrappper.DisplayName;
            IsFolder = cscFieldDefWrappper.IsFolder;
            IsDerived = cscFieldDefWrappper.IsDerived;
            TabIndex = field.Index;
            ReadOnly = field.ReadOnly;
            AutoComplete = false;
            AutoCompleteIgnoreCase = false;
            ToolbarVisible = false;
            Left = field.Left;
            Top = field.Top;
            Height = field.Height;
            Width = field.Width;
            // The cast reinterprets the source's numeric anchoring value as AnchorStyles flags
            // without checking it.
            Anchor = (AnchorStyles)field.Anchoring;
            Font = new Font(field.FontDesc.GetFont());
            RightToLeft = field.RTL;
            ForceCapital = cscFieldDefWrappper.ForceCapital;
        }

        /// <summary>
        /// The only constructor that keeps the caller's style and the source's autocomplete
        /// settings; it also copies the automatic training flag from the wrapper.
        /// </summary>
        protected FieldDef(StandardFieldDef validationField, CscFieldDefWrappper cscFieldDefWrappper, FieldDefStyle fieldStyle)
        {
            FieldStyle = fieldStyle;
            Name = validationField.FieldName;
            DisplayName = cscFieldDefWrappper.DisplayName;
            IsFolder = cscFieldDefWrappper.IsFolder;
            IsDerived = cscFieldDefWrappper.IsDerived;
            TabIndex = validationField.TabIndex;
            ReadOnly = validationField.ReadOnly;
            AutoComplete = validationField.AutoComplete;
            AutoCompleteIgnoreCase = validationField.AutoCompleteIgnoreCase;
            ToolbarVisible = false;
            Left = validationField.Left;
            Top = validationField.Top;
            Height = validationField.Height;
            Width = validationField.Width;
            Anchor = (AnchorStyles)validationField.Anchoring;
            Font = new Font(validationField.FontDesc.GetFont());
            RightToLeft = validationField.RTL;
            ExecuteAutomaticTraining = cscFieldDefWrappper.ExecuteAutomaticTraining;
            ForceCapital = cscFieldDefWrappper.ForceCapital;
        }

        /// <summary>
        /// Caption comes from the plain definition, and layout, tab index and toolbar visibility
        /// come from the table; Font stays null, ForceCapital stays false and the style is always
        /// Table.
        /// </summary>
        protected FieldDef(TableFieldDef tableField, CascadeFieldDef cscFieldDef) 
        {
            FieldStyle = FieldDefStyle.Table;
            Name = tableField.FieldName;
            DisplayName = cscFieldDef.DisplayName;
            Left = tableField.Left;
            Top = tableField.Top;
            Height = tableField.Height;
            Width = tableField.Width;
            Anchor = (AnchorStyles)tableField.Anchoring;
            IsFolder = false;
            IsDerived = false;
            TabIndex = tableField.TabIndex;
            ReadOnly = false;
            AutoComplete = false;
            AutoCompleteIgnoreCase = false;
            ToolbarVisible = tableField.ToolbarVisible;
            RightToLeft = false;
        }

        /// <summary>
        /// Compares tab indexes only, so two fields with the same tab index compare as equal; tab 3
        /// against tab 5 gives a negative result, and tab 3 sorts first.
        /// </summary>
        public int CompareTo(FieldDef obj)
        {
            return TabIndex.CompareTo(obj.TabIndex);
        }
    }
}
