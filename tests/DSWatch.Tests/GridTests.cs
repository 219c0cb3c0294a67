/*
 * Drives the grid page of the watch window opened on the Order table of the Shop data (3 rows). It
 * checks the rows the grid's binding exposes, and the status bar's counts, after row state
 * filters, row filter expressions and tab switches. xUnit builds a fresh instance for each test,
 * and Watch.Open first disposes any forms left open. So each test gets its own window with the
 * Order tab selected.
 */
using System.Data;
using System.Windows.Forms;
using Xunit;

namespace DSWatch.Tests
{
    public class GridTests
    {
        private readonly DatasetWatchFrm form;
        private readonly TabControl tabs;
        private readonly StatusBar status;

        public GridTests()
        {
            string message;
            form = Watch.Open("Form1.cs", "ds.Tables[\"Order\"]", Watch.Shop(new DataSet()), out message);
            tabs = Watch.Find<TabControl>(form);
            status = Watch.Find<StatusBar>(form);
        }

        private EnhancedGrid Grid
        {
            // The grid is the first control of whichever tab is selected, so this follows tab
            // switches.
            get { return (EnhancedGrid)tabs.SelectedTab.Controls[0]; }
        }

        private int RowsShown()
        {
            // Counts the rows that the grid's currency manager exposes for its data source and
            // member, which is what the filters leave visible.
            return Grid.grid.BindingContext[Grid.grid.DataSource, Grid.grid.DataMember].Count;
        }

        /// <summary>
        /// Opens the filter panel, types the expression and presses the named button, so the same
        /// steps serve both apply and clear.
        /// </summary>
        private void Filter(string expression, string button)
        {
            Watch.Find<Button>(Grid, "rowFilterButton").PerformClick();
            Watch.Find<TextBox>(Grid, "rowFilterExpression").Text = expression;
            Watch.Find<Button>(Grid, button).PerformClick();
        }

        [Fact]
        public void RowStateFilterShowsJustThoseRows()
        {
            ComboBox rowState = Watch.Find<ComboBox>(Grid, "rowStateFilter");

            // Order's rows were added and never accepted, so they are in the Added state: none is
            // Deleted, and all 3 are CurrentRows.
            rowState.SelectedItem = "Deleted";
            Assert.Equal(0, RowsShown());
            Assert.Equal("Table : Order, Rows : 3, Shown : 0, Hidden : 3", status.Text);

            rowState.SelectedItem = "CurrentRows";
            Assert.Equal(3, RowsShown());
            Assert.Equal("Table : Order, Rows : 3, Shown : 3, Hidden : 0", status.Text);
        }

        [Fact]
        public void RowFilterPanelOpensInsideTheGridAndFiltersTheRows()
        {
            Panel panel = Watch.Find<Panel>(Grid, "filterPanel");
            Watch.Find<Button>(Grid, "rowFilterButton").PerformClick();
            Assert.True(panel.Visible);
            Assert.InRange(panel.Top, 0, Grid.Height - panel.Height);
            Watch.Find<Button>(Grid, "cancelButton").PerformClick();
            Assert.False(panel.Visible);

            Filter("OrderId <> '11'", "applyFilterButton");
            Assert.Equal(2, RowsShown());
            Assert.Equal("Table : Order, Rows : 3, Shown : 2, Hidden : 1", status.Text);
            Assert.False(panel.Visible);

            // An empty expression and an incomplete one each raise a message box, which Closing
            // reads and closes. The earlier filter must stay in force, still leaving 2 rows.
            Assert.Equal("Please enter a row filter expression", Watch.Closing(() => Filter("", "applyFilterButton")));
            Assert.StartsWith("There was a problem applying the row filter", Watch.Closing(() => Filter("OrderId <>", "applyFilterButton")));
            Assert.Equal(2, RowsShown());
            // Leaving the tab and returning must rebuild the status text with the filter still
            // counted.
            tabs.SelectedIndex = 0;
            tabs.SelectedIndex = 2;
            Assert.Equal("Table : Order, Rows : 3, Shown : 2, Hidden : 1", status.Text);

            // Clear is pressed with an expression typed in, and it must still drop the filter and
            // show all 3 rows.
            Filter("OrderId <> '11'", "clearFilterButton");
            Assert.Equal(3, RowsShown());
            Assert.Equal("Table : Order, Rows : 3, Shown : 3, Hidden : 0", status.Text);
        }

        [Fact]
        public void TabSwitchShowsTheSelectedTablesCountsOrTheDataSet()
        {
            // Tab 1 is Customer with 2 rows; tab 0, the XML page, shows the data set's name and
            // table count instead.
            tabs.SelectedIndex = 1;
            Assert.Equal("Table : Customer, Rows : 2, Shown : 2, Hidden : 0", status.Text);
            tabs.SelectedIndex = 0;
            Assert.Equal("DataSet : Shop, Tables : 2", status.Text);
        }
    }
}
