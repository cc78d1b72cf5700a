// Stand-in for the capture engine's project definition (Galtarix.Cascade.Project.CscProject): settings, classes, folder definitions, validation methods, dictionaries, databases and table models, loaded from a JSON project file (see stubs/Engine/FORMAT.md).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Newtonsoft.Json;
using X = Galtarix.Cascade.XDoc;

namespace Galtarix.Cascade.Project
{
    public partial interface ICscProject
    {
        CscDatabases Databases { get; }
    }

    public partial class CscProject : ICscProject
    {
        /// <summary>Full path of the project file.</summary>
        [JsonIgnore] public string FileName { get; private set; }
        public bool FolderingEnabled { get; set; }
        /// <summary>Number of folder validation instances (module steps with a folder layout).</summary>
        public int FolderValidationInstance { get; set; }
        public bool WebLoadedEventsOnClick { get; set; }
        public bool WebBasedValidationLayoutEnabled { get; set; }
        public bool DisplayClassComboInValidation { get; set; }
        public bool OLEnabled { get; set; }
        public bool OLGenericEnabled { get; set; }
        public bool OLSpecificEnabled { get; set; }
        public string ActiveLanguage { get; set; }
        /// <summary>True when colour page images are shown converted to grey.</summary>
        public bool ColorConversion { get; set; }
        public CscCorrectionSettings CorrectionSettings { get; set; } = new CscCorrectionSettings();
        public CscClasses BaseClasses { get; set; } = new CscClasses();
        public CscDictionaries Dictionaries { get; set; } = new CscDictionaries();
        public CscTableModels TableModels { get; set; } = new CscTableModels();
        public CscGlobalColumns GlobalColumns { get; set; } = new CscGlobalColumns();
        public CscDatabases Databases { get; set; } = new CscDatabases();
        /// <summary>Display-name templates of documents by class name ("": every class without its own).</summary>
        public Dictionary<string, string> DisplayTextTemplatesPerClass { get; set; } = new Dictionary<string, string>();
        /// <summary>Display-name templates of folders by level.</summary>
        public Dictionary<string, string> DisplayTextTemplatesPerFolder { get; set; } = new Dictionary<string, string>();
        [JsonIgnore] public CscValidationMethods ValidationMethods { get; } = new CscValidationMethods();
        [JsonProperty("StandardValidations")] internal List<CscStandardValidation> StandardValidations { get; set; } = new List<CscStandardValidation>();
        [JsonProperty("RegExpValidations")] internal List<CscRegExpValidation> RegExpValidations { get; set; } = new List<CscRegExpValidation>();
        [JsonProperty("FolderDefs")] internal List<CscFolderDef> FolderDefs { get; set; } = new List<CscFolderDef>();

#pragma warning disable CS0067 // the stand-in has no dictionary auto-update
        public event Action<string> DictionaryAutoUpdated;
#pragma warning restore CS0067
        public event Action<CscXFolder, CscBatchCloseMode> BatchClose;

        public static CscProject Load(string projectFile)
        {
            var project = CscJson.Read<CscProject>(projectFile);
            project.FileName = Path.GetFullPath(projectFile);
            var dir = Path.GetDirectoryName(project.FileName);
            project.ValidationMethods.AddRange(project.StandardValidations);
            project.ValidationMethods.AddRange(project.RegExpValidations);
            project.Dictionaries.ForEach(d => d.TextFilename = CscJson.Resolve(dir, d.TextFilename));
            project.Databases.ForEach(d => d.FileName = CscJson.Resolve(dir, d.FileName));
            project.FolderDefs.ForEach(f => f.Project = project);
            project.BaseClasses.ForEach(c => c.Link(project, null));
            return project;
        }

        public int GetMaxFolderLevel() => FolderDefs.Count == 0 ? 0 : FolderDefs.Max(f => f.Level);

        /// <summary>The folder definition of a level, or null.</summary>
        public CscFolderDef get_FolderByLevel(int level) => FolderDefs.Find(f => f.Level == level);

        /// <summary>Batch-level validation: the folder fields of the whole batch, bottom up.</summary>
        public void ValidateBatch(CscXFolder rootFolder) => ValidateFolderBottomUp((X.CscXFolder)rootFolder);

