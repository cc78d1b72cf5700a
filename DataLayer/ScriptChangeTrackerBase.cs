/*
 * Gives scripts a get/set interface over the on-screen state of a validation or verification
 * layout, which is held in a ScriptLayout. Each getter finds a component by tab index or name
 * through Layout's Find methods and copies one property into a ref parameter. Each setter changes
 * one property and then calls SetDirty on that same component. Methods named FromClient store
 * state sent back by the client without calling SetDirty. Table row and cell counts are read from
 * the batch document found by Id rather than from the layout, and derived trackers replace Layout
 * and set Id, ClassName and FolderClassName when the current document changes.
 */
using System.Collections.Generic;

namespace Galtarix.GALNEREL.DataLayer
{
    public class ScriptChangeTrackerBase
    {
        /// <summary>
        /// Batch supplying the documents that the table row methods look up by Id.
        /// </summary>
        protected Batch Batch { get; }

        /// <summary>
        /// Key passed to Batch.FindDocument by the table row methods; the derived trackers set it
        /// to the current document or folder id and compare it to detect a switch.
        /// </summary>
        protected string Id { get; set; }

        /// <summary>
        /// Name of the document class whose form built the current Layout; the form tracker
        /// compares it to decide whether Layout can be kept, and scripts read it through
        /// ScriptFormGetClassName.
        /// </summary>
        internal string ClassName { get; set; }

        /// <summary>
        /// Name of the folder layout that built the current Layout; the folder tracker compares it
        /// the same way, and scripts read it through ScriptPanelGetFolderClassName.
        /// </summary>
        internal string FolderClassName { get; set; }

        /// <summary>
        /// Replaced as a whole by the derived trackers when the class or folder layout changes, so
        /// a component fetched from it belongs to the layout that was current at that time.
        /// </summary>
        protected internal ScriptLayout Layout { get; set; }

        /// <summary>
        /// Strings start empty rather than null because TrackChanges calls Equals on them directly,
        /// which would throw on null; Layout starts as a parameterless ScriptLayout until a derived
        /// tracker builds one from a form or panel.
        /// </summary>
        public ScriptChangeTrackerBase(Batch batch)
        {
            Batch = batch;
            Id = string.Empty;
            ClassName = string.Empty;
            FolderClassName = string.Empty;
            Layout = new ScriptLayout();
        }

        /// <summary>
        /// Delegates to Layout, so the result reflects whichever layout is current at the time of
        /// the call.
        /// </summary>
        public List<ScriptBaseComponent> GetModifiedComponents()
        {
            return Layout.GetModifiedComponents();
        }

        /// <summary>
        /// The derived trackers call this when the same layout is reused for a different document
        /// or folder, so viewer and table state from the previous one does not carry over.
        /// </summary>
        public void ResetScriptComponents()
        {
            Layout.ResetDocViewer();
            Layout.ResetTables();
        }

        /// <summary>
        /// Passes true so the viewer flags a TabIndex change; ScriptTabActivateFromClient below
        /// only stores the index and flags nothing.
        /// </summary>
        public void ScriptTabActivate(int index)
        {
            Layout.DocViewer.SetActiveTab(index, true);
        }

        public void ScriptTabActivateFromClient(int index)
        {
            Layout.DocViewer.SetActiveTab(index);
        }

        /// <summary>
        /// Compares against the viewer's TabIndex instead of looking the tab up, so any index
        /// simply yields false unless it equals TabIndex.
        /// </summary>
        public void ScriptTabGetActive(int index, ref bool active)
        {
            active = index == Layout.DocViewer.TabIndex;
        }

        /// <summary>
        /// Like every tab getter and setter here, resolves the tab through Layout.FindTab and
        /// writes the property into the ref argument.
        /// </summary>
        public void ScriptTabGetEnabled(int index, ref bool enabled)
        {
            var tab = Layout.FindTab(index);
            enabled = tab.Enabled;
        }

        public void ScriptTabGetText(int index, ref string text)
        {
            var tab = Layout.FindTab(index);
            text = tab.Text;
        }

        public void ScriptTabGetVisible(int index, ref bool visible)
        {
            var tab = Layout.FindTab(index);
            visible = tab.Visible;
        }

        /// <summary>
        /// Setters follow one pattern: change the property, then call SetDirty on the same
        /// component; without SetDirty the change would be stored but not flagged.
        /// </summary>
        public void ScriptTabSetEnabled(int index, bool enabled)
        {
            var tab = Layout.FindTab(index);
            tab.Enabled = enabled;
            tab.SetDirty();
        }

