/*
 * Takes the XML text of a DataSet read from the debugger, shows it raw on the first tab and loads
 * it into a fresh DataSet. BuildTableGrids then adds one tab with an EnhancedGrid per table, so
 * tab 0 is always the XML page and table i sits on tab i + 1. The status bar gets its text from
 * two sources: FilterChanged events from the grids, and tab switches, which recompute the counts
 * from the grid's CurrentView. BuildXml must run before the form is used, because the handlers
 * read _dataSource and grid.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;

namespace DSWatch
{
    public class DatasetWatchFrm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TextBox XMLtextBox;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.StatusBar statusBar;
        /// <summary>
        /// One grid per table, in the same order as _dataSource.Tables; null until BuildTableGrids
        /// runs.
        /// </summary>
        private DSWatch.EnhancedGrid[] grid;
        private System.Data.DataSet _dataSource;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public DatasetWatchFrm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.XMLtextBox = new System.Windows.Forms.TextBox();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            //
            // tabControl
            //
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(432, 248);
            this.tabControl.TabIndex = 1;
            //
            // tabPage1
            //
            this.tabPage1.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.tabPage1.Controls.Add(this.XMLtextBox);
            this.tabPage1.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new System.Drawing.Size(424, 222);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "XML";
            //
            // XMLtextBox
            //
            this.XMLtextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.XMLtextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.XMLtextBox.Location = new System.Drawing.Point(0, 0);
            this.XMLtextBox.Multiline = true;
            this.XMLtextBox.Name = "XMLtextBox";
            this.XMLtextBox.Size = new System.Drawing.Size(424, 222);
            this.XMLtextBox.TabIndex = 0;
            this.XMLtextBox.Text = "";
            //
            // statusBar
            //
            this.statusBar.Location = new System.Drawing.Point(0, 254);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(432, 24);
            this.statusBar.TabIndex = 2;
            //
            // DatasetWatchFrm
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(432, 278);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.tabControl);
            this.Name = "DatasetWatchFrm";
            this.Text = "DatasetWatchFrm";
            this.Load += new System.EventHandler(this.DatasetWatchFrm_Load);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void DatasetWatchFrm_Load(object sender, System.EventArgs e)
        {
            // This is subscribed on Load, which comes with the first Show. Tab changes that
            // BuildTableGrids makes before the form is shown therefore do not reach this handler.
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
        }
        
        // build all the data grids
        public void BuildXml(string Xmlstr, string selectedTableName, int selectedRowID)
        {
            // clean the string of quotes that EVAL inserts
            Xmlstr = Xmlstr.Trim('"');

            // special replace that EVAL does not do, for "\r\n" or "\n" alone
            Xmlstr = Xmlstr.Replace("\\r\\n", "\\n").Replace("\\n", "\r\n");
            // Escaped quotes are unescaped after the line endings, so the XML attributes get plain
            // quote characters back.
            Xmlstr = Xmlstr.Replace("\\\"", "\"");

            // show the xml
            this.XMLtextBox.Text = Xmlstr;

            // build the data source
            _dataSource = new System.Data.DataSet("time");

			// load the data source from the XML
			System.IO.StringReader xmlStrReader = 
				new System.IO.StringReader(Xmlstr);
			// With DTDs prohibited and no resolver, XML that carries a DOCTYPE makes ReadXml throw
			// instead of loading.
			System.Xml.XmlReaderSettings readerSettings = new System.Xml.XmlReaderSettings();
			readerSettings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
			readerSettings.XmlResolver = null;
			this._dataSource.ReadXml(System.Xml.XmlReader.Create(xmlStrReader, readerSettings));

            // DataSetName comes from the root element of the XML, replacing the "time" name given
            // at construction.
            this.Text = "Tables for DataSet \"" + _dataSource.DataSetName + "\"";
            
            //if there be tables in the dataset,
            //then dynamically determine tabs and grids
            if(this._dataSource.Tables.Count > 0)
            {
                BuildTableGrids(selectedTableName, selectedRowID);
            }
            else
            {
                // An empty DataSet gets no grids, so grid stays null and only the XML tab exists.
                MessageBox.Show("This Dataset does not have any tables");
                this.Hide();
            }
        }


        // build all the datagrids
        private void BuildTableGrids(string selectedTableName, int selectedRowID)
        {
            grid = new EnhancedGrid[_dataSource.Tables.Count];

            // add a tabpage for each data table in dataset
            for(int i=0; i<_dataSource.Tables.Count; i++)
            {
                // The tab caption shows the table name with its total row count, for example
                // "Orders ( 12 )".
                TabPage tp = new TabPage(_dataSource.Tables[i].TableName + " ( " + 
                    _dataSource.Tables[i].Rows.Count.ToString() + " )");

                grid[i] = new EnhancedGrid();
                // Assigning DataSource on the next lines raises FilterChanged at once, so the
                // handler must be attached first for the status bar to get the initial counts.
                grid[i].FilterChanged +=new EnhancedGrid.FilterChangedEventHandler(grid_FilterChanged);
                grid[i].Dock = DockStyle.Fill;
                grid[i].DataSource = this._dataSource.Tables[i];
                tp.Controls.Add(grid[i]);
                tabControl.TabPages.Add(tp);

                if(_dataSource.Tables[i].TableName == selectedTableName)
                {
                    // The offset of one skips the XML tab.
                    tabControl.SelectedIndex = i + 1;

                    // select the row
                    if(selectedRowID != -1)
                    {
                        // selectedRowID is -1 when no row was resolved; otherwise it is a
                        // zero-based position in the grid.
                        grid[i].grid.Select(selectedRowID);
                    }
                }
            }

            // The index is still 0 when no table name matched, so the status bar shows the DataSet
            // summary instead of a table's counts.
            if(tabControl.SelectedIndex == 0)
            {
                UpdateStatusFromDataSet();
            }
        }

        private void grid_FilterChanged(object sender, FilterChangedEventArgs e)
        {
            string statusText = string.Format("Table : {0}, Rows : {1}, Shown : {2}, Hidden : {3}", 
                e.Table.TableName, e.RowsTotal, e.RowsIncluded, e.RowsExcluded);

            UpdateStatus(statusText);
        }

        private void UpdateStatus(string statusText)
        {
            this.statusBar.Text = statusText;
        }

        private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if(this.tabControl.SelectedIndex > 0)
            {

                // The tab index maps back to the table index, for example tab 2 is table 1.
                int tableIndex = this.tabControl.SelectedIndex - 1;

                DataView view = grid[tableIndex].CurrentView;

                string statusText = string.Format("Table : {0}, Rows : {1}, Shown : {2}, Hidden : {3}", 
                    _dataSource.Tables[tableIndex].TableName,
                    _dataSource.Tables[tableIndex].Rows.Count,
                    view.Count,
                    _dataSource.Tables[tableIndex].Rows.Count - view.Count);

                UpdateStatus(statusText);
            }
            else
            {
                 UpdateStatusFromDataSet();
            }
        }

        private void UpdateStatusFromDataSet()
        {
            string statusText = string.Format("DataSet : {0}, Tables : {1}", _dataSource.DataSetName, _dataSource.Tables.Count);
            UpdateStatus(statusText);
        }
    }
}
