/*
 * Event handling for a reusable codebook control that pairs a filter toolbar (ftcFilter) with a
 * data grid (dgGrid) over a business-object collection. Filter and fast-filter changes reset
 * paging and reload the grid through DoPrepareData, then call DoGridSelectionChanged. Import,
 * synchronisation and help actions are forwarded to other modules through the infrastructure's
 * inter-module invoker, by module GUID or module name. The mouse handlers share state:
 * dgGrid_MouseDown stores a drag box and the current selection, and dgGrid_MouseMove uses both to
 * start a drag. ContextMenuStrip.Tag holds the cell under the pointer, and GridMenuOpen reads it
 * to decide whether to offer column fill. Most handlers catch exceptions and log them through
 * ProtocolSender instead of letting them escape the UI event loop.
 */
namespace Quaretix.InShop.Designer.Codebooks
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.DatabaseLayer;
    using Quaretix.InShop.Designer.GUI.Components;
    using Quaretix.InShop.Designer.GUI.Dialogs;
    using Quaretix.InShop.Designer.Modules;
    using System.ComponentModel;
    using Quaretix.InShop.Designer.Filters;
    using Quaretix.InShop.LMWrapper;
    using Quaretix.Shared;
    using Quaretix.InShop.Designer.Images;
    using Melmetec.Quaretix.InShop.GlobalIntegration.Common.Dtos;
    using Quaretix.InShop.Designer.View;
    using Quaretix.InShop.Designer.GUI.EditorForms;

    public partial class BaseCodebook : UserControl
	{
        #region Designer
        #region Events
        #region BaseCodebook
        /// <summary>
        /// Paging is reset before anything else, so a reload starts on the first page. The reload
        /// and the selection sync run only while the toolbar's activate-filter button state is set;
        /// otherwise a filter change only resets the page.
        /// </summary>
        private void ftcFilter_OnFilterChanged(object sender, EventArgs e)
        {
            try
            {
                if (IsPagingActive) ResetPage();
                if (ftcFilter.ActivateFilterButtonState)
                {
                    // DoGridSelectionChanged is called after DoPrepareData(true), so it sees the
                    // rebuilt row set rather than the rows that were filtered away.
                    DoPrepareData(true);
                    DoGridSelectionChanged();
                }
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, infrastructure);
            }
        }

        /// <summary>
        /// Unlike ftcFilter_OnFilterChanged, a fast-filter change always reloads. It does not check
        /// ActivateFilterButtonState.
        /// </summary>
        private void ftcFilter_OnFastFilterChanged(object sender, EventArgs e)
        {
            try
            {
                if (IsPagingActive) ResetPage();
                DoPrepareData(true);
                DoGridSelectionChanged();
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, infrastructure);
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            try
            {}
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// In read-only mode nothing is imported and the import button is hidden instead. Otherwise
        /// the module with this GUID is asked to run "ImportCSVData" on ImportFileName. The refresh
        /// handler is then called directly so the imported rows appear in the grid.
        /// </summary>
        private void importDataInCSVFormatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ReadOnly)
            {
                btnImport.Visible = false;
            }
            else
            {
                try
                {
                    infrastructure.InterModuleMethodInvoker.InvokeModuleMethod(new Guid("{7A95AC5A-FF04-47c9-87EE-EC47F435BBCF}"), "ImportCSVData", ImportFileName);
                    ftcFilter_OnGridRefreshClicked(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    ProtocolSender.Instance.LogException(ex, Infrastructure);
                }
            }
        }

        /// <summary>
        /// Same flow as the CSV import, except that the module method is "ImportXmlData". A
        /// read-only codebook again only hides the import button.
        /// </summary>
        private void importDataInXMLFormatToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (ReadOnly)
            {
                btnImport.Visible = false;
            }
            else
            {
                try
                {
                    infrastructure.InterModuleMethodInvoker.InvokeModuleMethod(new Guid("{7A95AC5A-FF04-47c9-87EE-EC47F435BBCF}"), "ImportXmlData", ImportFileName);
                    ftcFilter_OnGridRefreshClicked(this, EventArgs.Empty);
                }
                catch(Exception ex)
                {
                    ProtocolSender.Instance.LogException(ex, Infrastructure);
                }
            }
        }

        private void ftcFilter_Load(object sender, EventArgs e)
        {
            try
            {}
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// Mass replace needs data and at least two selected rows. For example, with three rows
        /// selected it starts SimpleMassReplace from the first selected row, with arguments 0 and
        /// true. With one row or none selected, an information dialog is built from language
        /// strings 0 and 3877.
        /// </summary>
        private void ftcFilter_OnGridMassReplaceClicked(object sender, EventArgs e)
        {
            try
            {
                if (DataCollection.Count > 0 && dgGrid.SelectedRows.Count > 1)
                    SimpleMassReplace(GetFirstRowInSelected(), 0, true);
                else
                    StandardHTMLDialog.Show(infrastructure.LanguageManager.GetString(0), infrastructure.LanguageManager.GetString(3877), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// Builds a rectangle the size of SystemInformation.DragSize, centred on the press point.
        /// With a 4x4 drag size and a press at (100,50), the box is (98,48,4,4). dgGrid_MouseMove
        /// starts a drag only once the pointer leaves this box, so small jitters during a click do
        /// not start one.
        /// </summary>
        private void dgGrid_MouseDown(object sender, MouseEventArgs e)
        {
            Size dragSize = SystemInformation.DragSize;
            dragBoxFromMouseDown =
            new Rectangle(new Point(e.X - (dragSize.Width / 2),
                                    e.Y - (dragSize.Height / 2)), dragSize);
            // Stores the selection as it was at the press. dgGrid_MouseMove reselects these rows
            // before it builds the drag payload.
            this.selectedRowCollection = dgGrid.SelectedRows;
            if(e.Button == MouseButtons.Right)
            {
                DataGridView.HitTestInfo hit = dgGrid.HitTest(e.X, e.Y);
                // A right click with no column under it, such as on the row header or empty space,
                // clears the cell tag. GridMenuOpen then hides the column-fill items.
                if (hit.ColumnIndex < 0) ContextMenuStrip.Tag = null;
            }
        }

        private void dgGrid_DragEnter(object sender, DragEventArgs e)
        {
            try
            {}
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// The grid gets focus and runSearch is set to true; ftcFilter_OnSearchStop is the handler
        /// that sets it back to false. Only SearchEventArgs carry the search text, so for any other
        /// argument type this handler does nothing more.
        /// </summary>
        private void ftcFilter_OnSearchClick(object sender, EventArgs e)
        {
            try
            {
                dgGrid.Focus();

                runSearch = true;

                if (e is FilterToolbarControl.SearchEventArgs)
                {
                    int columnIndex;
                    string searchText = (e as FilterToolbarControl.SearchEventArgs).SearchText;
                    // The result is a row index, and the matching column comes back through
                    // columnIndex. A value of -1 means no match and shows a dialog; -2 means the
                    // search was cancelled and shows a status message. Other negative values show
                    // nothing.
                    int rowIndex = SearchInDataGrid(searchText, out columnIndex);

                    if (rowIndex > -1)
                    {
                        // The current cell is first moved to the found row's first visible column,
                        // so the grid scrolls to that row. The matching cell is then selected, and
                        // the status text names its column header.
                        dgGrid.CurrentCell = dgGrid[GetFirstVisibleColumn(), rowIndex];
                        dgGrid[columnIndex, rowIndex].Selected = true;
                        string columnName = dgGrid.Columns[columnIndex].HeaderText;

                        string statusText = String.Format(getText("SearchSucceededIncolumn"), columnName);
                        ShowTempStatus(statusText, 15);
                    }
                    else
                    {
                        if (rowIndex == -2) //hledání bylo přerušeno
                        {
                            ShowTempStatus(getText("SearchCancelled"), 15);
                        }
                        if (rowIndex == -1) StandardHTMLDialog.Show(infrastructure.LanguageManager.GetString(2253), String.Format(infrastructure.LanguageManager.GetString(2255), searchText), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void ftcFilter_OnSearchStop(object sender, EventArgs e)
        {
            try
            {
                runSearch = false;
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void BaseCodebook_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {}
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// Maps each row's object to a state index. The index is 2 when ServerUpdating equals
        /// DBEngine.DATETIME_NULL_VALUE. Otherwise it is 1 when the object has unsent changes, 3
        /// when only partial changes are unsent, and 0 when nothing is pending. A row outside the
        /// collection, a row whose object is not an ISObjectBase, or a collection in an error state
        /// keeps whatever state the event already carried.
        /// </summary>
        private void dgGrid_OnPaintCellStateBitmap(object sender, PaintCellStateBitmapEventArgs e)
        {
            try
            {
                if (dataCollection != null && !dataCollection.IsError && dataCollection.Count > 0 && e != null
                    && e.RowID > -1 && e.RowID < dataCollection.Count && dataCollection[e.RowID] is ISObjectBase)
                {
                    ISObjectBase item = dataCollection[e.RowID] as ISObjectBase;

                    if (item.ISObject.ServerUpdating == DBEngine.DATETIME_NULL_VALUE)
                        e.State = 2;
                    else
                    {
                        if (item.ChangedAndNotSend)
                            e.State = 1;
                        else
                            if (item.HasAnyPartialChangesAndNotSend())
                                e.State = 3;
                            else
                                e.State = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Painting runs for every row on every repaint, so one fault could flood the log.
                // Only the first painting exception is logged, and later ones are dropped. The
                // _paintingErrorReported flag is shared with the overlay handler, so the two
                // handlers together log at most once.
                if (!_paintingErrorReported)
                {
                    ProtocolSender.Instance.LogException(ex, Infrastructure);
                    _paintingErrorReported = true;
                }
            }
        }

        /// <summary>
        /// Uses the same bounds checks as the state-bitmap handler. The choice of overlay is left
        /// to the virtual setRowOverlayIndex, so a derived codebook can replace it.
        /// </summary>
        protected virtual void dgGrid_OnPaintCellOverlayBitmap(object sender, PaintCellStateBitmapEventArgs e)
        {
            try
            {
                if (dataCollection != null && !dataCollection.IsError && dataCollection.Count > 0 && e != null
                    && e.RowID > -1 && e.RowID < dataCollection.Count && dataCollection[e.RowID] is ISObjectBase)
                {
                    ISObjectBase item = dataCollection[e.RowID] as ISObjectBase;
                    setRowOverlayIndex(item, e);
                }
            }
            catch (Exception ex)
            {
                if (!_paintingErrorReported)
                {
                    ProtocolSender.Instance.LogException(ex, Infrastructure);
                    _paintingErrorReported = true;
                }
            }
        }

        /// <summary>
        /// Only Level and Property items carry save rules here. Any other item type, or an empty
        /// rule set, leaves e.State unchanged. When save rules exist, the index is 0 if any rule is
        /// active and 1 if none is.
        /// </summary>
        protected virtual void setRowOverlayIndex(ISObjectBase item, PaintCellStateBitmapEventArgs e)
        {
            if (item == null)
                return;

            ProductSaveRuleCollection saveRules = null;
            if (item is Level)
            {
                Level lvl = item as Level;
                saveRules = lvl.ProductSaveRules;
            }
            else
                if (item is Property)
                {
                    Property prop = item as Property;
                    saveRules = prop.ProductSaveRules;
                }

            if (saveRules == null || saveRules.Count == 0)
                return;
            else
                if (saveRules.IsAnyActive())
                {
                    e.State = 0;
                }
                else
                    e.State = 1;
        }

        /// <summary>
        /// The five synchronisation items all call the "Exchange" module's "RunExchangeFromAgend"
        /// with syncStructure.SyncType. They differ only in the last two arguments: this one passes
        /// (false, 0), send changes (false, 1), send all (true, 1), download changes (false, 2) and
        /// download all (true, 2).
        /// </summary>
        private void tsSync_Click(object sender, EventArgs e)
        {
            try
            {
                // A missing user session is only logged, together with the parent control, and the
                // exchange call still goes ahead.
                if (Infrastructure.BusinessCore.UserSession == null)
                {
                    ProtocolSender.Instance.LogEvent("Infrastructure.BusinessCore.UserSession bylo null. Parent je: " + this.Parent.ToString());
                }

                infrastructure.InterModuleMethodInvoker.InvokeModuleMethod("Exchange", "RunExchangeFromAgend", syncStructure.SyncType, false, 0);
            }
            catch (Exception ex)
            {
                // The parent control's text is added to the log entry, so the failing host can be
                // identified.
                ProtocolSender.Instance.LogException(ex, Infrastructure, "Parent: " + this.Parent.ToString());
            }
        }

        private void tsSendChanges_Click(object sender, EventArgs e)
        {
            try
            {
                infrastructure.InterModuleMethodInvoker.InvokeModuleMethod("Exchange", "RunExchangeFromAgend", syncStructure.SyncType, false, 1);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// Metoda, kterou je možné v rámci konkrétního kódovníku přetížit
        /// následně na konkrétnímu kódovníku získat pole UID vybraných záznamů
        /// </summary>
        /// <returns></returns>
        protected virtual string[] getSyncSelectedUIDs()
        {
            // The base implementation returns null, so tsSendSelected_Click passes null UIDs
            // unless a derived codebook overrides this method.
            return null;
        }

        private void tsSendSelected_Click(object sender, EventArgs e)
        {
            try
            {
                // Uploads only the records whose UIDs getSyncSelectedUIDs returns. The last
                // argument is false.
                infrastructure.InterModuleMethodInvoker.InvokeModuleMethod("Exchange", "UploadSelectedData", syncStructure.SyncType, getSyncSelectedUIDs(), false);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void tsSendAll_Click(object sender, EventArgs e)
        {
            try
            {
                infrastructure.InterModuleMethodInvoker.InvokeModuleMethod("Exchange", "RunExchangeFromAgend", syncStructure.SyncType, true, 1);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void tsDownloadChanges_Click(object sender, EventArgs e)
        {
            try
            {
                infrastructure.InterModuleMethodInvoker.InvokeModuleMethod("Exchange", "RunExchangeFromAgend", syncStructure.SyncType, false, 2);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void tsDownloadAll_Click(object sender, EventArgs e)
        {
            try
            {
                infrastructure.InterModuleMethodInvoker.InvokeModuleMethod("Exchange", "RunExchangeFromAgend", syncStructure.SyncType, true, 2);
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// On a right click with fewer than two rows selected, the clicked row becomes the only
        /// selection. With two or more rows selected, the selection is kept, so the menu acts on
        /// the whole multi-selection.
        /// </summary>
        private void dgGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (e.Button == MouseButtons.Right)
                {
                    // To determine which node was right-clicked just go through all the selected
                    // nodes and check if at least one is the same as the currently right-clicked
                    // node - if so, it was right-clicked, so just keep all of them selected. If
                    // not, just select the currently right-clicked node instead.
                    // With a right-click on a node, the AVDataGrid does not alter the selection.
                    if (dgGrid.SelectedRows.Count < 2)
                    {
                        if (dgGrid.SelectedRows.Count == 1)
                            dgGrid.SelectedRows[0].Selected = false;
                        if (e.RowIndex > -1)
                            dgGrid.Rows[e.RowIndex].Selected = true;
                    }

                    //podruhe — umožňuje získat informace z pravého tlačítka i bez odselektování již selektovaného řádku pod myší
                    if (e.ColumnIndex > -1 && e.RowIndex > -1)
                        ContextMenuStrip.Tag = dgGrid[e.ColumnIndex, e.RowIndex];
                    else
                        ContextMenuStrip.Tag = null;
                }
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// Add, delete and edit are enabled by the matching Support* methods. The fill items appear
        /// only when the codebook is not read-only, a cell is tagged, that column's grid definition
        /// allows mass replace, and more than one row is selected.
        /// </summary>
        protected virtual void GridMenuOpen(object sender, CancelEventArgs e)
        {
			// Nastaví viditelnost a stav položek v menu bytu podle nastavených práv.
            try
            {

                if (tsmiAdd != null) tsmiAdd.Enabled = SupportAdd();
                if (tsmiDelete != null) tsmiDelete.Enabled = SupportDelete();
                if (tsmiEdit != null) tsmiEdit.Enabled = SupportEdit();
                if (tsmiFillColumn != null)
                {
                    if (ReadOnly)
                    {
                        tsmiFillColumn.Visible = false;
                        tsmiFillColumnWithRewrite.Visible = false;
                    }
                    else
                    {
                        if (ContextMenuStrip.Tag != null)
                        {
                            DataGridViewCell cell = ContextMenuStrip.Tag as DataGridViewCell;
                            if (!DataGrid.GridDefinition.Columns[cell.ColumnIndex].MassReplaceDisabled && dgGrid.SelectedRows.Count > 1)
                            {
                                tsmiFillColumn.Visible = true;
                                tsmiFillColumnWithRewrite.Visible = true;
                                // The item Tag holds a format string: {0} is the column header and
                                // {1} is the trimmed displayed value. If the Tag were "Fill {0}
                                // with {1}" and the header "Price" with the value " 12 ", the text
                                // would read "Fill Price with 12".
                                tsmiFillColumn.Text = String.Format(tsmiFillColumn.Tag.ToString(), dgGrid.Columns[cell.ColumnIndex].HeaderText, cell.FormattedValue.ToString().Trim());
                                tsmiFillColumnWithRewrite.Text = String.Format(tsmiFillColumnWithRewrite.Tag.ToString(), dgGrid.Columns[cell.ColumnIndex].HeaderText, cell.FormattedValue.ToString().Trim());
                            }
                            else
                            {
                                tsmiFillColumn.Visible = false;
                                tsmiFillColumnWithRewrite.Visible = false;
                            }
                        }
                        else
                        {
                            tsmiFillColumn.Visible = false;
                            tsmiFillColumnWithRewrite.Visible = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void gridMenu_Opening(object sender, CancelEventArgs e)
        {
			// Zachytí událost otevření popup menu při klepnutí pravého tlačítka myši na grid a předá ji 
			// do metody GridMenuOpen
            try
            {
                // The virtual GridMenuOpen runs first so the visibility count reflects the current
                // rights and the clicked cell. If no item is left visible, the menu is cancelled
                // instead of opening empty.
                GridMenuOpen(sender, e);

                // Jestliže jsou všechny položky menu nedostupné zabráníme zobrazení menu.
                int visibleItems = getVisibleItemsCount(gridMenu);
                if (visibleItems == 0) e.Cancel = true;
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// Counts the menu items that would be shown. A ToolStripMenuItem counts when Available is
        /// true, even if it is disabled. Separators never count, and any other item type always
        /// counts. For example, a hidden item, a separator and one visible item give 1, and a menu
        /// with only separators gives 0.
        /// </summary>
        private int getVisibleItemsCount(ContextMenuStrip menu)
        {
            int Result = 0;
            
            foreach (object o in menu.Items)
            {
                if (o is ToolStripMenuItem)
                {
                    ToolStripMenuItem menuItem = o as ToolStripMenuItem;
                    if (menuItem.Available) Result++;
                    continue;                    
                }
                if (!(o is ToolStripSeparator)) Result++;
            }

            return Result;
        }

        /// <summary>
        /// A header cell's tooltip is the header text, plus a localized "filtered" suffix when
        /// isColumnFiltered is true, plus a usage hint on a new line. getText falls back to the
        /// given default text. A data cell shows its formatted value, except that boolean values
        /// use localized strings 681 and 682.
        /// </summary>
        private void dgGrid_CellToolTipTextNeeded(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            try
            {
                if (e.ColumnIndex >= 0 && e.RowIndex == -1)
                {
                    e.ToolTipText = dgGrid.Columns[e.ColumnIndex].HeaderText;
                    if (isColumnFiltered(e.ColumnIndex)) e.ToolTipText = e.ToolTipText + " " + getText("DataGrid.ColumnHeader.FilteredSuffix", "(filtrováno)");
                    e.ToolTipText = e.ToolTipText + "\n" + getText("DataGrid.ColumnHeader.ToolTip", "Stiskem seřadit, přetažením změnit pořadí sloupců");
                }

                if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
                {
                    DataGridViewCell cell = dgGrid[e.ColumnIndex, e.RowIndex];
                    if (cell.Value is Boolean)
                        e.ToolTipText = FormatBoolean((Boolean)cell.Value);
                    else
                        if (cell.FormattedValue != null) e.ToolTipText = dgGrid[e.ColumnIndex, e.RowIndex].FormattedValue.ToString();
                }
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private string FormatBoolean(bool value)
        {
            return value ? Infrastructure.LanguageManager.GetString(681) : Infrastructure.LanguageManager.GetString(682);
        }

        /// <summary>
        /// Sets one tooltip for the whole DataGrid from the trimmed formatted value of the cell.
        /// Outside cells, or when the cell value is null, the tooltip is set to an empty string so
        /// the previous text does not linger.
        /// </summary>
        protected virtual void CellToolTipTextNeededForToolTip(object sender, DataGridViewCellToolTipTextNeededEventArgs e)
        {
            try
            {
                if (ToolTip != null)
                {
                    if (e.ColumnIndex > -1 && e.RowIndex > -1 && dgGrid[e.ColumnIndex, e.RowIndex].Value != null)
                        toolTip.SetToolTip(DataGrid, dgGrid[e.ColumnIndex, e.RowIndex].FormattedValue.ToString().Trim());
                    else
                        toolTip.SetToolTip(DataGrid, string.Empty);
                }
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }
        
        /// <summary>
        /// Same logic as CellToolTipTextNeededForToolTip, but driven by mouse cell events.
        /// dgGrid_CellMouseMove calls it each time the pointer reaches a different cell.
        /// </summary>
        protected virtual void CellToolTipTextNeeded(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (ToolTip != null)
                {
                    if (e.ColumnIndex > -1 && e.RowIndex > -1 && dgGrid[e.ColumnIndex, e.RowIndex].Value != null)
                        toolTip.SetToolTip(DataGrid, dgGrid[e.ColumnIndex, e.RowIndex].FormattedValue.ToString().Trim());
                    else
                        toolTip.SetToolTip(DataGrid, string.Empty);
                }
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        /// <summary>
        /// memColumn and memRow remember the last cell handled, so the tooltip and
        /// ContextMenuStrip.Tag change only when the pointer reaches a new cell, not on every move.
        /// Leaving the cell area clears the tag but keeps the remembered position.
        /// </summary>
        private void dgGrid_CellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                if (e.ColumnIndex > -1 && e.RowIndex > -1)
                {
                    if (memColumn != e.ColumnIndex || memRow != e.RowIndex)
                    {
                        CellToolTipTextNeeded(sender, e);

                        ContextMenuStrip.Tag = dgGrid[e.ColumnIndex, e.RowIndex];
                        memColumn = e.ColumnIndex;
                        memRow = e.RowIndex;
                    }
                }
                else
                    ContextMenuStrip.Tag = null;
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void gridMenu_Opened(object sender, EventArgs e)
        {
            try
            {}
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        private void dgGrid_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                // Hovering focuses the grid only when GridCanTakeFocus allows it. It returns false
                // when the control sits in a form that is not the active form, so hovering does
                // not pull focus away from another window. Without a parent form it always returns
                // true.
                if (sender is AVDataGrid && GridCanTakeFocus())
                {
                    AVDataGrid grid = sender as AVDataGrid;
                    grid.Focus();
                }
            }
            catch (Exception ex)
            {
                ProtocolSender.Instance.LogException(ex, Infrastructure);
            }
        }

        protected virtual bool GridCanTakeFocus()
        {
            if (this.ParentForm != null && Form.ActiveForm != ParentForm)
            {
                return false;
            }

            return true;
        }

        private void dgGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only when the left button is held, a press box was recorded, the
            // pointer has left that box, and DragAndDropEnabled is true.
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                if (dragBoxFromMouseDown != Rectangle.Empty && !dragBoxFromMouseDown.Contains(e.X, e.Y))
                {
                    if (DragAndDropEnabled)
                    {
                        DataGridView.HitTestInfo hti = dgGrid.HitTest(e.X, e.Y);

                        // Reselects the rows captured at the press, skipping any index that is no
                        // longer in the grid. The payload below is built from this restored
                        // selection.
                        foreach (DataGridViewRow row in selectedRowCollection)
                        {
                            if (row.Index >= 0 && row.Index < dgGrid.Rows.Count)
                                dgGrid.Rows[row.Index].Selected = true;
                        }

                        if (hti.RowIndex > -1)
                        {
                            DragData data = new DragData();
                            // If the row under the pointer is not selected, only its object is
                            // dragged. Otherwise the objects of all selected rows are dragged.
                            // Either way grid row indexes are used directly as DataCollection
                            // indexes, so the two must stay aligned.
                            if (!dgGrid.SelectedRows.Contains(dgGrid.Rows[hti.RowIndex]))
                            {
                                data.Data = new BaseBusinessObject[1];
                                data.Data[0] = DataCollection[hti.RowIndex];
                            }
                            else
                            {
                                data.Data = new BaseBusinessObject[dgGrid.SelectedRows.Count];
                                for (int i = 0; i < dgGrid.SelectedRows.Count; i++)
                                {

                                    data.Data[i] = DataCollection[DataGrid.SelectedRows[i].Index];
                                }

                            }
                            data.DragName = DragName;

                            // DoDragDrop returns once the drag ends. The grid is then refreshed
                            // when the drop target is null, this control or the grid itself; a
                            // drop on some other target does not refresh it.
                            DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
                            if (!(data.Target != null && data.Target != this) || data.Target == DataGrid) ftcFilter_OnGridRefreshClicked(sender, EventArgs.Empty);
                        }
                    }
                }
            }
        }

        private void dgGrid_MouseLeave(object sender, EventArgs e)
        {}

        private void dgGrid_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            //pokud opouštíme jakoukoliv buňku, tak je smažu
            ContextMenuStrip.Tag = null;
        }

        /// <summary>
        /// Header clicks (row index below 0) are ignored. For a check-box column, the value is
        /// toggled only when the current mouse screen position lies inside the cell's on-screen
        /// rectangle.
        /// </summary>
        private void dgGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
			// zajišťuje aktualizaci dat v datové vrstvě u klepnutí na zaškrtávací políčko v určeném sloupci
            if (e.RowIndex < 0) return;
            DataGridViewColumn dataGridViewColumn = dgGrid.Columns[e.ColumnIndex];
            if (dataGridViewColumn is DataGridViewCheckBoxColumn)
            {
                DataGridViewCell cell = dgGrid[e.ColumnIndex, e.RowIndex];
                Rectangle cellRectangle = dgGrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                Rectangle checkBoxRectangle = cell.GetContentBounds(e.RowIndex);
                Point mousePosition = Control.MousePosition;
                checkBoxRectangle = new Rectangle(cellRectangle.X + checkBoxRectangle.X,
                                                  cellRectangle.Y + checkBoxRectangle.Y,
                                                  checkBoxRectangle.Width,
                                                  checkBoxRectangle.Height);
                if (dgGrid.RectangleToScreen(cellRectangle).Contains(mousePosition))
                {
                    toggleCheckBoxCell(cell);
                }
            }
        }

        /// <summary>
        /// The current value goes through Convert.ToBoolean, where null becomes false, and the
        /// negated value is written and saved at once. DataObjectChanged then runs, and with grid
        /// caching on, the cached entry for that row is removed. Items that are not
        /// BaseBusinessObject are not changed.
        /// </summary>
        private void toggleCheckBoxCell(DataGridViewCell cell)
        {
            int rowIndex = cell.RowIndex;
            IInShopItem item = GetItemFromCollection(rowIndex);

            if (item != null)
            {
                string columnName = cell.OwningColumn.DataPropertyName;
                if (string.IsNullOrEmpty(columnName)) return;
                Object value = item.GetValue(columnName);
                bool boolValue = Convert.ToBoolean(value);
                if (item is BaseBusinessObject)
                {
                    BaseBusinessObject businessObject = item as BaseBusinessObject;
                    businessObject.SetValue(columnName, !boolValue);
                    businessObject.Save();
                    // provede se refresh gridu
                    DataObjectChanged();
                    if (UseGridCache && gridCache != null)
                    {
                        RemoveItemFromGridCache(rowIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Closing the detail area is saved to the settings straight away, so the choice persists.
        /// </summary>
        private void btnDetailOff_Click(object sender, EventArgs e)
        {
            ShowDetailClientArea = false;
            SaveSettings();
        }

        private void btnDetailOn_Click(object sender, EventArgs e)
        {
            // The detail area opens only when the codebook allows it; the same check guards the
            // double click on the bottom panel.
            if (_canShowDetailClientArea)
            {
                ShowDetailClientArea = true;
                SaveSettings();
            }
        }

        private void gpDetail_Resize(object sender, EventArgs e)
        {
            // Centres the button horizontally. For example, a client width of 300 and a button
            // width of 80 give Left = 110.
            btnDetailOff.Left = (gpDetail.ClientSize.Width - btnDetailOff.Width) / 2;
        }

        private void bottomPanel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (_canShowDetailClientArea)
            {
                ShowDetailClientArea = true;
                SaveSettings();
            }
        }

        private void gpBackground_Resize(object sender, EventArgs e)
        {
            // Centres the show-detail button in the same way, but uses the panel's full Width
            // instead of its ClientSize width.
            btnDetailOn.Left = (gpBackground.Width - btnDetailOn.Width) / 2;
        }
        #endregion
        #endregion

        #region Properties
        #region Storage options
        /// <summary>
        /// The setter stores the color and also pushes it to the filter toolbar, so the two never
        /// disagree.
        /// </summary>
        public Color ActiveFilterColor
        {
            get
            {
                return _activeFilterColor;
            }
            set
            {
                _activeFilterColor = value;
                ftcFilter.ActiveFilterColor = _activeFilterColor;
            }
        }
        #endregion
        #endregion

        #region private void ftcFilter_OnFastFilterDeleteClicked(object sender, EventArgs e)
        /// <summary>
        /// Null and built-in fast filters cannot be deleted, and the user must confirm with Yes.
        /// The filter is deleted through the FilterManager held in the infrastructure, then removed
        /// from the toolbar list, which is refreshed. The outer finally restores the default cursor
        /// even after an early return or a logged exception.
        /// </summary>
        private void ftcFilter_OnFastFilterDeleteClicked(object sender, EventArgs e)
        {
           #region UserHelp
            ////Delete FastFilter
            ////
            ////Obsahuje kod pro odstraneni rychleho filtru ze seznamu.
            #endregion

            #region Implementation
            try
            {
                try
                {
                    FastFilter filter = ftcFilter.SelectedFastFilter;
                    if (filter == null || filter.BuiltIn) return;
                    if (StandardHTMLDialog.Show(infrastructure.LanguageManager.GetString(this, "FastFilter.CaptionDelete"), string.Format(infrastructure.LanguageManager.GetString(this, "FastFilter.ConfirmDelete"), filter.Name), MessageBoxButtons.YesNo, MessageBoxIcon.Question, infrastructure.LanguageManager) != DialogResult.Yes) return;
                    Cursor.Current = Cursors.WaitCursor;
                    FilterManager filterManager = (FilterManager)infrastructure.GetObjectFromHashtable(DesignerInfrastructure.ObjectIdentifier.FilterManager);
                    filterManager.DeleteFilter(filter.Filter);
                    ftcFilter.FastFilters.Remove(filter);
                    ftcFilter.UpdateFastFilters();
                }
                catch (Exception ex)
                {
                    ProtocolSender.Instance.LogException(ex, Infrastructure);
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            #endregion
        }
        #endregion

        #region Key Events

        #region Ovládání pomocí klávesnice - nyní moc klávesnicových zkratek nepoužíváme, nepotřebujeme je.

        private void btnCloseInfo_Click(object sender, EventArgs e)
        {
            InfoPanelVisible = false;
        }

        /// <summary>
        /// Toggles the info panel, while btnCloseInfo_Click only hides it.
        /// </summary>
        private void btnShowInfoPanel_Click(object sender, EventArgs e)
        {
            InfoPanelVisible = !InfoPanelVisible;
        }

        private void gpDetail_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Passes the detail panel's current height to setDetailHeight.
            setDetailHeight(gpDetail.Height);
        }

        //pokud se změní velikost okna, musí si designy upravit velikost svého detailu
        private void BaseCodebook_Resize(object sender, EventArgs e)
        {
            adjustOversizedDetailPanel();
        }

        private void BaseCodebook_Enter(object sender, EventArgs e)
        {
        }

        private void dgGrid_Enter(object sender, EventArgs e)
        {
        }
        #endregion

        #region With Help Topics

        private void infoPanel_LinkClicked(object sender, EventArgs e)
        {
            // Help opens only when a topic is set and the infrastructure exists. Otherwise the
            // click does nothing.
            if (!String.IsNullOrEmpty(HelpTopic) && infrastructure != null)
            {
                infrastructure.InterModuleMethodInvoker.InvokeModuleMethod(new Guid("{88f9b369-720f-4483-ab45-06c92c4941aa}"), "ShowHelp", HelpTopic);
            }
        }

        #endregion

        /// <summary>
        /// Metoda postará implementaci konkrétního heslovníku o přegenerování detailu
        /// </summary>
        /// <param name="obj"></param>
        protected virtual void ReloadObjectDetail(BaseBusinessObject obj)
        { 
        }

        /// <summary>
        /// Runs in a fixed order. First the detail is reloaded, then every dependent module gets a
        /// "LazyRefresh" call through the ModuleManager, and last AfterObjectEdited lets a derived
        /// codebook react. With no dependent modules, only the two virtual hooks run.
        /// </summary>
        private void MasterEditForm_ObjectUpdatedEvent(BaseBusinessObject item)
        {
            ReloadObjectDetail(item);

            if (DependentModules != null)
            {
                foreach (var guid in DependentModules)
                    Infrastructure.ModuleManager.InvokeModuleMethod(guid, false, "LazyRefresh");
            }

            AfterObjectEdited(item);
        }

        /// <summary>
        /// Voláno druhým v pořadí po vstoupení do obsluhy události ObjectUpdatedEvent, je-li editován některý z objektů dat grigu v heslovníku,
        /// v němž je přetížení této metody definováno.
        /// </summary>
        /// <param name="item">Instance objektu, který je přebírán do heslovníku.</param>
        protected virtual void AfterObjectEdited(BaseBusinessObject item)
        {
        }

        #endregion

        #endregion

    }
}
