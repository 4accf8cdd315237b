/*
 * The tests open the example program's codebook form over a fresh copy of the data folder, reach
 * its private controls by reflection, and press them or raise their protected On handlers. Modal
 * boxes are answered by a timer in Answer, and what was persisted is checked by reading the Level
 * table through a new DBEngine. Parallel runs are off because Answer clicks every modal form of
 * the process and several tests move the pointer or the focus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quaretix.InShop.BusinessLayer;
using Quaretix.InShop.DatabaseLayer;
using Quaretix.InShop.Designer.Codebooks;
using Quaretix.InShop.Designer.Example;
using Quaretix.InShop.Designer.Filters;
using Quaretix.InShop.Designer.GUI.Components;
using Quaretix.InShop.Designer.Modules;
using Quaretix.InShop.Designer.Stubs;
using Quaretix.InShop.Designer.View;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Records what the codebook hands to the host's modules.
public class Recorder
{
    public List<string> Calls = new List<string>();
    public void RunExchangeFromAgend(string type, bool all, int direction) { Calls.Add($"{type} {all} {direction}"); }
    /// <summary>
    /// A null uids formats as empty text, so "Level  False" with two spaces records a call without
    /// uids; an array would show its type name instead.
    /// </summary>
    public void UploadSelectedData(string type, string[] uids, bool all) { Calls.Add($"{type} {uids} {all}"); }
    public void ShowHelp(string topic) { Calls.Add(topic); }
    public void LazyRefresh() { Calls.Add("lazy"); }
}

// Each test runs the example's form over a copy of its data folder.
public class CodebookTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and its own
    /// form.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    readonly DesignerInfrastructure infra;
    readonly Form form;
    readonly BaseCodebook level;
    readonly DataGridView grid;
    readonly Recorder recorder = new Recorder();

    public CodebookTests()
    {
        Directory.CreateDirectory(dir);
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"))) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        infra = Program.CreateInfrastructure(dir);
        (form, level) = Open();
        grid = level.DataGrid;
    }

    public void Dispose()
    {
        form.Dispose();
        Directory.Delete(dir, true);
    }

    (Form, BaseCodebook) Open()
    {
        Form f = Program.CreateForm(infra);
        f.Show();
        // DoEvents runs the messages queued by Show before the codebook is looked for; Find with
        // true searches nested controls, and [0] throws if no control is named Level.
        Application.DoEvents();
        return (f, (BaseCodebook)f.Controls.Find("Level", true)[0]);
    }

    /// <summary>
    /// GetField with NonPublic sees only fields declared on the runtime type itself, not the
    /// private fields of its base classes, and a missing field gives null.
    /// </summary>
    static object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(o);
    // A control of the codebook or of its filter toolbar.
    T Find<T>(string name) => (T)(Field(level, name) ?? Field(Field(level, "ftcFilter"), name));
    /// <summary>
    /// PerformClick is found by reflection because buttons and tool strip items share no type that
    /// declares it.
    /// </summary>
    void Press(string name) => Find<object>(name).GetType().GetMethod("PerformClick").Invoke(Find<object>(name), null);
    /// <summary>
    /// Calls a protected handler such as OnCellMouseMove, matched by name and by the runtime type
    /// of args.
    /// </summary>
    static void Raise(object o, string name, object args) => o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { args.GetType() }, null).Invoke(o, new[] { args });
    /// <summary>
    /// The arguments are the column, then the row, then the cell-local point 1,1, with one click of
    /// the given button.
    /// </summary>
    void Cell(string on, int column, int row, MouseButtons button = MouseButtons.Left) => Raise(grid, on, new DataGridViewCellMouseEventArgs(column, row, 1, 1, new MouseEventArgs(button, 1, 1, 1, 0)));
    void Select(params int[] rows) { grid.ClearSelection(); foreach (int row in rows) grid.Rows[row].Selected = true; }
    /// <summary>
    /// The menu is not shown; true means the codebook's Opening handler left Cancel false, and the
    /// Available or Enabled state of its items can then be read.
    /// </summary>
    bool Opens() { var args = new CancelEventArgs(); Raise(Find<ContextMenuStrip>("gridMenu"), "OnOpening", args); return !args.Cancel; }
    /// <summary>
    /// A new engine reads the saved table rather than the form's copy, so this shows what was
    /// persisted.
    /// </summary>
    List<Level> Stored() => new DBEngine(dir).GetTable(typeof(Level), true).Cast<Level>().ToList();
    string Status => Find<ToolStripStatusLabel>("lblStatus").Text;
    /// <summary>
    /// Deletes the first stored Level through a separate engine, and the open form keeps showing it
    /// until it reloads.
    /// </summary>
    void RemoveFirstStored() { var engine = new DBEngine(dir); engine.GetTable(typeof(Level), false).RemoveAt(0); engine.SaveTable(typeof(Level)); }

    // Presses the button of answer on each modal form that act opens; returns the forms' texts.
    static List<string> Answer(DialogResult answer, Action act)
    {
        var texts = new List<string>();
        // A Windows Forms timer ticks on the UI thread while the modal loop started by act pumps
        // messages, so it can reach the box that act is waiting on.
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
            {
                // The texts are those of the form's direct controls joined by '|', so a message
                // label is included, and tests check it with Contains.
                texts.Add(string.Join("|", f.Controls.Cast<Control>().Select(c => c.Text)));
                // Buttons are looked for one level down, inside the form's panels, and First
                // throws if no button there has the answer's result.
                f.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<Button>().First(b => b.DialogResult == answer).PerformClick();
            }
        };
        timer.Start();
        act();
        timer.Dispose();
        return texts;
    }

    [Fact]
    public void ShowsItemsQuickFiltersAndSavedDetailSetting()
    {
        Press("btnDetailOn");
        // The second form reads the detail setting that pressing btnDetailOn in the first form
        // saved.
        var (second, again) = Open();
        Assert.Equal(5, again.DataGrid.RowCount);
        Assert.Equal("Nadzemní podlaží", again.DataGrid[0, 0].Value);
        Assert.Equal(new[] { "Aktivní", "Podlaží" }, Find<ComboBox>("cbFastFilters").Items.Cast<FastFilter>().Select(f => f.Name));
        Assert.True(again.ShowDetailClientArea);
        second.Dispose();
    }

    [Fact]
    public void FilterReloadsWhileToggleIsOnAndQuickFilterAlways()
    {
        level.PageSize = 10;
        level.PageNumber = 3;
        // Typing the filter resets the page to 0 but keeps all five rows until the toggle applies
        // it, and the match ignores case.
        Find<TextBox>("txtFilter").Text = "PODLAŽÍ";
        Assert.Equal(0, level.PageNumber);
        Assert.Equal(5, grid.RowCount);
        Find<CheckBox>("btnActivateFilter").Checked = true;
        Assert.Equal("Nadzemní podlaží", grid[0, 0].Value);
        Assert.Equal(1, grid.RowCount);
        Find<CheckBox>("btnActivateFilter").Checked = false;
        level.PageNumber = 3;
        // A quick filter applies at once with the toggle off, leaving three rows, and it also
        // resets the page.
        Find<ComboBox>("cbFastFilters").SelectedIndex = 0;
        Assert.Equal(0, level.PageNumber);
        Assert.Equal(3, grid.RowCount);
    }

    [Fact]
    public void DeletesAConfirmedUserQuickFilterOnly()
    {
        var combo = Find<ComboBox>("cbFastFilters");
        Action delete = () => Press("btnDeleteFastFilter");
        // With nothing selected, and then with the first entry selected, pressing delete asks
        // nothing, so Answer returns no text.
        Assert.Empty(Answer(DialogResult.Yes, delete));
        combo.SelectedIndex = 0;
        Assert.Empty(Answer(DialogResult.Yes, delete));
        combo.SelectedIndex = 1;
        Answer(DialogResult.No, delete);
        Assert.Equal(2, combo.Items.Count);
        Assert.Contains("Opravdu smazat rychlý filtr \"Podlaží\"?", Answer(DialogResult.Yes, delete).Single());
        Assert.Equal(new[] { "Aktivní" }, combo.Items.Cast<FastFilter>().Select(f => f.Name));
        // A fresh FilterManager over the saved table finds one filter of Level left.
        Assert.Single(new FilterManager(new DBEngine(dir)).GetFilters("Level"));
    }

    [Fact]
    public void RefreshReloadsTheTable()
    {
        // The row removed behind the form's back disappears only after the refresh, leaving four
        // rows with Suterén first.
        RemoveFirstStored();
        Press("btnRefresh");
        Assert.Equal(4, grid.RowCount);
        Assert.Equal("Suterén", grid[0, 0].Value);
    }

    [Fact]
    public void ImportsCsvAndXmlOrHidesImportWhenReadOnly()
    {
        Press("importDataInCSVFormatToolStripMenuItem");
        Press("importDataInXMLFormatToolStripMenuItem");
        // The two imports add three rows in all, at rows 5 to 7.
        Assert.Equal(new[] { "Mezipatro", "Technické podlaží", "Garáž" }, Enumerable.Range(5, 3).Select(row => grid[0, row].Value));
        // New items are marked changed and get 36-character UIDs, the length of a Guid string with
        // hyphens.
        Assert.True(Stored().Skip(5).All(l => l.ChangedAndNotSend && l.UID.Length == 36));
        level.ReadOnly = true;
        Press("importDataInCSVFormatToolStripMenuItem");
        // Read-only hides the import button, and pressing the CSV import again stores nothing, so
        // eight items remain.
        Assert.False(Find<ToolStripItem>("btnImport").Visible);
        Assert.Equal(8, Stored().Count);
    }

    [Fact]
    public void MassReplaceCopiesToSelectedRowsOrInforms()
    {
        Select(0);
        Assert.Contains("Pro hromadnou náhradu vyberte alespoň dva řádky.", Answer(DialogResult.OK, () => Press("btnMassReplace")).Single());
        Select(0, 2);
        // With rows 0 and 2 selected, row 2 takes row 0's Name, and row 1 is left as it was.
        Press("btnMassReplace");
        Assert.Equal(new[] { "Nadzemní podlaží", "Suterén", "Nadzemní podlaží" }, Stored().Take(3).Select(l => l.Name));
    }

    [Fact]
    public void FillColumnIsOfferedOverACellOfTwoSelectedRows()
    {
        var fill = Find<ToolStripMenuItem>("tsmiFillColumn");
        Select(0, 1);
        // Opens runs first, so the menu's Opening handler sets Available before it is read; with
        // no cell hovered, fill is not offered.
        Assert.False(Opens() && fill.Available);
        Cell("OnCellMouseMove", 0, 1);
        Assert.True(Opens() && fill.Available);
        Assert.Equal("Doplnit do prázdných ve sloupci Název hodnotu \"Suterén\"", fill.Text);
        level.ReadOnly = true;
        Assert.False(Opens() && fill.Available);
        level.ReadOnly = false;
        // Hovering column 2 of the same row does not offer fill, and neither does hovering with
        // only one row selected.
        Cell("OnCellMouseMove", 2, 1);
        Assert.False(Opens() && fill.Available);
        Select(1);
        Cell("OnCellMouseMove", 0, 1);
        Assert.False(Opens() && fill.Available);
        Select(0, 1);
        // Row 0's Name is not empty, so plain fill leaves it, while the rewrite variant overwrites
        // it with Suterén.
        fill.PerformClick();
        Assert.Equal("Nadzemní podlaží", Stored()[0].Name);
        Press("tsmiFillColumnWithRewrite");
        Assert.Equal("Suterén", Stored()[0].Name);
    }

    [Fact]
    public void SearchSelectsTheFoundCellOrTellsWhy()
    {
        Find<TextBox>("txtSearch").Text = "podkr";
        Press("btnSearch");
        Assert.Equal(3, grid.CurrentCell.RowIndex);
        Assert.Equal("Text byl nalezen ve sloupci Název.", Status);
        // Searching again from row 3 finds no further match and shows a box, which is answered
        // with OK.
        Assert.Contains("Text \"podkr\" nebyl nalezen.", Answer(DialogResult.OK, () => Press("btnSearch")).Single());
        grid.CurrentCell = grid[0, 0];
        // BeginInvoke queues the stop until messages are pumped during the search, so the search
        // is interrupted and the current cell stays at row 0.
        level.BeginInvoke((Action)(() => Press("btnStop")));
        Press("btnSearch");
        Assert.Equal("Hledání bylo přerušeno.", Status);
        Assert.Equal(0, grid.CurrentCell.RowIndex);
    }

    [Fact]
    public void PaintsRowStateAndOverlay()
    {
        var states = new int[2, 5];
        level.DataGrid.OnPaintCellStateBitmap += (s, e) => states[0, e.RowID] = e.State;
        level.DataGrid.OnPaintCellOverlayBitmap += (s, e) => states[1, e.RowID] = e.State;
        grid.Refresh();
        // Cast walks the 2×5 array row by row: the states of rows 0 to 4 are 0, 1, 2, 3, 0, then
        // the overlays are 0, 1, -1, 0, -1.
        Assert.Equal(new[] { 0, 1, 2, 3, 0, 0, 1, -1, 0, -1 }, states.Cast<int>());
    }

    [Fact]
    public void ExchangeButtonsReachTheExchangeModule()
    {
        // The recorder is reachable only by the name Exchange, since its Guid is new.
        infra.ModuleManager.RegisterModule(Guid.NewGuid(), "Exchange", recorder);
        foreach (string item in new[] { "tsSync", "tsSendChanges", "tsSendSelected", "tsSendAll", "tsDownloadChanges", "tsDownloadAll" }) Press(item);
        // Sync passes direction 0, the sends 1 and the downloads 2; all is true only for send all
        // and download all, and send selected passes no uid array.
        Assert.Equal(new[] { "Level False 0", "Level False 1", "Level  False", "Level True 1", "Level False 2", "Level True 2" }, recorder.Calls);
    }

    [Fact]
    public void ContextMenuSelectsTheRowAndDoesItsWork()
    {
        Cell("OnCellMouseDown", 0, 2, MouseButtons.Right);
        Assert.Equal(new[] { 2 }, grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index));
        grid.Rows[3].Selected = true;
        // A right click on a row that is already selected keeps both selected rows.
        Cell("OnCellMouseDown", 0, 3, MouseButtons.Right);
        Assert.True(Opens() && Find<ToolStripItem>("tsmiDelete").Enabled && grid.SelectedRows.Count == 2);
        Answer(DialogResult.Yes, () => Press("tsmiDelete"));
        Answer(DialogResult.OK, () => Press("tsmiAdd"));
        // Rows 2 and 3, L-0003 and L-0004, were deleted, and the added item comes after L-0005.
        Assert.Equal(new[] { "L-0001", "L-0002", "L-0005" }, Stored().Take(3).Select(l => l.UID));
        Assert.True(Stored()[3].ChangedAndNotSend && grid.RowCount == 4);
        level.ReadOnly = true;
        // Read-only disables add, edit and delete but the menu still opens; with all three hidden,
        // Opening is cancelled.
        Assert.True(Opens());
        Assert.False(Find<ToolStripItem>("tsmiAdd").Enabled || Find<ToolStripItem>("tsmiEdit").Enabled || Find<ToolStripItem>("tsmiDelete").Enabled);
        foreach (string item in new[] { "tsmiAdd", "tsmiEdit", "tsmiDelete" }) Find<ToolStripItem>(item).Visible = false;
        Assert.False(Opens());
    }

    [Fact]
    public void TooltipsShowHeaderCellAndBoolean()
    {
        Func<int, int, string> tip = (column, row) =>
        {
            // Mono's arguments take the row before the column.
            var args = (DataGridViewCellToolTipTextNeededEventArgs)Activator.CreateInstance(typeof(DataGridViewCellToolTipTextNeededEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "", row, column }, null);
            Raise(grid, "OnCellToolTipTextNeeded", args);
            return args.ToolTipText;
        };
        // Row -1 is the header: its tip is the column name and a hint, with (filtrováno) added
        // while the filter toggle is on.
        Assert.Equal("Název\nStiskem seřadit, přetažením změnit pořadí sloupců", tip(0, -1));
        Find<CheckBox>("btnActivateFilter").Checked = true;
        Assert.StartsWith("Název (filtrováno)\n", tip(0, -1));
        // Cell tips give the value, and the boolean column gives Ano or Ne; row 2 of that column
        // is false.
        Assert.Equal(new[] { "Suterén", "Ano", "Ne" }, new[] { tip(0, 1), tip(1, 0), tip(1, 2) });
    }

    [Fact]
    public void DraggingRowsHandsTheItemsAndRefreshesAfterADropOnTheGrid()
    {
        DragData dropped = null;
        grid.AllowDrop = true;
        grid.DragEnter += (s, e) => e.Effect = DragDropEffects.Copy;
        grid.DragDrop += (s, e) => { dropped = (DragData)e.Data.GetData(typeof(DragData)); dropped.Target = grid; };
        // Reading the pointer waits for the X server, so the grid's answer is in before the drop.
        level.QueryContinueDrag += (s, e) => { _ = Cursor.Position; e.Action = DragAction.Drop; };
        // The stored row removed first shows up only if the drop makes the grid reload, hence four
        // rows at the end.
        RemoveFirstStored();
        // The grid has not reloaded yet, so rows 1 and 3 still hold L-0002 and L-0004.
        Select(1, 3);
        Rectangle row = grid.GetRowDisplayRectangle(3, true);
        Point point = grid.PointToScreen(new Point(row.X + 150, row.Y + 5));
        // Mono's drag loop goes on at each motion of the pointer; it drags once a process.
        var mover = Process.Start("bash", $"-c \"for x in 0 1 2 3 4 5; do sleep 0.5; xdotool mousemove $(({point.X} + x)) {point.Y}; done\"");
        // A press, then a move 20 pixels to the right, starts the drag, and Raise returns only
        // once the drag loop has ended.
        Raise(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, row.X + 70, row.Y + 5, 0));
        Raise(grid, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, row.X + 90, row.Y + 5, 0));
        mover.Kill();
        Assert.Equal(new[] { "L-0002", "L-0004" }, dropped.Data.Cast<Level>().Select(l => l.UID).OrderBy(u => u));
        Assert.Equal("Level", dropped.DragName);
        Assert.Equal(4, grid.RowCount);
    }

    [Fact]
    public void CheckBoxClickTogglesSavesAndRepaints()
    {
        level.UseGridCache = true;
        Assert.Equal(false, grid[1, 2].Value);
        Rectangle cell = grid.GetCellDisplayRectangle(1, 2, true);
        Cursor.Position = grid.PointToScreen(new Point(cell.X + 5, cell.Y + 5));
        // After the click, both the stored item and the cached grid value read true.
        Raise(grid, "OnCellContentClick", new DataGridViewCellEventArgs(1, 2));
        Assert.True(Stored()[2].Active);
        Assert.Equal(true, grid[1, 2].Value);
    }

    [Fact]
    public void DetailAreaShowsOnlyWhenAllowedAndKeepsWithin()
    {
        var detail = Find<Panel>("gpDetail");
        Action doubleClick = () => Raise(Find<Panel>("bottomPanel"), "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0));
        level.CanShowDetailClientArea = false;
        Press("btnDetailOn");
        // While the area may not be shown, neither the button nor a double click on the bottom
        // panel shows it.
        doubleClick();
        Assert.False(level.ShowDetailClientArea);
        level.CanShowDetailClientArea = true;
        doubleClick();
        Assert.True(level.ShowDetailClientArea && detail.Visible);
        detail.Height = 5000;
        Raise(detail, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, 1, 1, 0));
        // After the oversized detail is double-clicked, the grid is left 60 pixels high.
        Assert.Equal(60, grid.Height);
        Press("btnDetailOff");
        var settings = new DBEngine(dir).GetTable(typeof(CodebookSettings), true).Cast<CodebookSettings>().Single(s => s.Name == "Level");
        Assert.False(level.ShowDetailClientArea || settings.ShowDetail);
        // Switching off saves ShowDetail as false and the current detail height in the Level row
        // of CodebookSettings.
        Assert.Equal(detail.Height, settings.DetailHeight);
        var on = Find<Button>("btnDetailOn");
        // The on button is centred with integer division; for example, a 400-pixel background and
        // a 24-pixel button give 188.
        Assert.Equal((Find<Panel>("gpBackground").Width - on.Width) / 2, on.Left);
    }

    [Fact]
    public void InfoPanelShowsHidesAndOpensHelp()
    {
        infra.ModuleManager.RegisterModule(HelpModule.Id, "Help", recorder);
        Press("btnShowInfoPanel");
        Assert.True(level.InfoPanelVisible);
        Press("btnCloseInfo");
        Assert.False(level.InfoPanelVisible);
        // The link is passed as null, and the click asks the help module for the topic
        // Codebook.Level.
        Raise(Find<LinkLabel>("infoPanel"), "OnLinkClicked", new LinkLabelLinkClickedEventArgs(null));
        Assert.Equal(new[] { "Codebook.Level" }, recorder.Calls);
    }

    [Fact]
    public void EditSavesAndRefreshesDependentModules()
    {
        infra.ModuleManager.RegisterModule(Program.PropertiesModuleId, "Properties", recorder);
        Select(4);
        // The edit dialog is answered with OK; the item is saved as changed, and the Properties
        // module gets one LazyRefresh.
        Answer(DialogResult.OK, () => Press("tsmiEdit"));
        Assert.True(Stored()[4].ChangedAndNotSend);
        Assert.Equal(new[] { "lazy" }, recorder.Calls);
    }

    [Fact]
    public void ActiveFilterColorColoursTheFilterWhileOn()
    {
        level.ActiveFilterColor = Color.Red;
        Find<CheckBox>("btnActivateFilter").Checked = true;
        Assert.Equal(Color.Red, Find<TextBox>("txtFilter").BackColor);
    }

    [Fact]
    public void GridTakesFocusOnlyWhileItsFormIsActive()
    {
        // With no window manager, Mono activates the form that X gives the input focus.
        Action<Form> activate = f => { Process.Start("xdotool", "windowfocus --sync " + f.Handle).WaitForExit(); Application.DoEvents(); };
        using (Form other = new Form())
        {
            other.Show();
            activate(other);
            Raise(grid, "OnMouseEnter", EventArgs.Empty);
            Assert.False(grid.Focused);
        }
        activate(form);
        Raise(grid, "OnMouseEnter", EventArgs.Empty);
        Assert.True(grid.Focused);
    }

    [Fact]
    public void InvokerThrowsForAnUnknownModuleOrMethodAndManagerMaySkipIt()
    {
        Assert.Throws<ArgumentException>(() => infra.InterModuleMethodInvoker.InvokeModuleMethod("Nic", "LazyRefresh"));
        Assert.Throws<MissingMethodException>(() => infra.InterModuleMethodInvoker.InvokeModuleMethod("Exchange", "Nic"));
        // A new Guid is never registered, so with required false the call is skipped and null is
        // returned.
        Assert.Null(infra.ModuleManager.InvokeModuleMethod(Guid.NewGuid(), false, "LazyRefresh"));
    }
}
