/*
 * A toolbar that lays out, in one row, a quick filter list with a delete button, an own filter
 * made of a column, a text and a toggle, a search box with search and stop buttons, and refresh
 * and mass replace buttons. It does no filtering itself: each control change is raised as an
 * event. The owner reads SelectedFastFilter, CurrentFilter and ActivateFilterButtonState when it
 * applies filters. The owner sets FilterColumns and fills FastFilters, then calls
 * UpdateFastFilters to show them.
 */
namespace Quaretix.InShop.Designer.GUI.Components
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Quaretix.InShop.Designer.Filters;

    public class FilterToolbarControl : UserControl
    {
        /// <summary>
        /// Passed with OnSearchClick; handlers receive it as plain EventArgs and must cast to read
        /// SearchText.
        /// </summary>
        public class SearchEventArgs : EventArgs
        {
            public string SearchText { get; set; }
        }

        private readonly ComboBox cbFastFilters = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 130 };
        private readonly Button btnDeleteFastFilter = new Button { Text = "Smazat filtr", AutoSize = true };
        private readonly ComboBox cbColumn = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
        private readonly TextBox txtFilter = new TextBox { Width = 120 };
        private readonly CheckBox btnActivateFilter = new CheckBox { Text = "Filtrovat", Appearance = Appearance.Button, AutoSize = true };
        private readonly TextBox txtSearch = new TextBox { Width = 120 };
        private readonly Button btnSearch = new Button { Text = "Hledat", AutoSize = true };
        private readonly Button btnStop = new Button { Text = "Zastavit", AutoSize = true };
        private readonly Button btnRefresh = new Button { Text = "Obnovit", AutoSize = true };
        private readonly Button btnMassReplace = new Button { Text = "Hromadná náhrada", AutoSize = true };
        /// <summary>
        /// Background of the filter text box while the own filter is active.
        /// </summary>
        private Color activeFilterColor = Color.LightYellow;

        public event EventHandler OnFilterChanged;
        public event EventHandler OnFastFilterChanged;
        public event EventHandler OnFastFilterDeleteClicked;
        public event EventHandler OnGridRefreshClicked;
        public event EventHandler OnGridMassReplaceClicked;
        public event EventHandler OnSearchClick;
        public event EventHandler OnSearchStop;

        public FilterToolbarControl()
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
            panel.Controls.AddRange(new Control[] { new Label { Text = "Rychlý filtr:", AutoSize = true, Anchor = AnchorStyles.Left }, cbFastFilters, btnDeleteFastFilter, cbColumn, txtFilter, btnActivateFilter, txtSearch, btnSearch, btnStop, btnRefresh, btnMassReplace });
            Controls.Add(panel);
            Height = 31;
            cbFastFilters.SelectedIndexChanged += (sender, e) => Raise(OnFastFilterChanged, e);
            btnDeleteFastFilter.Click += (sender, e) => Raise(OnFastFilterDeleteClicked, e);
            cbColumn.SelectedIndexChanged += (sender, e) => Raise(OnFilterChanged, e);
            // Fires on each keystroke, as does each change of column or toggle, so handlers see
            // every edit of the own filter.
            txtFilter.TextChanged += (sender, e) => Raise(OnFilterChanged, e);
            btnActivateFilter.CheckedChanged += (sender, e) =>
            {
                // The colour is updated before the event, so the box already shows the new state
                // when handlers run.
                UpdateFilterColor();
                Raise(OnFilterChanged, e);
            };
            btnSearch.Click += (sender, e) => Raise(OnSearchClick, new SearchEventArgs { SearchText = txtSearch.Text });
            btnStop.Click += (sender, e) => Raise(OnSearchStop, e);
            btnRefresh.Click += (sender, e) => Raise(OnGridRefreshClicked, e);
            btnMassReplace.Click += (sender, e) => Raise(OnGridMassReplaceClicked, e);
        }

        /// <summary>
        /// Changes to this list are not shown until UpdateFastFilters is called.
        /// </summary>
        public List<FastFilter> FastFilters { get; } = new List<FastFilter>();

        public FastFilter SelectedFastFilter
        {
            // Null while nothing is selected.
            get { return cbFastFilters.SelectedItem as FastFilter; }
        }

        public bool ActivateFilterButtonState
        {
            get { return btnActivateFilter.Checked; }
        }

        public Color ActiveFilterColor
        {
            get { return activeFilterColor; }
            set
            {
                activeFilterColor = value;
                // Applies at once if the own filter is already active.
                UpdateFilterColor();
            }
        }

        public Filter CurrentFilter
        {
            get
            {
                ColumnDefinition column = cbColumn.SelectedItem as ColumnDefinition;
                // Built anew on each read from the selected column's property name and the text,
                // whether or not the toggle is checked; null without a selected column.
                return column == null ? null : new Filter { Column = column.PropertyName, Text = txtFilter.Text };
            }
        }

        public IEnumerable<ColumnDefinition> FilterColumns
        {
            set
            {
                cbColumn.Items.Clear();
                cbColumn.Items.AddRange(value.ToArray());
                // The first column is selected so CurrentFilter has a column from the start.
                if (cbColumn.Items.Count > 0) cbColumn.SelectedIndex = 0;
            }
        }

        public void UpdateFastFilters()
        {
            // Clearing also drops the current selection, so SelectedFastFilter is null until the
            // user picks again.
            cbFastFilters.Items.Clear();
            cbFastFilters.Items.AddRange(FastFilters.ToArray());
        }

        private void UpdateFilterColor()
        {
            txtFilter.BackColor = btnActivateFilter.Checked ? activeFilterColor : SystemColors.Window;
        }

        private void Raise(EventHandler handler, EventArgs e)
        {
            // An event with no handlers is simply skipped.
            if (handler != null) handler(this, e);
        }
    }
}
