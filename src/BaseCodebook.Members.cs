/*
 * Holds a codebook control's data and behaviour: it loads one business table through the shared
 * DBEngine, keeps the items that pass the toolbar's quick and own filters, pages them, and
 * supplies the grid cell by cell on request. Assigning Infrastructure starts everything.
 * DoPrepareData then replaces the whole collection, and each grid row index maps straight to the
 * item at that position. Add, edit, delete and mass replace write through the engine and then
 * reload or repaint. Per-codebook settings for the detail panel live in the CodebookSettings
 * table, keyed by the control's Name.
 */
namespace Quaretix.InShop.Designer.Codebooks
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.DatabaseLayer;
    using Quaretix.InShop.Designer.Filters;
    using Quaretix.InShop.Designer.GUI.Components;
    using Quaretix.InShop.Designer.GUI.Dialogs;
    using Quaretix.InShop.Designer.GUI.EditorForms;
    using Quaretix.InShop.Designer.Modules;
    using Quaretix.Shared;
    using Melmetec.Quaretix.InShop.GlobalIntegration.Common.Dtos;

    /// <summary>
    /// Row of the CodebookSettings table, found by Name, that remembers whether the detail panel is
    /// shown and how tall it is.
    /// </summary>
    public class CodebookSettings
    {
        public string Name { get; set; }

        public bool ShowDetail { get; set; }

        public int DetailHeight { get; set; }
    }

    public partial class BaseCodebook
    {
        #region Fields
        /// <summary>
        /// Smallest height in pixels that the grid keeps when the detail panel is shown.
        /// </summary>
        private const int MinGridHeight = 60;

        private DesignerInfrastructure infrastructure;
        /// <summary>
        /// Replaced as a whole by each DoPrepareData; grid row i shows item i of this collection.
        /// </summary>
        private BusinessObjectCollection dataCollection = new BusinessObjectCollection();
        private SyncStructure syncStructure;
        private Color _activeFilterColor;
        private bool _paintingErrorReported;
        private bool runSearch;
        /// <summary>
        /// Cell last under the mouse, read by the fill-column menu items; -1 means no cell is
        /// remembered.
        /// </summary>
        private int memColumn = -1;
        private int memRow = -1;
        private Rectangle dragBoxFromMouseDown = Rectangle.Empty;
        private DataGridViewSelectedRowCollection selectedRowCollection;
        /// <summary>
        /// Cell values per row, keyed by row index, used only when UseGridCache is on; cleared on
        /// every reload because the same indexes then point at other items.
        /// </summary>
        private readonly Dictionary<int, object[]> gridCache = new Dictionary<int, object[]>();
        /// <summary>
        /// Starts true, so stored settings can show the detail panel unless a caller turns this off
        /// first.
        /// </summary>
        private bool _canShowDetailClientArea = true;
        private bool showDetailClientArea;
        private bool infoPanelVisible;
        #endregion

        public BaseCodebook()
        {
            InitializeComponent();
        }

        #region Properties
        // Setting it loads the settings, the quick filters and the data: SyncStructure and
        // DataGrid.GridDefinition are set before.
        public DesignerInfrastructure Infrastructure
        {
            get { return infrastructure; }
            set
            {
                infrastructure = value;
                CodebookSettings settings = GetSettings();
                // The stored height is applied before ShowDetailClientArea, whose setter then
                // trims it so the grid keeps MinGridHeight.
                gpDetail.Height = settings.DetailHeight;
                ShowDetailClientArea = settings.ShowDetail && _canShowDetailClientArea;
                // The own filter offers the same columns as the grid.
                ftcFilter.FilterColumns = dgGrid.GridDefinition.Columns;
                // Cleared first so that a second assignment does not duplicate the quick filters
                // loaded for this sync type.
                ftcFilter.FastFilters.Clear();
                foreach (Filter filter in ((FilterManager)infrastructure.GetObjectFromHashtable(DesignerInfrastructure.ObjectIdentifier.FilterManager)).GetFilters(syncStructure.SyncType))
                {
                    ftcFilter.FastFilters.Add(new FastFilter(filter));
                }
                ftcFilter.UpdateFastFilters();
                // Passing true rereads the table file, so any unsaved in-memory changes to that
                // table are discarded.
                DoPrepareData(true);
            }
        }

        public AVDataGrid DataGrid { get { return dgGrid; } }

        public ToolTip ToolTip { get { return toolTip; } }

        public BusinessObjectCollection DataCollection { get { return dataCollection; } }

        public SyncStructure SyncStructure
        {
            get { return syncStructure; }
            set { syncStructure = value; }
        }

        public bool ReadOnly { get; set; }

        public string ImportFileName { get; set; }

        public string HelpTopic { get; set; }

        public Guid[] DependentModules { get; set; }

        public bool DragAndDropEnabled { get; set; }

        public string DragName { get; set; }

        public bool UseGridCache { get; set; }

        public int PageSize { get; set; }

        public int PageNumber { get; set; }

        /// <summary>
        /// Paging is on for any positive PageSize; PageNumber counts from 0.
        /// </summary>
        public bool IsPagingActive { get { return PageSize > 0; } }

        public bool CanShowDetailClientArea
        {
            get { return _canShowDetailClientArea; }
            set { _canShowDetailClientArea = value; }
        }

        public bool ShowDetailClientArea
        {
            get { return showDetailClientArea; }
            set
            {
                showDetailClientArea = value;
                gpDetail.Visible = value;
                bottomPanel.Visible = !value;
                // Trims the detail panel when it becomes visible, so the grid keeps its minimum
                // height.
                adjustOversizedDetailPanel();
            }
        }

        public bool InfoPanelVisible
        {
            get { return infoPanelVisible; }
            set
            {
                infoPanelVisible = value;
                pnlInfo.Visible = value;
            }
        }
        #endregion

        #region Data
        public void ResetPage()
        {
            // Takes effect on the next DoPrepareData.
            PageNumber = 0;
        }

        protected virtual void DoPrepareData(bool reload)
        {
            BusinessObjectCollection items = new BusinessObjectCollection();
            try
            {
                // The quick filter applies whenever one is selected, the own filter only while the
                // toolbar's activation toggle is checked; an item must pass both to be kept.
                Filter fastFilter = ftcFilter.SelectedFastFilter == null ? null : ftcFilter.SelectedFastFilter.Filter;
                Filter ownFilter = ftcFilter.ActivateFilterButtonState ? ftcFilter.CurrentFilter : null;
                foreach (BaseBusinessObject item in infrastructure.BusinessCore.DBEngine.GetTable(DBEngine.GetTableType(syncStructure.SyncType), reload))
                {
                    if ((fastFilter == null || fastFilter.Matches(item)) && (ownFilter == null || ownFilter.Matches(item))) items.Add(item);
                }
                if (IsPagingActive)
                {
                    // With PageSize 20 and PageNumber 2, the first 40 matches are dropped and at
                    // most 20 remain; a page past the end leaves the list empty, since Math.Min
                    // keeps the removal in range.
                    items.RemoveRange(0, Math.Min(items.Count, PageNumber * PageSize));
                    if (items.Count > PageSize) items.RemoveRange(PageSize, items.Count - PageSize);
                }
            }
            catch (Exception ex)
            {
                // On any failure the grid shows no rows, and IsError marks the collection.
                items.Clear();
                items.IsError = true;
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
            dataCollection = items;
            // The cache is cleared because indexes now refer to new items; RowCount goes to 0
            // first, so existing rows are dropped even when the count is unchanged.
            gridCache.Clear();
            dgGrid.RowCount = 0;
            dgGrid.RowCount = items.Count;
            dgGrid.Invalidate();
        }

        protected void DoGridSelectionChanged()
        {
            // With no current row, the detail is reloaded with null.
            ReloadObjectDetail(dgGrid.CurrentRow == null ? null : GetItemFromCollection(dgGrid.CurrentRow.Index) as BaseBusinessObject);
        }

        private void ftcFilter_OnGridRefreshClicked(object sender, EventArgs e)
        {
            try
            {
                DoPrepareData(true);
                DoGridSelectionChanged();
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        public void LazyRefresh()
        {
            // Runs the same reload and detail update as the toolbar's refresh button.
            ftcFilter_OnGridRefreshClicked(this, EventArgs.Empty);
        }

        protected IInShopItem GetItemFromCollection(int row)
        {
            // Any out-of-range row, including -1, gives null instead of throwing.
            return row > -1 && row < dataCollection.Count ? dataCollection[row] : null;
        }

        private void dgGrid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            try
            {
                object[] values;
                // Without the cache, the whole row's values are rebuilt on every single cell
                // request.
                if (!UseGridCache || !gridCache.TryGetValue(e.RowIndex, out values))
                {
                    IInShopItem item = GetItemFromCollection(e.RowIndex);
                    values = new object[dgGrid.ColumnCount];
                    // For a missing item all values stay null, so the row shows empty cells.
                    for (int i = 0; item != null && i < values.Length; i++) values[i] = item.GetValue(dgGrid.Columns[i].DataPropertyName);
                    if (UseGridCache) gridCache[e.RowIndex] = values;
                }
                e.Value = values[e.ColumnIndex];
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// Lets a change to one item show without clearing the whole cache; DataObjectChanged is
        /// still needed to repaint.
        /// </summary>
        protected void RemoveItemFromGridCache(int row)
        {
            gridCache.Remove(row);
        }

        protected void DataObjectChanged()
        {
            dgGrid.Invalidate();
        }
        #endregion

        #region Menu
        protected virtual bool SupportAdd()
        {
            return !ReadOnly;
        }

        protected virtual bool SupportEdit()
        {
            return !ReadOnly && dgGrid.SelectedRows.Count > 0;
        }

        protected virtual bool SupportDelete()
        {
            return !ReadOnly && dgGrid.SelectedRows.Count > 0;
        }

        private void tsmiAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // The new item's type comes from the sync type name, and it gets the engine so
                // that its Save can add it to the table.
                BaseBusinessObject item = (BaseBusinessObject)Activator.CreateInstance(DBEngine.GetTableType(syncStructure.SyncType));
                item.Engine = infrastructure.BusinessCore.DBEngine;
                EditItem(item);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void tsmiEdit_Click(object sender, EventArgs e)
        {
            try
            {
                // Edits the selected row with the lowest index, which need not be the current row.
                EditItem(GetItemFromCollection(GetFirstRowInSelected().Index) as BaseBusinessObject);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void EditItem(BaseBusinessObject item)
        {
            using (MasterEditForm form = new MasterEditForm(item))
            {
                form.ObjectUpdatedEvent += MasterEditForm_ObjectUpdatedEvent;
                // Data is reloaded from file only when the dialog returns OK.
                if (form.ShowDialog(this) == DialogResult.OK) DoPrepareData(true);
            }
        }

        private void tsmiDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The confirmation text is formatted with the number of selected rows.
                if (StandardHTMLDialog.Show(getText("Codebook.CaptionDelete"), string.Format(getText("Codebook.ConfirmDelete"), dgGrid.SelectedRows.Count), MessageBoxButtons.YesNo, MessageBoxIcon.Question, infrastructure.LanguageManager) != DialogResult.Yes) return;
                Type type = DBEngine.GetTableType(syncStructure.SyncType);
                // Items are removed from the cached list, and the whole table is then written back
                // in one save.
                IList table = infrastructure.BusinessCore.DBEngine.GetTable(type, false);
                foreach (DataGridViewRow row in dgGrid.SelectedRows)
                {
                    table.Remove(GetItemFromCollection(row.Index));
                }
                infrastructure.BusinessCore.DBEngine.SaveTable(type);
                // The refresh rereads the saved file and rebuilds the rows.
                ftcFilter_OnGridRefreshClicked(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void tsmiFillColumn_Click(object sender, EventArgs e)
        {
            FillColumn(false);
        }

        private void tsmiFillColumnWithRewrite_Click(object sender, EventArgs e)
        {
            FillColumn(true);
        }

        // The clicked cell is the last one the mouse moved over: the menu's Tag is cleared once
        // the mouse leaves the cell for the menu.
        private void FillColumn(bool rewrite)
        {
            try
            {
                // Does nothing while no cell is remembered.
                if (memRow > -1 && memColumn > -1) SimpleMassReplace(dgGrid.Rows[memRow], memColumn, rewrite);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        protected void SimpleMassReplace(DataGridViewRow source, int columnIndex, bool rewrite)
        {
            // Columns flagged MassReplaceDisabled, such as UID in the example program, are never
            // overwritten.
            if (source == null || DataGrid.GridDefinition.Columns[columnIndex].MassReplaceDisabled) return;
            string propertyName = dgGrid.Columns[columnIndex].DataPropertyName;
            object value = GetItemFromCollection(source.Index).GetValue(propertyName);
            foreach (DataGridViewRow row in dgGrid.SelectedRows)
            {
                BaseBusinessObject item = GetItemFromCollection(row.Index) as BaseBusinessObject;
                // The source row itself is skipped.
                if (row.Index == source.Index || item == null) continue;
                object oldValue = item.GetValue(propertyName);
                // Without rewrite, only empty targets are filled, meaning null or a value whose
                // text is empty; a bool target holding false is kept, since "False" is not empty.
                if (!rewrite && oldValue != null && oldValue.ToString().Length > 0) continue;
                item.SetValue(propertyName, value);
                // Each changed item is saved on its own, so its whole table is written once per
                // changed item.
                item.Save();
                // Only the changed rows are dropped from the cache before the single repaint
                // below.
                RemoveItemFromGridCache(row.Index);
            }
            DataObjectChanged();
        }

        protected DataGridViewRow GetFirstRowInSelected()
        {
            DataGridViewRow first = null;
            // Scans every selected row for the lowest index instead of relying on the collection's
            // order.
            foreach (DataGridViewRow row in dgGrid.SelectedRows)
            {
                if (first == null || row.Index < first.Index) first = row;
            }
            return first;
        }
        #endregion

        #region Search and texts
        // Returns the row found, -1 when none matched, -2 when stopped.
        protected int SearchInDataGrid(string text, out int column)
        {
            column = -1;
            // Starts one row below the current cell, so repeated searches move forward; the search
            // does not wrap back to the top.
            for (int row = dgGrid.CurrentCell == null ? 0 : dgGrid.CurrentCell.RowIndex + 1; row < dgGrid.RowCount; row++)
            {
                // Handles pending UI input between rows, so a stop request can clear runSearch
                // while the loop runs.
                Application.DoEvents();
                if (!runSearch) return -2;
                foreach (DataGridViewColumn gridColumn in dgGrid.Columns)
                {
                    // Compares the formatted cell text case-insensitively in the current culture,
                    // in visible columns only; the first matching column in column order wins.
                    object value = dgGrid[gridColumn.Index, row].FormattedValue;
                    if (gridColumn.Visible && value != null && value.ToString().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {
                        column = gridColumn.Index;
                        return row;
                    }
                }
            }
            return -1;
        }

        protected int GetFirstVisibleColumn()
        {
            foreach (DataGridViewColumn column in dgGrid.Columns)
            {
                if (column.Visible) return column.Index;
            }
            return -1;
        }

        protected string getText(string key)
        {
            return getText(key, null);
        }

        protected string getText(string key, string defaultText)
        {
            // Before Infrastructure is set, and for keys with no text, the default is returned.
            string text = infrastructure == null ? null : infrastructure.LanguageManager.GetString(this, key);
            return text ?? defaultText;
        }

        protected void ShowTempStatus(string text, int seconds)
        {
            lblStatus.Text = text;
            statusTimer.Stop();
            // A 5-second message sets Interval to 5000 ms; a new call restarts the timer, so only
            // the latest message's time counts, and seconds must be positive for a valid Interval.
            statusTimer.Interval = seconds * 1000;
            statusTimer.Start();
        }

        private void statusTimer_Tick(object sender, EventArgs e)
        {
            // Stopped on the first tick, so the text is cleared only once.
            statusTimer.Stop();
            lblStatus.Text = string.Empty;
        }

        protected bool isColumnFiltered(int columnIndex)
        {
            string propertyName = dgGrid.Columns[columnIndex].DataPropertyName;
            Filter ownFilter = ftcFilter.CurrentFilter;
            FastFilter fastFilter = ftcFilter.SelectedFastFilter;
            // The own filter counts only while its toggle is checked, the quick filter whenever
            // one is selected.
            return (ftcFilter.ActivateFilterButtonState && ownFilter != null && ownFilter.Column == propertyName)
                || (fastFilter != null && fastFilter.Filter.Column == propertyName);
        }
        #endregion

        #region Settings and detail area
        private CodebookSettings GetSettings()
        {
            IList table = infrastructure.BusinessCore.DBEngine.GetTable(typeof(CodebookSettings), false);
            foreach (CodebookSettings settings in table)
            {
                // Looked up by the control's Name, so two codebooks with the same Name share one
                // settings row.
                if (settings.Name == Name) return settings;
            }
            // When no row exists, one holding the current panel state is added to the cached
            // table, and it is written only by SaveSettings.
            CodebookSettings created = new CodebookSettings { Name = Name, ShowDetail = showDetailClientArea, DetailHeight = gpDetail.Height };
            table.Add(created);
            return created;
        }

        public void SaveSettings()
        {
            if (infrastructure == null) return;
            CodebookSettings settings = GetSettings();
            settings.ShowDetail = showDetailClientArea;
            settings.DetailHeight = gpDetail.Height;
            // Writes the whole settings table, including rows of other codebooks.
            infrastructure.BusinessCore.DBEngine.SaveTable(typeof(CodebookSettings));
        }

        protected void setDetailHeight(int height)
        {
            gpDetail.Height = height;
            adjustOversizedDetailPanel();
            SaveSettings();
        }

        protected void adjustOversizedDetailPanel()
        {
            // Leaves MinGridHeight for the grid between its top and the panel's bottom: with the
            // grid top at 30 and the panel bottom at 400, the panel may be at most 310 high; the
            // limit never goes below 0.
            int maxHeight = Math.Max(0, gpDetail.Bottom - dgGrid.Top - MinGridHeight);
            if (showDetailClientArea && gpDetail.Height > maxHeight) gpDetail.Height = maxHeight;
        }
        #endregion
    }
}