        /// <summary>Validates the folder fields of the folder's subtree, sub folders first.</summary>
        public void ValidateFolderBottomUp(X.CscXFolder folder)
        {
            foreach (var subFolder in folder.Folders)
            {
                ValidateFolderBottomUp(subFolder);
            }
            var folderDef = get_FolderByLevel(folder.Level);
            foreach (var field in folder.Fields)
            {
                folderDef?.Validate(field);
            }
        }

        public void ScriptFireBatchClose(CscXFolder folder, CscBatchCloseMode mode) => BatchClose?.Invoke(folder, mode);

        /// <summary>Any class of the class tree by name, or null.</summary>
        internal CscClass FindClass(string name) => FindClass(BaseClasses, name);

        private static CscClass FindClass(IEnumerable<CscClass> classes, string name) =>
            classes.Select(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase) ? c : FindClass(c.SubClasses, name))
                .FirstOrDefault(c => c != null);

        /// <summary>Checks a value against a validation method: the error text, or null when valid (or no method is named).</summary>
        internal string CheckText(string methodName, string text)
        {
            if (string.IsNullOrEmpty(methodName))
            {
                return null;
            }
            var method = ValidationMethods.FirstOrDefault(m => m.Name == methodName)
                ?? throw new ArgumentException($"Validation method '{methodName}' is not in the project.");
            return method.Check(text ?? string.Empty);
        }

