/*
 * Builds the serializable layout data the web client uses, starting from a Csc project and the
 * active login module. The Project constructor reads the correction and online-learning settings,
 * builds one folder layout per folder level where the module allows it, wraps the standard and
 * regular-expression validation methods, then walks the class tree depth-first into DocClasses and
 * sorts them. A LayoutTab is built either from a verification form or correction fields, or from a
 * validation tab. For a validation tab it loads fields, labels, viewers, groups, tables and
 * buttons, initialises scripted combo items, and finally decides per group whether it may
 * collapse. ScriptBaseComponent carries the script-visible state of a control together with a
 * dirty flag.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Galtarix.Cascade.Project;
using Galtarix.GALNEREL.Backend;


namespace Galtarix.GALNEREL.DataLayer
{
	/// <summary>
	/// Tabs sort by TabIndex through CompareTo.
	/// </summary>
	[DataContract]
	public class LayoutTab : IComparable<LayoutTab>
	{
		[DataMember(Name = "fieldDefs")]
		private List<FieldDef> _fieldDefs;
		[DataMember(Name = "name")]
		private string _name;		
		[DataMember(Name = "tab")]
		private int _tabIndex;
		
		[DataMember(Name = "labels")]
		public List<Label> Labels { get; private set; }
		[DataMember(Name = "miniViewers")]
		public List<MiniViewer> MiniViewers { get; private set; }
		[DataMember(Name = "groups")]
		private List<Group> _groups = new List<Group>();
		[DataMember(Name = "buttons")]
		private List<Button> _buttons = new List<Button>();
		
		[DataMember(Name = "width")]
		public int Width { get; private set; }
		[DataMember(Name = "height")]
		public int Height { get; private set; }
		
		/// <summary>
		/// Groups and Buttons stay empty here because only the validation constructor fills them.
		/// Verification reads both verificationForm and cscClass, Correction reads only cscClass,
		/// and any other module gets empty field and label lists.
		/// </summary>
		public LayoutTab (LoginModule loginModule, CscClass cscClass, CscVerificationForm verificationForm)
		{
			Name = string.Empty;
			TabIndex = 0;
            MiniViewers = new List<MiniViewer>();
            Width = 0;
            Height = 0;
            switch (loginModule)
            {
                case LoginModule.Verification: 
                    FieldDefs = LoadVerificationFields(verificationForm.Fields, cscClass.Fields);
                    Labels = LoadVerificationLabels(verificationForm.Labels);
                    break;
                case LoginModule.Correction: 
                    FieldDefs = LoadCorrectionFields(cscClass.Fields);
                    Labels = new List<Label>();
                    break;
                default:
                    FieldDefs = new List<FieldDef>();
                    Labels = new List<Label>();
                    break;
            }			
		}

		/// <summary>
		/// The order matters. _fieldDefs must exist before _loadTables appends to it and re-sorts
		/// it. Groups must be loaded before scripted combos are initialised for their fields. The
		/// collapse-shift pass runs last because it needs every component in place.
		/// </summary>
		public LayoutTab(Project project, DocClass docClass, CscValidationTab cscTab)
		{
		    Width = cscTab.Width;
		    Height = cscTab.Height;
			
			_fieldDefs = Group.LoadFields(project, cscTab.ValidationFields, docClass.CscClass.Fields);
			Labels = Group.LoadLabels(cscTab.ValidationLabels, cscTab.ValidationFieldLabels);
			MiniViewers = Group.LoadMiniViewers(cscTab.ValidationViewers);

            _loadGroups(project, docClass.CscClass, cscTab);
            _loadTables(project, docClass.CscClass, cscTab);	
            _loadButtons(project, docClass.CscClass, cscTab.ValidationButtons);
			
			Name = Utils.DecodeText(cscTab.Text);
		    TabIndex = cscTab.IndexOnValidationForm;

			_initializeScriptedComboFieldDefs(docClass);
            
            CalculateGroupCollapseShift(Groups, Labels, FieldDefs, Buttons, MiniViewers);
		}

        /// <summary>
        /// Keeps form order, and an empty collection yields an empty list.
        /// </summary>
        public static List<Label> LoadVerificationLabels(CscVerificationLabels cscLabels)
        {
            List<Label> result = new List<Label>();
            for (int i = 0; i < cscLabels.Count; i++)
            {
                result.Add(new Label(cscLabels[i]));
            }
            return result;
        }

        /// <summary>
        /// Each verification field is paired with the class field definition of the same FieldName,
        /// which is looked up by name.
        /// </summary>
        public static List<FieldDef> LoadVerificationFields(CscVerificationFields cscFields, CscFieldDefs cscFieldDefs)
        {
            List<FieldDef> result = new List<FieldDef>();
            for (int i = 0; i < cscFields.Count; i++)
            {
                CscVerificationField cscField = cscFields[i];
                CscFieldDefWrappper cscFielDefField = new CscFieldDefWrappper(cscFieldDefs.get_ItemByName(cscField.FieldName));
                result.Add(new FieldDefVerification(cscField, cscFielDefField));
            }
            return result;
        }

        /// <summary>
        /// Does the same as the overload above, but resolves names against folder field
        /// definitions.
        /// </summary>
        public static List<FieldDef> LoadVerificationFields(CscVerificationFields cscFields, CscFolderFieldDefs cscFieldDefs)
        {
            List<FieldDef> result = new List<FieldDef>();
            for (int i = 0; i < cscFields.Count; i++)
            {
                CscVerificationField cscField = cscFields[i];
                CscFieldDefWrappper cscFielDefField = new CscFieldDefWrappper(cscFieldDefs.get_ItemByName(cscField.FieldName));
                result.Add(new FieldDefVerification(cscField, cscFielDefField));
            }
            return result;
        }

        /// <summary>
        /// Keeps only fields flagged ShowInCorrection, in class order. AddChildClasses drops a
        /// Correction class when this returns nothing.
        /// </summary>
        public static List<FieldDef> LoadCorrectionFields(CscFieldDefs cscFields)
        {
            List<FieldDef> result = new List<FieldDef>();
            for (int i = 0; i < cscFields.Count; i++)
            {
                CscFieldDef cscField = cscFields[i]; 
                if (cscField.ShowInCorrection)
                {
                    result.Add(new FieldDefCorrection(cscField));
                }
            }
            return result;
        }
		
		/// <summary>
		/// Table fields join the plain fields in one list, and the final Sort interleaves them by
		/// FieldDef's own ordering.
		/// </summary>
		private void _loadTables (Project project, CscClass cscClass, CscValidationTab cscTab)
		{
			for (int i = 0; i < cscTab.ValidationTables.Count; i++)
			{
				CscValidationTable cscTable = cscTab.ValidationTables.get_ItemByIndex(i);
				CscFieldDef cscFieldDef = cscClass.Fields.get_ItemByName(cscTable.FieldName);
				FieldDefs.Add(new FieldTable(project, cscTable, cscFieldDef));
			}
			FieldDefs.Sort();
		}

        private void _loadGroups(Project project, CscClass cscClass, CscValidationTab cscTab)
        {
            for (int i = 0; i < cscTab.ValidationGroups.Count; i++)
            {
                Group group = new Group(project, cscTab.ValidationGroups.get_ItemByIndex(i), cscClass);
                Groups.Add(group);
            }

            Groups.Sort();
        }

        /// <summary>
        /// Clears first, so the list holds only the buttons built by Group.LoadButtons.
        /// </summary>
        private void _loadButtons(Project project, CscClass cscClass, CscValidationButtons cscButtons)
        {
            Buttons.Clear();
            Buttons.AddRange(Group.LoadButtons(project.CscProject, cscClass, cscButtons));
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public int TabIndex
        {
            get
            {
                return _tabIndex;
            }
            set
            {
                _tabIndex = value;
            }
        }
		/// <summary>
		/// The validation constructor writes _fieldDefs directly, while the other constructor goes
		/// through this private setter.
		/// </summary>
		public List<FieldDef> FieldDefs
        {
			get
			{
				return _fieldDefs;
			}
			private set
			{
				_fieldDefs = value;
			}
        }

		/// <summary>
		/// Returns the live list, which _loadGroups fills in place, so callers share it.
		/// </summary>
		public List<Group> Groups
        {
			get
			{
				return _groups;
			}
        }
		public List<Button> Buttons
        {
			get
			{
				return _buttons;
			}
        }
		
		/// <summary>
		/// Covers tab-level fields, including the table fields added by _loadTables, and the fields
		/// inside every group.
		/// </summary>
		private void _initializeScriptedComboFieldDefs(DocClass docClass)
		{
			foreach (FieldDef field in FieldDefs)
            {
                ComboBoxLoader.InitializeDocComboItemsFromScript(field, docClass);
            }
			foreach (Group group in Groups)
            {
                foreach (FieldDef field in group.Fields)
                {
                    ComboBoxLoader.InitializeDocComboItemsFromScript(field, docClass);    
                }                      		
            }
		}

        /// <remarks>The implementation is different from canonical geometric definition, but corresponds to our current needs</remarks>
        private static bool IsInHorizontalPlane(IComponent comp1, IComponent comp2)
        {
            // Each component is treated as the vertical span [Top, Top+Height), and horizontal
            // positions play no part.
            int topComp1 = comp1.Top;
            int bottomComp1 = comp1.Top + comp1.Height;
                                    
            int topComp2 = comp2.Top;
            int bottomComp2 = comp2.Top + comp2.Height;

            // The spans must overlap strictly. With comp1 Top 10 and Height 20 the span is
            // [10,30). A comp2 at Top 30 gives 30<30, which is false, so touching edges do not
            // count. A comp2 at Top 25 with Height 10 gives 25<30 and 35>10, which is true.
            return topComp2 < bottomComp1 && bottomComp2 > topComp1;
        }

        /// <summary>
        /// A group gets CollapseShift true only when no label, tab-level field, button, mini viewer
        /// or other group shares its vertical band. Each check runs only while shift is still true,
        /// and the order of checks does not change the result. Fields held inside groups are not
        /// checked here.
        /// </summary>
        public static void CalculateGroupCollapseShift(List<Group> groups, List<Label> labels, List<FieldDef> fields, List<Button> buttons, List<MiniViewer> miniViewers)
        {			
			foreach (Group group in groups)
			{
				bool shift = true;
				foreach (Label label in labels)
				{
					if (IsInHorizontalPlane(group, label))
					{
						shift = false;
						break;
					}
				}
				if (shift)
				{
					foreach (FieldDef field in fields)
					{
						 if (IsInHorizontalPlane(group, field))
						{
							shift = false;
							break;
						}
					}
				}
				if (shift)
				{
					foreach (Button button in buttons)
					{
						 if (IsInHorizontalPlane(group, button))
						{
							shift = false;
							break;
						}
					}
				}
				if (shift)
				{
					foreach (MiniViewer miniViewer in miniViewers)
					{
						 if (IsInHorizontalPlane(group, miniViewer))
						{
							shift = false;
							break;
						}
					}
				}				
				if (shift)
				{
                    foreach (Group group2 in groups)
                    {
                        // The group itself is skipped by comparing names, because every group
                        // overlaps its own band.
                        if (!group.Name.Equals(group2.Name) && IsInHorizontalPlane(group, group2))
                        {
                            shift = false;
                            break;
                        }
                    }
				}
				group.CollapseShift = shift;
			}
		}
		
		public int CompareTo(LayoutTab obj)
        {
            return TabIndex.CompareTo(obj.TabIndex);
        }
	}

	[DataContract]
	public partial class Project
	{
		/// <summary>
		/// Filled by AddChildClasses and then sorted, so DocClasses is ordered by DocClass's own
		/// comparison.
		/// </summary>
		[DataMember(Name = "docClasses")]
		private List<DocClass> _docClasses = new List<DocClass>();
		[DataMember(Name = "validationMethods")]
		private List<ValidationMethod> _validationMethods = new List<ValidationMethod>();
		[DataMember(Name = "dictionaries")]
		private Dictionary<string, List<FieldComboBoxItem>> _dictionaries = new Dictionary<string, List<FieldComboBoxItem>>();
		[DataMember(Name = "folderLayouts")]
		private List<FolderLayout> _folderLayouts = new List<FolderLayout>();		
		[DataMember(Name = "displayClassCombo")]
		private bool _displayClassCombo;
		[DataMember(Name = "showPrevious")]
		private bool _showPreviousCorrectionField;
		[DataMember(Name = "showNext")]
		private bool _showNextCorrectionField;
		[DataMember(Name = "showOcr")]
		private bool _showOcr;
		[DataMember(Name = "fullImgPrev")]
		private bool _fullImagePreview;	
		[DataMember(Name = "correctionLoadOrder")]
		private CorrectionLoadingOrder _correctionLoadOrder;
		[DataMember(Name = "maxFolderLevel")]
		public int MaxFolderLevel { get; private set; }
		[DataMember(Name = "layoutEnabled")]
		public bool LayoutEnabled { get; private set; }
		/// <summary>
		/// This has no DataMember, so it is not serialized. It is the live source for dictionary
		/// refreshes and table-model lookups.
		/// </summary>
		public CscProject CscProject { get; private set; }
		public List<DocClass> DocClasses { get { return _docClasses; } }
		public List<ValidationMethod> ValidationMethods { get { return _validationMethods; } }
		public Dictionary<string, List<FieldComboBoxItem>> Dictionaries { get { return _dictionaries; } }
		public List<FolderLayout> FolderLayouts { get { return _folderLayouts; } }
		public CorrectionLoadingOrder CorrectionLoadOrder { get { return _correctionLoadOrder; } }
		
		[DataMember(Name = "genericOn")]
		private bool _genericOnlineLearningEnabled;
		[DataMember(Name = "specificOn")]
		private bool _specificOnlineLearningEnabled;
		public bool GenericOnlineLearningEnabled { get { return _genericOnlineLearningEnabled; } }
		public bool SpecificOnlineLearningEnabled { get { return _specificOnlineLearningEnabled; } }

		/// <summary>
		/// With a null project every member keeps its default and the constructor returns early.
		/// </summary>
		public Project (LoginModule loginModule, CscProject project)
		{
			CscProject = project;
			if (CscProject == null)
			{
				return;
			}
			
			MaxFolderLevel = CscProject.GetMaxFolderLevel();
			// The web layout only applies to the Validation module, whatever the project flag
			// says.
			LayoutEnabled = loginModule == LoginModule.Validation && CscProject.WebBasedValidationLayoutEnabled;
		}

	    /// <summary>
	    /// The base constructor runs first, so CscProject, MaxFolderLevel and LayoutEnabled are
	    /// already set.
	    /// </summary>
	    public Project(LoginModule loginModule, int moduleStep, CscProject project) : this(loginModule, project)
		{
			_showPreviousCorrectionField = project.CorrectionSettings.ShowPreviousField;
			_showNextCorrectionField = project.CorrectionSettings.ShowNextField;
			_showOcr = project.CorrectionSettings.ShowOCR;
			_fullImagePreview = project.CorrectionSettings.FullImagePreview;
			_correctionLoadOrder = MapCorrectionLoadOrder(project.CorrectionSettings.LoadingOrder);

            // When online learning is off, both specific flags are forced to false whatever the
            // project holds.
            if (project.OLEnabled)
			{
                _genericOnlineLearningEnabled = project.OLGenericEnabled;
                _specificOnlineLearningEnabled = project.OLSpecificEnabled;
            }
			else
			{
				_genericOnlineLearningEnabled = false;
				_specificOnlineLearningEnabled = false;
			}

			// Levels run from 0 to GetMaxFolderLevel inclusive, so a maximum of 2 gives three
			// layouts. In Validation the moduleStep test is the same for every level, so either
			// all levels get a layout or none do. Modules other than Validation and Verification
			// get none.
			if (project.FolderingEnabled)
			{
				int folderValidationInstance = project.FolderValidationInstance;
				int folderCount = project.GetMaxFolderLevel() + 1;
				for (int folderLevel = 0; folderLevel < folderCount; folderLevel++)
				{
					CscFolderDef cscFolder = project.get_FolderByLevel(folderLevel);
					FolderLayout layout =null;
					switch(loginModule)
					{
						case(LoginModule.Validation):
							// In Validation every level gets a layout once moduleStep reaches the
							// folder validation instance, as Folder loads its fields then, and
							// each receives the layout built just before it.
							if (moduleStep >= folderValidationInstance)
							{
							    FolderLayout previousFolderLayout = null;
							    if (_folderLayouts.Count > 0)
							    {
							        previousFolderLayout = _folderLayouts[_folderLayouts.Count - 1];
							    }
								layout = new FolderLayout(LoginModule.Validation, this, cscFolder, previousFolderLayout);
							}
							break;
						case(LoginModule.Verification):
							layout = new FolderLayout(LoginModule.Verification, cscFolder.FolderVerificationPanel, cscFolder, project);
							break;
					}
					if(layout != null)
					{
						_folderLayouts.Add(layout);
					}
				}
			}

            // Methods whose TypeName matches neither known type are ignored, and the rest keep
            // project order.
            int cnt = CscProject.ValidationMethods.Count;
            for (int i = 0; i < cnt; i++)
            {
                ICscValidationMethod method = CscProject.ValidationMethods.get_ItemByIndex(i);
                if (method.TypeName.Equals("StandardValidationMethod"))
                {
                    ValidationMethodStandard stdValMethod =
                        new ValidationMethodStandard(method as CscStandardValidation);
                    _validationMethods.Add(stdValMethod);
                }
                if (method.TypeName.Equals("RegExpValidation"))
                {
                    ValidationMethodRegularExp regValMethod =
                        new ValidationMethodRegularExp(method as CscRegExpValidation);
                    _validationMethods.Add(regValMethod);
                }
            }

		    AddChildClasses(loginModule, moduleStep, project.BaseClasses);
			
		    _docClasses.Sort();

            // The class combo is always shown outside Validation; inside it, the project setting
            // decides.
            _displayClassCombo = loginModule != LoginModule.Validation || project.DisplayClassComboInValidation;
		}

        /// <summary>
        /// Only dictionaries already cached are refreshed; unknown names are ignored. The whole
        /// item list is replaced with a freshly parsed one.
        /// </summary>
        private void CscProject_DictionaryAutoUpdated(string dictionaryName)
        {
            if (Dictionaries.ContainsKey(dictionaryName))
            {
                List<FieldComboBoxItem> fieldComboBoxItems =
                    ComboBoxSettings.ParseDictionary(CscProject.Dictionaries.get_ItemByName(dictionaryName));
                Dictionaries[dictionaryName] = fieldComboBoxItems;
            }
        }

		/// <summary>
		/// The classes collection is indexed from 1 to Count inclusive. Each class is appended
		/// before its subclasses are visited, so a child's parent is normally found by name. In
		/// Correction, a parent skipped for having no correction fields leaves parentDocClass null.
		/// The recursion is depth-first pre-order.
		/// </summary>
		private void AddChildClasses (LoginModule loginModule, int moduleStep, CscClasses cscClasses)
		{
			int classesCount = cscClasses.Count;
		    for (int index = 1; index <= classesCount; index++)
			{
				DocClass parentDocClass = null;
				CscClass cscClass = cscClasses.get_ItemByIndex(index);
				if (cscClass.ParentClass !=  null)
				{
					parentDocClass = this.GetClassByNameWithoutException(cscClass.ParentClass.Name);
				}			
				DocClass docClass = new DocClass(loginModule, moduleStep, this, cscClass, parentDocClass);
				switch (loginModule)
				{
					case(LoginModule.Validation):
					case(LoginModule.Verification):
						_docClasses.Add(docClass);
						break;
					case(LoginModule.Correction):
						// Correction keeps a class only when its first layout tab has at least one
						// field.
						if (docClass.Layout.LayoutTabs[0].FieldDefs.Count > 0)
                        {
							_docClasses.Add(docClass);
						}
						break;
				}
				AddChildClasses(loginModule, moduleStep, cscClass.SubClasses);
			}
		}
		
		/// <summary>
		/// Does a linear search, case-insensitive in the current culture, and returns the first
		/// match. If nothing matches it throws DataException 441.
		/// </summary>
		public DocClass GetClassByName(string className)
		{
			foreach (DocClass docClass in DocClasses)
			{
				if(docClass.Name.Equals(className, System.StringComparison.CurrentCultureIgnoreCase))
				{
					return docClass;
				}
			}
			
			throw new Common.DataException(441, string.Format(Properties.Resources.Error_Message_DocClassNotFound, className));
		}
		
		/// <summary>
		/// Turns any exception from the lookup into null.
		/// </summary>
		public DocClass GetClassByNameWithoutException(string className)
		{
			try
			{
				return GetClassByName(className);
			}
			catch (System.Exception)
			{
				return null;
			}
		}
		
		/// <summary>
		/// Any failure of the lookup is reported as DataException 442.
		/// </summary>
		public CscTableModel GetTableModelByName(string tableModelName)
		{
			try
			{
                return CscProject.TableModels.get_ItemByName(tableModelName);
			}
			catch (System.Exception)
			{	
				throw new Common.DataException(442, string.Format(Properties.Resources.Error_Message_TableModelNotFound, tableModelName));
			}
		}
		
		/// <summary>
		/// With no folder layouts, level 0 returns null but level 1 throws. With three layouts,
		/// levels 0 to 2 return entries, -1 throws, and 3 throws.
		/// </summary>
		public FolderLayout GetFolderLayoutByLevel (int level)
		{
			if(level >= 0 && level < FolderLayouts.Count)
			{
				return FolderLayouts[level];
			}
			else if(level == 0)
			{
				return null;
			}
			else
			{
				throw new System.ApplicationException(string.Format(Properties.Resources.Error_Message_FolderLayoutNotFound, level));
			}
		}

		/// <summary>
		/// Values not listed here fall back to Unordered.
		/// </summary>
		public static CorrectionLoadingOrder MapCorrectionLoadOrder (CscCorrectionLoadOrder loadOrder)
		{
			switch (loadOrder)
			{
				case (CscCorrectionLoadOrder.cscCorrectionLoadOrderDocument):
					return CorrectionLoadingOrder.Document;
				case (CscCorrectionLoadOrder.cscCorrectionLoadOrderField):
					return CorrectionLoadingOrder.Field;
				case (CscCorrectionLoadOrder.cscCorrectionLoadOrderUnordered):
				default:
					return CorrectionLoadingOrder.Unordered;
			}
		}
	}

	[DataContract]
	public class ProjectDataContainer
	{
	    [DataContract]
	    public class ManualClsResultClass
	    {
	        [DataMember(Name = "id")]
	        public int ClassId { get; set; }

	        [DataMember(Name = "name")]
	        public string ClassName { get; set; }
	    }

        /// <summary>
        /// ManualClsResultList stays null until InitializeDocClassList runs.
        /// </summary>
        public ProjectDataContainer()
		{
		    ManualClsResultList = null;
		}

	    [DataMember(Name = "manualclsresultlist")]
	    public List<ManualClsResultClass> ManualClsResultList { get; set; }

        /// <summary>
        /// Each call replaces the list and keeps only classes with Show set, in input order.
        /// </summary>
        public void InitializeDocClassList(List<DocClass> docClasses)
		{
		    ManualClsResultList = new List<ManualClsResultClass>();

            foreach (var docClass in docClasses)
            {
                if (docClass.Show)
                    ManualClsResultList.Add(new ManualClsResultClass() {ClassId = docClass.Id, ClassName = docClass.Name});
            }
		}
	}

    [DataContract]
    public class RegularExp
    {
        [DataMember(Name = "icase")]
        public bool IgnoreCase
        {
            get;
            private set;
        }

        [DataMember(Name = "blanks")]
        public bool IgnoreBlanks
        {
            get;
            private set;
        }

        [DataMember(Name = "chars")]
        public string IgnoreChars
        {
            get;
            private set;
        }

        [DataMember(Name = "regexp")]
        public string RegularExpression
        {
            get;
            private set;
        }

        /// <summary>
        /// Copies the four matching options from the Csc regular expression.
        /// </summary>
        public RegularExp(CscRegExp regExp)
        {
            IgnoreCase = regExp.IgnoreCase;
            IgnoreBlanks = regExp.IgnoreBlanks;
            IgnoreChars = regExp.IgnoreChars;
            RegularExpression = regExp.RegularExpression;
        }
    }

	/// <summary>
	/// The KnownType entries let the DataContract serializer write and read these subclasses where
	/// the base type is declared.
	/// </summary>
	[DataContract]
    [KnownType(typeof(ScriptDocumentViewer))]
    [KnownType(typeof(ScriptTab))]
    [KnownType(typeof(ScriptGroup))]
    [KnownType(typeof(ScriptLabel))]
    [KnownType(typeof(ScriptField))]
    [KnownType(typeof(ScriptTable))]
    [KnownType(typeof(ScriptMiniViewer))]
	[KnownType(typeof(ScriptButton))]
	public class ScriptBaseComponent
	{	
		[DataMember(Name = "name")]
		public string Name { get; private set; }

        [DataMember(Name = "text")]
		private string _text;
		/// <summary>
		/// The constructor goes through this setter, so the stored text is always decoded.
		/// Deserialization fills _text directly and does not decode again.
		/// </summary>
		public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = Utils.DecodeText(value);
            }
        }

		[DataMember(Name = "enabled")]
		public bool Enabled { get; set; }

		[DataMember(Name = "visible")]
		public bool Visible { get; set; }

		/// <summary>
		/// This is not a DataMember, so it is not serialized. SetDirty raises it and ResetDirty
		/// clears it, and subclasses may override ResetDirty.
		/// </summary>
		public bool Dirty { get; private set; }
		
		public ScriptBaseComponent (string name, string text)
		{			
			Name = name;
			Text = text;
			
			Visible = true;
			Enabled = true;
		    Dirty = false;
		}
		
		public void SetDirty ()
		{
			Dirty = true;
		}
		
		public virtual void ResetDirty ()
		{
			Dirty = false;
		}
		
		/// <summary>
		/// Produces a shallow copy. Field values, including Dirty, are copied, and referenced
		/// objects are shared.
		/// </summary>
		public ScriptBaseComponent Clone()
		{
			return MemberwiseClone() as ScriptBaseComponent;
		}		
	}
}
