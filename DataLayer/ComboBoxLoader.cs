/*
 * Builds combo box items from script callbacks for document combo fields, combo columns inside
 * table fields, and folder combo fields. The two Get methods run the before-drop-down script
 * against a specific document or folder and return freshly parsed items, leaving the definition
 * untouched. The two Initialize methods run the initialize script and replace the definition's
 * Words list in place. Every path parses the script's returned string through
 * ComboBoxSettings.ParseScriptedList, using the definition's own delimiter and key settings. A
 * field that is not script-filled yields an empty list from the Get methods and leaves Words
 * unchanged in the Initialize methods.
 */
namespace Galtarix.GALNEREL.DataLayer
{
    using System.Collections.Generic;
    using Galtarix.GALNEREL.Services;
    using Galtarix.Cascade.Project;

    /// <summary>
    /// Class for loading the items of scripted combo boxes
    /// </summary>
    public class ComboBoxLoader
    {
        /// <summary>
        /// Get the combo items for script fill type
        /// </summary>
        /// <param name="comboFieldName">combo field name</param>
        /// <param name="rowIndex">row index</param>
        /// <param name="colIndex">column index</param>
        /// <param name="docClass">doc class</param>
        /// <param name="doc">document object</param>
        /// <returns>combo items from the script</returns>
        public static List<FieldComboBoxItem> GetDocComboItemsFromScript(string comboFieldName, int rowIndex, int colIndex, DocClass docClass, Document doc)
        {
            var comboItems = new List<FieldComboBoxItem>();
            var fieldDef = docClass.Layout.FindFieldDefByname(comboFieldName);

            // Only Combobox and Table field styles are handled; any other style returns the empty
            // list created above.
            if (fieldDef.FieldStyle == FieldDefStyle.Combobox)
            {
                var comboBoxDef = fieldDef as FieldComboBox;
                if (comboBoxDef != null && comboBoxDef.ComboBoxFillStyle == ComboBoxFillStyleEnum.Script)
                {
                    comboItems = ComboBoxSettings.ParseScriptedList(docClass.FireScriptBeforeComboBoxDropDown(comboFieldName, doc.XDoc), comboBoxDef);
                }
            }
            else if (fieldDef.FieldStyle == FieldDefStyle.Table)
            {
                var tableDef = fieldDef as FieldTable;
                if (tableDef != null)
                {
                    // colIndex picks the column definition; the cast gives null for a column that
                    // is not a combo column, so such a column returns the empty list.
                    var gridColumnDefinition = tableDef.ColumnDefs[colIndex] as GridColumnComboBoxDef;
                    if (gridColumnDefinition != null && gridColumnDefinition.ComboBoxFillStyle == ComboBoxFillStyleEnum.Script)
                    {
                        // The row and column indexes go to the script so it can return items for
                        // one cell, while the column definition, not the table, supplies the
                        // delimiter and key settings for parsing.
                        comboItems = ComboBoxSettings.ParseScriptedList(docClass.FireScriptBeforeTableComboBoxDropDown(comboFieldName, rowIndex, colIndex, doc.XDoc), gridColumnDefinition);
                    }
                }
            }

            return comboItems;
        }

        /// <summary>
        /// gets the combo items for folder
        /// </summary>
        /// <param name="comboFieldName">combo field name</param>
        /// <param name="folderLayout">folder layout</param>
        /// <param name="folder">folder object</param>
        /// <returns>combo field items</returns>
        public static List<FieldComboBoxItem> GetFolderComboItemsFromScript(string comboFieldName, FolderLayout folderLayout, Folder folder)
        {
            var comboItems = new List<FieldComboBoxItem>();
            // The cast yields null for a field that is not a combo box, which falls through to the
            // empty list.
            var fieldDef = folderLayout.FindFieldDefByName(comboFieldName) as FieldComboBox;

            if (fieldDef != null && fieldDef.ComboBoxFillStyle == ComboBoxFillStyleEnum.Script)
            {
                comboItems = ComboBoxSettings.ParseScriptedList(folderLayout.FireScriptBeforeComboBoxDropDown(comboFieldName, (CscXFolder)folder.XFolder), fieldDef);
            }

            return comboItems;
        }

        /// <summary>
        /// initialize combo items from script
        /// </summary>
        /// <param name="comboBoxFieldDef">combo box field</param>
        /// <param name="folderLayout">folder layout</param>
        public static void InitializeFolderComboItemsFromScript(FieldComboBox comboBoxFieldDef, FolderLayout folderLayout)
        {
            if (comboBoxFieldDef != null && comboBoxFieldDef.ComboBoxFillStyle == ComboBoxFillStyleEnum.Script)
            {
                var data = folderLayout.FireScriptInitializeComboBox(comboBoxFieldDef.Name);
                // Words is cleared before the new items are added, so running initialization twice
                // replaces the list rather than doubling it.
                comboBoxFieldDef.Words.Clear();
                comboBoxFieldDef.Words.AddRange(ComboBoxSettings.ParseScriptedList(data, comboBoxFieldDef));
            }
        }

        /// <summary>
        /// initialize combo items from script
        /// </summary>
        /// <param name="fieldDef">field def</param>
        /// <param name="docClass">doc class</param>
        public static void InitializeDocComboItemsFromScript(FieldDef fieldDef, DocClass docClass)
        {
            var comboBoxFieldDef = fieldDef as FieldComboBox;
            var tableFieldDef = fieldDef as FieldTable;
            // A plain combo definition is checked first; the table branch runs only when the
            // definition is a table.
            if (comboBoxFieldDef != null && comboBoxFieldDef.ComboBoxFillStyle == ComboBoxFillStyleEnum.Script)
            {
                var data = docClass.FireScriptInitializeComboBox(comboBoxFieldDef.Name);
                comboBoxFieldDef.Words.Clear();
                comboBoxFieldDef.Words.AddRange(ComboBoxSettings.ParseScriptedList(data, comboBoxFieldDef));
            }
            else if (tableFieldDef != null)
            {
                foreach (var columnDef in tableFieldDef.ColumnDefs)
                {
                    // Only combo-styled columns that are script-filled are refreshed; other
                    // columns keep their existing Words.
                    if (columnDef.ColumnStyle == GridColumnStyle.Combobox)
                    {
                        var comboColumnDef = columnDef as GridColumnComboBoxDef;
                        if (comboColumnDef != null && comboColumnDef.ComboBoxFillStyle == ComboBoxFillStyleEnum.Script)
                        {
                            // The script is addressed by the column's Index property, not by its
                            // position in the loop.
                            var data = docClass.FireScriptInitializeTableComboBox(tableFieldDef.Name, comboColumnDef.Index);
                            comboColumnDef.Words.Clear();
                            comboColumnDef.Words.AddRange(ComboBoxSettings.ParseScriptedList(data, comboColumnDef));
                        }
                    }
                }
            }
        }
    }
}
