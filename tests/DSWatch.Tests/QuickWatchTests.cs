using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DSWatch.Tests
{
    /// <summary>
    /// A subclass standing for a typed data set, so the add-in is given a type other than DataSet
    /// itself.
    /// </summary>
    public class TypedShop : DataSet
    {
    }

    public class QuickWatchTests
    {
        private static string[] Tabs(Form form)
        {
            return Watch.Find<TabControl>(form).TabPages.Cast<TabPage>().Select(p => p.Text).ToArray();
        }

        [Theory]
        [InlineData("Form1.cs")]
        [InlineData("Module1.vb")]
        public void DataSetOpensItsXmlAndOneTabPerTable(string document)
        {
            DataSet shop = Watch.Shop(new DataSet());
            string message;
            DatasetWatchFrm form = Watch.Open(document, "ds", shop, out message);

            Assert.Null(message);
            Assert.Equal("Tables for DataSet \"Shop\"", form.Text);
            // Tab captions carry each table's row count, Customer 2 and Order 3, after the XML
            // page at index 0.
            Assert.Equal(new[] { "XML", "Customer ( 2 )", "Order ( 3 )" }, Tabs(form));
            Assert.Equal(0, Watch.Find<TabControl>(form).SelectedIndex);
            // The text box gives its text as Lines, so the expected XML has its CRLFs reduced to
            // LF and is split before comparing.
            Assert.Equal(shop.GetXml().Replace("\r\n", "\n").Split('\n'), Watch.Find<TextBox>(form, "XMLtextBox").Lines);
            Assert.Equal("DataSet : Shop, Tables : 2", Watch.Find<StatusBar>(form).Text);
        }

        [Fact]
        public void DataTableSelectsItsTab()
        {
            string message;
            DatasetWatchFrm form = Watch.Open("Form1.cs", "ds.Tables[\"Order\"]", Watch.Shop(new DataSet()), out message);

            Assert.Equal("Tables for DataSet \"Shop\"", form.Text);
            // Order is the second table, so with the XML page first its tab is index 2.
            Assert.Equal(2, Watch.Find<TabControl>(form).SelectedIndex);
        }

        [Theory]
        [InlineData("Form1.cs", "ds.Tables[\"Order\"].Rows[1]")]
        [InlineData("Module1.vb", "ds.Tables(\"Order\").Rows(1)")]
        public void DataRowSelectsItsTabAndRow(string document, string selection)
        {
            string message;
            DatasetWatchFrm form = Watch.Open(document, selection, Watch.Shop(new DataSet()), out message);

            Assert.Equal(2, Watch.Find<TabControl>(form).SelectedIndex);
            DataGrid grid = ((EnhancedGrid)Watch.Find<TabControl>(form).TabPages[2].Controls[0]).grid;
            // Of the grid's three rows, only row 1 may be selected.
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(grid.IsSelected).ToArray());
        }

        [Theory]
        [InlineData("Form1.cs", "ds.DataSetName", "This is not a DataSet, DataTable or DataRow!")]
        [InlineData("Notes.txt", "ds", "Invalid Source Type : Expected 'cs' or 'vb'")]
        public void RefusalsEndInTheirMessageAndNoWindow(string document, string selection, string expected)
        {
            string message;
            DatasetWatchFrm form = Watch.Open(document, selection, Watch.Shop(new DataSet()), out message);

            Assert.Equal(expected, message);
            Assert.Null(form);
        }

        [Fact]
        public void DataSetWithNoTablesSaysSoAndShowsItsXmlAlone()
        {
            string message;
            // A data set without tables still opens after its message, showing only the XML page.
            DatasetWatchFrm form = Watch.Open("Form1.cs", "ds", new DataSet("Empty"), out message);

            Assert.Equal("This Dataset does not have any tables", message);
            Assert.Equal(new[] { "XML" }, Tabs(form));
        }

        [Fact]
        public void TypedDataSetCountsThroughItsBaseType()
        {
            string message;
            // TypedShop must give the same tabs and counts as a plain DataSet.
            DatasetWatchFrm form = Watch.Open("Form1.cs", "ds", Watch.Shop(new TypedShop()), out message);

            Assert.Null(message);
            Assert.Equal(new[] { "XML", "Customer ( 2 )", "Order ( 3 )" }, Tabs(form));
        }
    }
}