        /// <summary>Sets Valid and ErrorDescription of a value from its method; a forced-valid value stays valid.</summary>
        internal void Check(X.CscXValue value, string methodName)
        {
            var error = value.ForcedValid ? null : CheckText(methodName, value.Text);
            value.SetValidity(error == null, error ?? string.Empty);
        }
    }

    public partial class CscCorrectionSettings
    {
        public bool ShowPreviousField { get; set; }
        public bool ShowNextField { get; set; }
        public bool ShowOCR { get; set; }
        public bool FullImagePreview { get; set; }
        public CscCorrectionLoadOrder LoadingOrder { get; set; }
    }

    /// <summary>One-based, as the project's class collections are.</summary>
    public partial class CscClasses : List<CscClass>
    {
        public CscClass get_ItemByIndex(int index) => this[index - 1];
    }

    public partial class CscFieldDefs : CscNamedList<CscFieldDef>
    {
    }

    public partial class CscFieldDef : ICscNamed
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool ShowInCorrection { get; set; }
        public bool AutomaticTraining { get; set; }
        public bool ForceCapital { get; set; }
        public CscCorrectionMode CorrectionMode { get; set; }
        public int CorrectionLimit { get; set; }
        /// <summary>Name of the validation method of the field (none: always valid).</summary>
        public string ValidationMethod { get; set; }
        /// <summary>For a table field: its table model, whose columns name the cell validation methods.</summary>
        public string TableModelName { get; set; }
    }

    public partial class CscFolderFieldDefs : CscNamedList<CscFolderFieldDef>
    {
    }

    public partial class CscFolderFieldDef : ICscNamed
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool Derived { get; set; }
        public bool ForceCapital { get; set; }
        public string ValidationMethod { get; set; }
    }

    public partial class CscFolderDef
    {
        [JsonIgnore] internal CscProject Project { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public CscFolderFieldDefs FolderFields { get; set; } = new CscFolderFieldDefs();
        public CscFolderVerificationPanel FolderVerificationPanel { get; set; }
        [JsonProperty("FolderValidationPanel")] internal CscFolderValidationPanel OwnValidationPanel { get; set; }

        /// <summary>The validation panel this level defines itself, or null.</summary>
        [JsonIgnore] public CscFolderValidationPanel LocalFolderValidationPanel => OwnValidationPanel;

        /// <summary>This level's panel, else the one of the level above.</summary>
        [JsonIgnore] public CscFolderValidationPanel FolderValidationPanel => OwnValidationPanel ?? Project.get_FolderByLevel(Level - 1)?.FolderValidationPanel;

        /// <summary>The panel is read from the project file with the definition, so it is always active.</summary>
        public void ActivateVerificationPanel()
        {
        }

        public void ForceFieldToBeValidWithDescription(CscXFolder folder, int fieldIndex, string description) =>
            ((X.CscXFolder)folder).Fields[fieldIndex].ForceValid(description);

        public void FieldConfirmed(CscXFolder folder, int fieldIndex) => Validate(((X.CscXFolder)folder).Fields[fieldIndex]);

        public void FieldVerified(CscXFolder folder, int fieldIndex) => ((X.CscXFolder)folder).Fields[fieldIndex].Verified = true;

        internal void Validate(X.CscXFolderField field)
        {
            Project.Check(field, FolderFields.FirstOrDefault(d => d.Name == field.Name)?.ValidationMethod);
            if (field.Valid)
            {
                field.ValidatedText = field.Text;
            }
        }

        /// <summary>True when every folder field the verification panel asks for (all of them without a panel) is verified.</summary>
        internal bool FieldsVerified(X.CscXFolder folder)
        {
            var needed = FolderVerificationPanel?.Fields.Where(f => f.VerificationMode != CscVerificationMode.cscVFYOnlyShown).Select(f => f.FieldName).ToList();
            return folder.Fields.Where(f => needed == null || needed.Contains(f.Name)).All(f => f.Verified);
        }
    }

    public partial interface ICscValidationMethod
    {
        string TypeName { get; }
        string Name { get; }
        bool IsSingleFieldMethod { get; }
    }

    public partial interface ICscStandardValidation
    {
        bool AllowEmptyField { get; }
    }

    public partial interface ICscRegExpValidation
    {
        bool AllowEmptyField { get; }
    }

    public partial class CscValidationMethods : CscList<CscValidationMethod>
    {
    }

    public abstract partial class CscValidationMethod : ICscValidationMethod
    {
        public abstract string TypeName { get; }
        public string Name { get; set; }
        public bool AllowEmptyField { get; set; }
        /// <summary>Both kinds of method check one field's text.</summary>
        public bool IsSingleFieldMethod => true;

        /// <summary>The error text for a value, or null when it is valid.</summary>
        internal abstract string Check(string text);
    }

    public partial class CscStandardValidation : CscValidationMethod, ICscStandardValidation
    {
        public override string TypeName => "StandardValidationMethod";
        public bool CheckMinLength { get; set; }
        public bool CheckMaxLength { get; set; }
        public bool CheckAllowedCharacters { get; set; }
        public bool CheckDisallowedCharacters { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public string AllowedCharacters { get; set; } = "";
        public string DisallowedCharacters { get; set; } = "";

        internal override string Check(string text)
        {
            if (text.Length == 0)
            {
                return AllowEmptyField ? null : "The field must not be empty.";
            }
            if (CheckMinLength && text.Length < MinLength)
            {
                return $"The field needs at least {MinLength} characters.";
            }
            if (CheckMaxLength && text.Length > MaxLength)
            {
                return $"The field allows at most {MaxLength} characters.";
            }
            var notAllowed = text.FirstOrDefault(c => CheckAllowedCharacters && AllowedCharacters.IndexOf(c) < 0
                || CheckDisallowedCharacters && DisallowedCharacters.IndexOf(c) >= 0);
            return notAllowed == default(char) ? null : $"The character '{notAllowed}' is not allowed.";
        }
    }

    public partial class CscRegExpValidation : CscValidationMethod, ICscRegExpValidation
    {
        public override string TypeName => "RegExpValidation";
        public string ErrorDescription { get; set; }
        public List<CscRegExp> RegularExpressions { get; set; } = new List<CscRegExp>();

        /// <summary>Valid when one of the enabled expressions matches the whole text (or none is enabled).</summary>
        internal override string Check(string text)
        {
            var enabled = RegularExpressions.Where(r => r.Enabled).ToList();
            var valid = text.Length == 0 ? AllowEmptyField : enabled.Count == 0 || enabled.Any(r => r.Matches(text));
            return valid ? null : ErrorDescription;
        }
    }

    public partial class CscRegExp
    {
        public bool Enabled { get; set; }
        public bool IgnoreCase { get; set; }
        public bool IgnoreBlanks { get; set; }
        /// <summary>Characters removed from the text before matching.</summary>
        public string IgnoreChars { get; set; } = "";
        public string RegularExpression { get; set; }

        internal bool Matches(string text)
        {
            var value = new string(text.Where(c => !(IgnoreBlanks && char.IsWhiteSpace(c)) && IgnoreChars.IndexOf(c) < 0).ToArray());
            return Regex.IsMatch(value, "^(?:" + RegularExpression + ")$", IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }
    }

    public partial interface ICscDictionary
    {
        string Name { get; }
        /// <summary>Full path of the dictionary's text file (one entry a line).</summary>
        string TextFilename { get; }
        bool HaveReplaceValues { get; }
        string DelimiterChars { get; }
    }

    public partial class CscDictionaries : CscNamedList<CscDictionary>
    {
    }

    public partial class CscDictionary : ICscDictionary, ICscNamed
    {
        public string Name { get; set; }
        public string TextFilename { get; set; }
        public bool HaveReplaceValues { get; set; }
        public string DelimiterChars { get; set; } = "";
    }

    public partial class CscTableModels : CscNamedList<CscTableModel>
    {
    }

    public partial class CscTableModel : ICscNamed
    {
        public string Name { get; set; }
        public List<CscTableModelColumn> ModelColumns { get; set; } = new List<CscTableModelColumn>();
    }

    public partial class CscTableModelColumn
    {
        public int GlobalColumnID { get; set; }
        public string DefaultValue { get; set; } = "";
        public bool Visible { get; set; }
        /// <summary>Validation method of the column's cells.</summary>
        public string ValidationMethod { get; set; }
    }

    public partial class CscGlobalColumns : List<CscGlobalColumn>
    {
        public CscGlobalColumn get_ItemByID(int id) => Find(c => c.ID == id);
    }

    public partial class CscGlobalColumn
    {
        public int ID { get; set; }
        public string DisplayName { get; set; }
    }

    public partial class CscDatabases : CscNamedList<CscDatabase>
    {
    }

    /// <summary>A lookup table: one table of a SQLite file.</summary>
    public partial class CscDatabase : ICscNamed
    {
        public string Name { get; set; }
        public CscDatabaseType DatabaseType { get; set; }
        /// <summary>Full path of the SQLite file.</summary>
        public string FileName { get; set; }
        public string TableName { get; set; }
        public List<CscDatabaseColumn> Columns { get; set; } = new List<CscDatabaseColumn>();
        public int FieldCount => Columns.Count;
        public CscSQLDataTable SQLTable => new CscSQLDataTable(this);
        public CscAssociativeSearch AssociativeSearch => new CscAssociativeSearch(this);
    }

    public partial class CscDatabaseColumn
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public CscSQLFieldType FieldType { get; set; }
        public bool Hidden { get; set; }
    }

    public partial class CscSQLDataTable
    {
        private readonly CscDatabase _database;

        internal CscSQLDataTable(CscDatabase database)
        {
            _database = database;
        }

        /// <summary>Number of columns of the table in the SQLite file (throws when the file cannot be opened).</summary>
        public int FieldCount()
        {
            using (var connection = new SqliteConnection($"Data Source={_database.FileName};FailIfMissing=True;Read Only=True"))
            using (var command = new SqliteCommand("SELECT COUNT(*) FROM pragma_table_info(@table)", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@table", _database.TableName);
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }
    }

    public partial class CscAssociativeSearch
    {
        private readonly CscDatabase _database;

        internal CscAssociativeSearch(CscDatabase database)
        {
            _database = database;
        }

        public int ColumnCount => _database.Columns.Count;
    }

    public partial class CscLocatorDefs : CscNamedList<CscLocatorDef>
    {
    }

    public partial class CscLocatorDef : ICscNamed
    {
        public string Name { get; set; }
        [JsonProperty("SubFields")] internal List<string> SubFields { get; set; } = new List<string>();
        public int SubFieldCount => SubFields.Count;

        public string get_SubFieldName(int index) => SubFields[index];
    }

    public partial class CscValidationRules : List<CscValidationRule>
    {
    }

    /// <summary>A validation rule of a class: a validation method applied to the fields it depends on.</summary>
    public partial class CscValidationRule
    {
        public string Name { get; set; }
        public bool Active { get; set; }
        public bool IsTableRule { get; set; }
        public bool SingleFieldRule { get; set; }
        public List<string> DependentFields { get; set; } = new List<string>();
        public int DependentFieldsCount => DependentFields.Count;
        public string ValidationMethod { get; set; }
    }
}