        public void ScriptTabSetText(int index, string text)
        {
            var tab = Layout.FindTab(index);
            tab.Text = text;
            tab.SetDirty();
        }

        public void ScriptTabSetVisible(int index, bool visible)
        {
            var tab = Layout.FindTab(index);
            tab.Visible = visible;
            tab.SetDirty();
        }

        /// <summary>
        /// Group methods look the group up by name through Layout.FindGroup.
        /// </summary>
        public void ScriptGroupGetEnabled(string name, ref bool enabled)
        {
            var group = Layout.FindGroup(name);
            enabled = group.Enabled;
        }

        public void ScriptGroupGetExpanded(string name, ref bool expanded)
        {
            var group = Layout.FindGroup(name);
            expanded = group.IsExpanded;
        }

        public void ScriptGroupGetText(string name, ref string text)
        {
            var group = Layout.FindGroup(name);
            text = group.Text;
        }

        public void ScriptGroupGetVisible(string name, ref bool visible)
        {
            var group = Layout.FindGroup(name);
            visible = group.Visible;
        }

        public void ScriptGroupSetEnabled(string name, bool bEnabled)
        {
            var group = Layout.FindGroup(name);
            group.Enabled = bEnabled;
            group.SetDirty();
        }

        /// <summary>
        /// Calls SetDirty only when the state actually changes, so expanding a group that is
        /// already expanded flags nothing; ScriptGroupCollapse mirrors this.
        /// </summary>
        public void ScriptGroupExpand(string name)
        {
            var group = Layout.FindGroup(name);
            if (!group.IsExpanded)
            {
                group.IsExpanded = true;
                group.SetDirty();
            }
        }

        public void ScriptGroupCollapse(string name)
        {
            var group = Layout.FindGroup(name);
            if (group.IsExpanded)
            {
                group.IsExpanded = false;
                group.SetDirty();
            }
        }

        public void ScriptGroupSetText(string name, string text)
        {
            var group = Layout.FindGroup(name);
            group.Text = text;
            group.SetDirty();
        }

        public void ScriptGroupSetVisible(string name, bool visible)
        {
            var group = Layout.FindGroup(name);
            group.Visible = visible;
            group.SetDirty();
        }

        /// <summary>
        /// Records the expand state sent by the client without SetDirty, so scripts read it back
        /// but it is not flagged as a script change.
        /// </summary>
        public void ScriptGroupUpdateStateFromClient(string name, bool isExpanded)
        {
            var group = Layout.FindGroup(name);
            group.IsExpanded = isExpanded;
        }

        /// <summary>
        /// Passes false to FindLabel, unlike the ScriptFieldLabel methods below, which pass true
        /// and look the label up by field name.
        /// </summary>
        public void ScriptLabelGetEnabled(string name, ref bool enabled)
        {
            var label = Layout.FindLabel(name, false);
            enabled = label.Enabled;
        }

        public void ScriptLabelGetText(string name, ref string text)
        {
            var label = Layout.FindLabel(name, false);
            text = label.Text;
        }

        public void ScriptLabelGetVisible(string name, ref bool visible)
        {
            var label = Layout.FindLabel(name, false);
            visible = label.Visible;
        }

        public void ScriptLabelSetEnabled(string name, bool enabled)
        {
            var label = Layout.FindLabel(name, false);
            label.Enabled = enabled;
            label.SetDirty();
        }

        public void ScriptLabelSetText(string name, string text)
        {
            var label = Layout.FindLabel(name, false);
            label.Text = text;
            label.SetDirty();
        }

        public void ScriptLabelSetVisible(string name, bool visible)
        {
            var label = Layout.FindLabel(name, false);
            label.Visible = visible;
            label.SetDirty();
        }

        /// <summary>
        /// Stores the colour as an HTML string, for example r 255, g 0, b 0 becomes "#FF0000";
        /// Color.FromArgb throws ArgumentException when any component is outside 0 to 255.
        /// </summary>
        public void ScriptLabelSetForeColor(string name, int r, int g, int b)
        {
            var label = Layout.FindLabel(name, false);
            label.ForeColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(r, g, b));
            label.SetDirty();
        }

        /// <summary>
        /// An empty ForeColor is the same value the ScriptLabel constructor starts with.
        /// </summary>
        public void ScriptLabelResetForeColor(string name)
        {
            var label = Layout.FindLabel(name, false);
            label.ForeColor = string.Empty;
            label.SetDirty();
        }

