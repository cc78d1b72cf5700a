/*
 * Builds the serializable description of one validation group from the project's validation-group
 * data: position, size, anchoring, text, behaviour, labels, mini viewers, buttons and field
 * definitions. The public constructors run a chain: the group-only constructor fills the shared
 * layout data, the middle one adds buttons, and the outer one loads fields from either the class's
 * field definitions or a folder definition and records which one it used. The static loaders turn
 * each project collection into a list, sorting fields and buttons by their own ordering. CompareTo
 * lets callers order groups by tab index.
 */
using Galtarix.Cascade.Extensions;
using Galtarix.Cascade.Project;
using Galtarix.Transformation.Shared.Drawing;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Galtarix.GALNEREL.DataLayer
{
    [DataContract]
    public class Group : IComponent, IComparable<Group>
    {
        [DataMember(Name = "isFolder")]
        private bool _isFolder;
        [DataMember(Name = "fieldDefs")]
        private List<FieldDef> _fields;
        [DataMember(Name = "id")]
        private string _groupId;
        [DataMember(Name = "text")]
        private string _text;
        [DataMember(Name = "tab")]
        private int _tabIndex;
        /// <summary>
        /// Set only through the behaviour mapping method, in the group-only constructor.
        /// </summary>
        [DataMember(Name = "behav")]
        private GroupBehaviour _behaviour;

        /// <summary>
        /// Collection property containing <see cref="Label"/>s inside this group. 
        /// </summary>
        [DataMember(Name = "labels")]
        public List<Label> Labels { get; private set; }

        /// <summary>
        /// Collection of <see cref="MiniViewer"/> belonging to this group.
        /// </summary>
        [DataMember(Name = "miniViewers")]
        public List<MiniViewer> MiniViewers { get; private set; }

        /// <summary>
        /// Collection of <see cref="Button"/> belonging to this group.
        /// </summary>
        [DataMember(Name = "buttons")]
        public List<Button> Buttons { get; private set; }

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
        /// Height of the group
        /// </summary>
        [DataMember(Name = "height")]
        public int Height { get; private set; }

        /// <summary>
        /// Width of the group
        /// </summary>
        [DataMember(Name = "width")]
        public int Width { get; private set; }

        /// <summary>
        /// Defines how group anchors/docks items contained within itself
        /// </summary>
        [DataMember(Name = "anchor")]
        public AnchorStyles Anchor { get; private set; }

        /// <summary>
        /// If false, items next to groups are not shifted when group collapses
        /// </summary>
        [DataMember(Name = "collapseShift")]
        public bool CollapseShift { get; set; }

        /// <summary>
        /// Fills everything except buttons and fields, which the chained constructors add
        /// afterwards; _isFolder starts false here and the folder constructor overwrites it.
        /// </summary>
        private Group(CscValidationGroup cscGroup)
        {
            _isFolder = false;
            // Name writes into _groupId, which is serialized under the key id.
            Name = cscGroup.Name;            
            Text = cscGroup.Text.DecodeText();
            TabIndex = cscGroup.TabIndex;
            Labels = LoadLabels(cscGroup.ValidationLabels, cscGroup.ValidationFieldLabels);
            MiniViewers = LoadMiniViewers(cscGroup.ValidationViewers);
            _behaviour = _mapCscGrpBehaviourToGalnerelGrpBehaviour(cscGroup.Behaviour);
            Left = cscGroup.Left;
            Top = cscGroup.Top;
            Width = cscGroup.Width;
            Height = cscGroup.Height;
            // Anchoring is cast numerically, so its value carries over unchanged into
            // AnchorStyles.
            Anchor = (AnchorStyles)cscGroup.Anchoring;
        }

        /// <summary>
        /// Buttons are loaded with the given class, which the folder constructor passes as null.
        /// </summary>
        private Group(Project project, CscClass cscClass, CscValidationGroup cscGroup)
            : this(cscGroup)
        {
            Buttons = LoadButtons(project.CscProject, cscClass, cscGroup.ValidationButtons);
        }
        public Group(Project project, CscValidationGroup cscGroup, CscClass cscClass) : this(project, cscClass, cscGroup)
        {
            _isFolder = false;
            // Field definitions are looked up in the class's fields by each validation field's
            // name.
            Fields = LoadFields(project, cscGroup.ValidationFields, cscClass.Fields);
        }
        /// <summary>
        /// The folder definition supplies folder fields, and _isFolder is set after the chained
        /// constructors run.
        /// </summary>
        public Group(Project project, CscValidationGroup cscGroup, CscFolderDef cscFolderDef) : this(project, null, cscGroup)
        {
            _isFolder = true;
            // Folder groups take their field definitions from the folder's fields instead of a
            // class.
            Fields = LoadFields(project, cscGroup.ValidationFields, cscFolderDef.FolderFields);
        }

        /// <summary>
        /// Does not load buttons
        /// </summary>
        public static List<FieldDef> LoadFields(Project project, CscValidationFields cscFields, CscFieldDefs cscFieldDefs)
        {
            List<FieldDef> list = new List<FieldDef>();
            // The count is read once into c, and items are fetched by index from 0 to c - 1.
            for (int i = 0, c = cscFields.Count; i < c; i++)
            {
                CscValidationField cscField = cscFields.get_ItemByIndex(i);
                // Wrapping both kinds of field definition in CscFieldDefWrappper lets both
                // LoadFields overloads hand the same type to CreateField.
                CscFieldDefWrappper wrapFieldDef = new CscFieldDefWrappper(
                        cscFieldDefs.get_ItemByName(cscField.FieldName));
                FieldDef fld = CreateField(project, cscField, wrapFieldDef);
                list.Add(fld);
            }
            // Sorting uses FieldDef's own comparison, so the returned order can differ from the
            // order of the validation fields.
            list.Sort();
            return list;
        }
        /// <summary>
        /// Does not load buttons
        /// </summary>
        public static List<FieldDef> LoadFields(Project project, CscValidationFields cscFields, CscFolderFieldDefs cscFieldDefs)
        {
            List<FieldDef> list = new List<FieldDef>();
            for (int i = 0, c = cscFields.Count; i < c; i++)
            {
                CscValidationField cscField = cscFields.get_ItemByIndex(i);
                CscFieldDefWrappper wrapFieldDef = new CscFieldDefWrappper(
                        cscFieldDefs.get_ItemByName(cscField.FieldName));
                FieldDef fld = CreateField(project, cscField, wrapFieldDef);
                list.Add(fld);
            }
            // Uses the same ordering as the class-field overload, so folder groups and form groups
            // list their fields the same way.
            list.Sort();
            return list;
        }

        private static FieldDef CreateField(Project project, CscValidationField cscField, CscFieldDefWrappper cscFieldDefWrappper)
        {
            FieldDef fldDef;
            // Check box and combo box styles get their own field types, and only the combo box
            // also receives the project; every other style becomes a standard field.
            switch (cscField.FieldStyle)
            {
                case CscValidationFieldStyle.CscValidationFieldStyleCheckBox:
                    fldDef = new FieldCheckBox(cscField, cscFieldDefWrappper);
                    break;
                case CscValidationFieldStyle.CscValidationFieldStyleComboBox:
                    fldDef = new FieldComboBox(project, cscField, cscFieldDefWrappper);
                    break;
                default:
                    fldDef = new FieldStandard(cscField, cscFieldDefWrappper);
                    break;
            }
            // Automatic training is only turned off here, never on; when the project allows it,
            // the flag keeps whatever value the field's constructor gave it.
            if(!project.CscProject.IsAutomaticExtractionTrainingEnabled())
            {
                fldDef.ExecuteAutomaticTraining = false;
            }

            return fldDef;
        }

        /// <summary>
        /// Loads labels from a group
        /// </summary>
        public static List<Label> LoadLabels(CscValidationLabels cscLabels, CscValidationFieldLabels fieldLabels)
        {
            List<Label> list = new List<Label>();
            // Plain labels are added before field-bound labels and the list is not sorted, so the
            // serialized order is the plain labels in collection order followed by the field
            // labels.
            for (int i = 0, c = cscLabels.Count; i < c; i++)
            {
                Label lbl = new Label(cscLabels.get_ItemByIndex(i));
                list.Add(lbl);
            }
            for (int i = 0, c = fieldLabels.Count; i < c; i++)
            {
                Label lbl = new Label(fieldLabels.get_ItemByIndex(i));
                list.Add(lbl);
            }
            return list;
        }

        /// <summary>
        /// Loads miniviewers from a group
        /// </summary>
        public static List<MiniViewer> LoadMiniViewers(CscValidationViewers cscViewers)
        {
            List<MiniViewer> list = new List<MiniViewer>();
            for (int i = 0, c = cscViewers.Count; i < c; i++)
            {
                MiniViewer mv = new MiniViewer(cscViewers.get_ItemByIndex(i));
                list.Add(mv);
            }
            return list;
        }

        /// <summary>
        /// Load buttons from a group
        /// </summary>
        public static List<Button> LoadButtons(CscProject cscProject, CscClass cscClass, CscValidationButtons cscButtons)
        {
            List<Button> list = new List<Button>();
            for (int i = 0, c = cscButtons.Count; i < c; i++)
            {
                CscValidationButton item = cscButtons.get_ItemByIndex(i);
                list.Add(new Button(cscProject, cscClass, item));
            }
            // Buttons are sorted by their own comparison before being stored, like fields.
            list.Sort();
            return list;
        }

        /// <summary>
        /// Always-closed and always-open map directly, open-if-required becomes OpenWhenFilled, and
        /// any other value falls back to OpenWhenInvalid.
        /// </summary>
        internal GroupBehaviour _mapCscGrpBehaviourToGalnerelGrpBehaviour(CscGroupBehaviour groupBehaviour)
        {
            switch (groupBehaviour)
            {
                case CscGroupBehaviour.CscGroupBehaviourAlwaysClosed:
                    return GroupBehaviour.AlwaysClosed;
                case CscGroupBehaviour.CscGroupBehaviourAlwaysOpen:
                    return GroupBehaviour.AlwaysOpen;
                case CscGroupBehaviour.CscGroupBehaviourOpenIfRequired:
                    return GroupBehaviour.OpenWhenFilled;
                default:
                    return GroupBehaviour.OpenWhenInvalid;
            }
        }

        /// <summary>
        /// Compare to another group by tab index
        /// </summary>
        public int CompareTo(Group obj)
        {
            // Orders groups by ascending tab index, so sorting groups with tab indexes 3, 1, 2
            // gives 1, 2, 3; equal tab indexes compare as 0.
            return TabIndex.CompareTo(obj.TabIndex);
        }

        /// <summary>
        /// True only for groups built from a folder definition.
        /// </summary>
        public bool IsFolder
        {
            get { return _isFolder; }
        }

        /// <summary>
        /// Collection of <see cref="FieldDef"/> belonging to this group
        /// </summary>
        public List<FieldDef> Fields { get { return _fields; } private set { _fields = value; } }

        /// <summary>
        /// Name of this component
        /// </summary>
        public string Name { get { return _groupId; } set { _groupId = value; } }

        /// <summary>
        /// Text of the component
        /// </summary>
        public string Text { get { return _text; } set { _text = value;} }

        /// <summary>
        /// Index of this component used by Tab key presses
        /// </summary>
        public int TabIndex { get { return _tabIndex; } set { _tabIndex = value; } }

    }
}