        /// <summary>
        /// Field label methods pass true to FindLabel and take the field name rather than a label
        /// name.
        /// </summary>
        public void ScriptFieldLabelGetEnabled(string fieldName, ref bool enabled)
        {
            var label = Layout.FindLabel(fieldName, true);
            enabled = label.Enabled;
        }

        public void ScriptFieldLabelGetText(string fieldName, ref string text)
        {
            var label = Layout.FindLabel(fieldName, true);
            text = label.Text;
        }

        public void ScriptFieldLabelGetVisible(string fieldName, ref bool visible)
        {
            var label = Layout.FindLabel(fieldName, true);
            visible = label.Visible;
        }

        public void ScriptFieldLabelSetEnabled(string fieldName, bool enabled)
        {
            var label = Layout.FindLabel(fieldName, true);
            label.Enabled = enabled;
            label.SetDirty();
        }

        public void ScriptFieldLabelSetText(string fieldName, string labelText)
        {
            var label = Layout.FindLabel(fieldName, true);
            label.Text = labelText;
            label.SetDirty();
        }

        public void ScriptFieldLabelSetVisible(string fieldName, bool visible)
        {
            var label = Layout.FindLabel(fieldName, true);
            label.Visible = visible;
            label.SetDirty();
        }

        /// <summary>
        /// Same conversion as ScriptLabelSetForeColor, applied to the label found by field name.
        /// </summary>
        public void ScriptFieldLabelSetForeColor(string fieldName, int r, int g, int b)
        {
            var label = Layout.FindLabel(fieldName, true);
            label.ForeColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(r, g, b));
            label.SetDirty();
        }

        public void ScriptFieldLabelResetForeColor(string fieldName)
        {
            var label = Layout.FindLabel(fieldName, true);
            label.ForeColor = string.Empty;
            label.SetDirty();
        }

        /// <summary>
        /// Field methods resolve the component through Layout.FindField by field name.
        /// </summary>
        public void ScriptFieldGetEnabled(string fieldName, ref bool enabled)
        {
            var field = Layout.FindField(fieldName);
            enabled = field.Enabled;
        }

        public void ScriptFieldGetVisible(string fieldName, ref bool visible)
        {
            var field = Layout.FindField(fieldName);
            visible = field.Visible;
        }

        public void ScriptFieldSetEnabled(string fieldName, bool enabled)
        {
            var field = Layout.FindField(fieldName);
            field.Enabled = enabled;
            field.SetDirty();
        }

        public void ScriptFieldSetVisible(string fieldName, bool visible)
        {
            var field = Layout.FindField(fieldName);
            field.Visible = visible;
            field.SetDirty();
        }

        /// <summary>
        /// Table methods find the table component by its field name.
        /// </summary>
        public void ScriptTableGetEnabled(string fieldName, ref bool enabled)
        {
            var table = Layout.FindTable(fieldName);
            enabled = table.Enabled;
        }

        public void ScriptTableGetText(string fieldName, ref string text)
        {
            var table = Layout.FindTable(fieldName);
            text = table.Text;
        }

        public void ScriptTableGetVisible(string fieldName, ref bool visible)
        {
            var table = Layout.FindTable(fieldName);
            visible = table.Visible;
        }

        public void ScriptTableSetEnabled(string fieldName, bool enabled)
        {
            var table = Layout.FindTable(fieldName);
            table.Enabled = enabled;
            table.SetDirty();
        }

        public void ScriptTableSetText(string fieldName, string text)
        {
            var table = Layout.FindTable(fieldName);
            table.Text = text;
            table.SetDirty();
        }

        public void ScriptTableSetVisible(string fieldName, bool visible)
        {
            var table = Layout.FindTable(fieldName);
            table.Visible = visible;
            table.SetDirty();
        }

        /// <summary>
        /// Reads from the batch document's field data instead of the layout; rowIndex is a row
        /// index into the document's table, not a position within the selection.
        /// </summary>
        public void ScriptTableRowGetCellCount(string fieldName, int rowIndex, ref int cellCount)
        {
            var document = Batch.FindDocument(Id);
            var field = document.FindField(fieldName);
            cellCount = field.Table.Rows[rowIndex].Cells.Count;
        }

        /// <summary>
        /// With selected false, counts every row of the document's table data; with true, counts
        /// the layout's SelectedRowIndexes. Example: a table of three rows with rows 0 and 2
        /// selected gives 3 and 2.
        /// </summary>
        public void ScriptTableRowGetCount(string fieldName, bool selected, ref int rowCount)
        {
            if (!selected)
            {
                var document = Batch.FindDocument(Id);
                var field = document.FindField(fieldName);
                rowCount = field.Table.Rows.Count;
            }
            else
            {
                var table = Layout.FindTable(fieldName);
                rowCount = table.SelectedRowIndexes.Length;
            }
        }

        /// <summary>
        /// Delegates to the table component's IsRowSelected for the given row index.
        /// </summary>
        public void ScriptTableRowGetSelected(string fieldName, int rowIndex, ref bool selected)
        {
            var table = Layout.FindTable(fieldName);
            selected = table.IsRowSelected(rowIndex);
        }

        /// <summary>
        /// Converts a position within the selection into a row index: with SelectedRowIndexes {0,
        /// 2}, selected index 1 maps to global row 2.
        /// </summary>
        public void ScriptTableRowMapSelectedIndexToGlobalIndex(string fieldName, int selectedRowIndex, ref int globalRowIndex)
        {
            var table = Layout.FindTable(fieldName);
            globalRowIndex = table.SelectedRowIndexes[selectedRowIndex];
        }

        /// <summary>
        /// A null or empty table name resets every table in Layout with SetToDefault; otherwise
        /// only the named table's selection is replaced by rowIndexes, without SetDirty.
        /// </summary>
        public void ScriptUpdateSelectedRowIndexFromClient(string tableFieldName, int[] rowIndexes)
        {
            if (!string.IsNullOrEmpty(tableFieldName))
            {
                var table = Layout.FindTable(tableFieldName);
                table.SelectedRowIndexes = rowIndexes;
            }
            else
            {
                foreach (var table in Layout.Tables)
                {
                    table.SetToDefault();
                }
            }
        }

        /// <summary>
        /// Mini viewer methods find the viewer by field name through Layout.FindMiniViewer.
        /// </summary>
        public void ScriptMiniViewerGetEnabled(string fieldName, ref bool enabled)
        {
            var miniViewer = Layout.FindMiniViewer(fieldName);
            enabled = miniViewer.Enabled;
        }

        public void ScriptMiniViewerGetVisible(string fieldName, ref bool visible)
        {
            var miniViewer = Layout.FindMiniViewer(fieldName);
            visible = miniViewer.Visible;
        }

        /// <summary>
        /// Sets Refresh and then SetDirty, so the refresh request is carried like any other change.
        /// </summary>
        public void ScriptMiniViewerRefresh(string fieldName)
        {
            var miniViewer = Layout.FindMiniViewer(fieldName);
            miniViewer.Refresh = true;
            miniViewer.SetDirty();
        }

        public void ScriptMiniViewerSetEnabled(string fieldName, bool enabled)
        {
            var miniViewer = Layout.FindMiniViewer(fieldName);
            miniViewer.Enabled = enabled;
            miniViewer.SetDirty();
        }

        public void ScriptMiniViewerSetVisible(string fieldName, bool visible)
        {
            var miniViewer = Layout.FindMiniViewer(fieldName);
            miniViewer.Visible = visible;
            miniViewer.SetDirty();
        }

        /// <summary>
        /// Button methods find the button by name through Layout.FindButton.
        /// </summary>
        public void ScriptButtonGetEnabled(string name, ref bool enabled)
        {
            var button = Layout.FindButton(name);
            enabled = button.Enabled;
        }

        public void ScriptButtonGetText(string name, ref string text)
        {
            var button = Layout.FindButton(name);
            text = button.Text;
        }

        public void ScriptButtonGetVisible(string name, ref bool visible)
        {
            var button = Layout.FindButton(name);
            visible = button.Visible;
        }

        public void ScriptButtonSetEnabled(string name, bool enabled)
        {
            var button = Layout.FindButton(name);
            button.Enabled = enabled;
            button.SetDirty();
        }

        public void ScriptButtonSetText(string name, string text)
        {
            var button = Layout.FindButton(name);
            button.Text = text;
            button.SetDirty();
        }

        public void ScriptButtonSetVisible(string name, bool visible)
        {
            var button = Layout.FindButton(name);
            button.Visible = visible;
            button.SetDirty();
        }

        /// <summary>
        /// Reads the viewer's TabIndex, which both script and client tab activation update.
        /// </summary>
        public void ScriptFormGetActiveTabIndex(ref int activeTabIndex)
        {
            activeTabIndex = Layout.DocViewer.TabIndex;
        }

        /// <summary>
        /// Empty until a form tracker has built a layout for some class.
        /// </summary>
        public void ScriptFormGetClassName(ref string className)
        {
            className = ClassName;
        }

        /// <summary>
        /// Empty until a folder tracker has built a layout for some folder layout.
        /// </summary>
        public void ScriptPanelGetFolderClassName(ref string folderClassName)
        {
            folderClassName = FolderClassName;
        }

        /// <summary>
        /// A page change from a script is flagged through the PageIndex flag; the FromClient
        /// variant below stores the index only.
        /// </summary>
        public void ScriptDocViewerDisplayPage(int pageIndex)
        {
            Layout.DocViewer.SetActivePage(pageIndex, true);
        }

        public void ScriptDocViewerUpdateActivePageIndexFromClient(int pageIndex)
        {
            Layout.DocViewer.SetActivePage(pageIndex);
        }

        public void ScriptDocViewerGetActivePageIndex(ref int pageIndex)
        {
            pageIndex = Layout.DocViewer.PageIndex;
        }

        /// <summary>
        /// Offsets are not tracked, so both offset getters always report -1.
        /// </summary>
        public void ScriptDocViewerGetXOffSet(ref int xOffSet)
        {
            xOffSet = -1;
        }

        public void ScriptDocViewerGetYOffSet(ref int yOffSet)
        {
            yOffSet = -1;
        }

        /// <summary>
        /// Returns the CscZoomMode value as its underlying integer.
        /// </summary>
        public void ScriptDocViewerGetZoomMode(ref int eCscZoomMode)
        {
            eCscZoomMode = (int) Layout.DocViewer.ZoomMode;
        }

        /// <summary>
        /// The viewer stores zoom as a fraction while scripts use percent: a stored 1.5 is reported
        /// as 150.
        /// </summary>
        public void ScriptDocViewerGetZoomValue(ref double zoomValue)
        {
            zoomValue = Layout.DocViewer.ZoomValue * 100; // Zoom value is in percents
        }

        public void ScriptDocViewerSetZoomMode(int eCscZoomMode)
        {
            Layout.DocViewer.SetZoomMode(eCscZoomMode, true);
        }

        /// <summary>
        /// Converts percent back to a fraction, so 150 is stored as 1.5 and recorded as a ZoomValue
        /// action.
        /// </summary>
        public void ScriptDocViewerSetZoomValue(double zoomValue)
        {
            Layout.DocViewer.SetZoomValue(zoomValue / 100, true); // Zoom value is in percents
        }

        /// <summary>
        /// Zoom in and out only record the action in the viewer; ZoomValue is left unchanged.
        /// </summary>
        public void ScriptDocViewerZoomIn()
        {
            Layout.DocViewer.ZoomIn();
        }

        public void ScriptDocViewerZoomOut()
        {
            Layout.DocViewer.ZoomOut();
        }

        /// <summary>
        /// Stores the rectangle on the viewer and records a ZoomToRectangle action.
        /// </summary>
        public void ScriptDocViewerZoomToRectangle(int x, int y, int w, int h)
        {
            Layout.DocViewer.ZoomToRectangle(x, y, w, h);
        }

        /// <summary>
        /// Stores value and mode as given, with no percent conversion and no dirty flag.
        /// </summary>
        public void ScriptDocViewerUpdateZoomSettingsFromClient(double zoomValue, int zoomMode)
        {
            Layout.DocViewer.SetZoomValue(zoomValue);
            Layout.DocViewer.SetZoomMode(zoomMode);
        }

        /// <summary>
        /// Active cell is not tracked, so both indexes always come back as -1 whatever the field
        /// name.
        /// </summary>
        public void ScriptTableCellGetActiveInfo(string fieldName, ref int rowIndex, ref int columnIndex)
        {
            rowIndex = -1;
            columnIndex = -1;
        }

        public void ScriptTableGetActiveRowIndex(string fieldName, ref int activeRowIndex)
        {
            activeRowIndex = -1;
        }

        /// <summary>
        /// Auto-complete settings, the active row and field label text are not tracked here; these
        /// getters return fixed defaults.
        /// </summary>
        public void ScriptFieldGetAutoComplete(string fieldName, ref bool autoComplete)
        {
            autoComplete = false;
        }

        public void ScriptFieldGetAutoCompleteIgnoreCase(string fieldName, ref bool ignoreCase)
        {
            ignoreCase = false;
        }

        public void ScriptFieldGetLabelText(string fieldName, ref string labelText)
        {
            labelText = string.Empty;
        }
    }
}
