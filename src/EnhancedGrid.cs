/*
 * Wraps a DataGrid bound to one DataTable through a DataView, with a drop-down for the row-state
 * filter and a hidden panel for a row filter expression. Every filter change goes through
 * ApplyFilter, which picks or builds the view, rebinds the grid and raises FilterChanged with the
 * shown and hidden counts. CurrentView exposes that view so the hosting form can recompute the
 * counts.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace DSWatch
{
	public class EnhancedGrid : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Panel operationsPanel;
		private System.Data.DataTable _dataSource;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox rowStateFilter;
		/// <summary>
		/// This is public so the host can select a row in it directly.
		/// </summary>
		public System.Windows.Forms.DataGrid grid;
		private System.Windows.Forms.Button rowFilterButton;
		private System.Windows.Forms.Panel filterPanel;
		private System.Windows.Forms.Button applyFilterButton;
		private System.Windows.Forms.TextBox rowFilterExpression;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button clearFilterButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Data.DataView _view;

		public delegate void FilterChangedEventHandler(object sender, FilterChangedEventArgs e);
		public event FilterChangedEventHandler FilterChanged;

		private System.ComponentModel.Container components = null;

		public EnhancedGrid()
		{
			InitializeComponent();
			this.Load += new System.EventHandler(this.EnhancedGrid_Load);
		}

		/// <summary>
		/// A non-null assignment always binds the DefaultView, whatever the filter controls hold.
		/// </summary>
		public System.Data.DataTable DataSource
		{ 
			get
			{
				return _dataSource;
			}
			set
			{
				_dataSource  = value;
				if(_dataSource != null)
				{
					ApplyFilter(true);
				}
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.operationsPanel = new System.Windows.Forms.Panel();
            this.rowFilterButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.rowStateFilter = new System.Windows.Forms.ComboBox();
            this.grid = new System.Windows.Forms.DataGrid();
            this.filterPanel = new System.Windows.Forms.Panel();
            this.cancelButton = new System.Windows.Forms.Button();
            this.clearFilterButton = new System.Windows.Forms.Button();
            this.rowFilterExpression = new System.Windows.Forms.TextBox();
            this.applyFilterButton = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.operationsPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.filterPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // operationsPanel
            //
            this.operationsPanel.Controls.Add(this.rowFilterButton);
            this.operationsPanel.Controls.Add(this.label1);
            this.operationsPanel.Controls.Add(this.rowStateFilter);
            this.operationsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.operationsPanel.Location = new System.Drawing.Point(0, 272);
            this.operationsPanel.Name = "operationsPanel";
            this.operationsPanel.Size = new System.Drawing.Size(488, 48);
            this.operationsPanel.TabIndex = 2;
            //
            // rowFilterButton
            //
            this.rowFilterButton.Location = new System.Drawing.Point(8, 16);
            this.rowFilterButton.Name = "rowFilterButton";
            this.rowFilterButton.TabIndex = 0;
            this.rowFilterButton.Text = "Row Filter...";
            this.rowFilterButton.Click += new System.EventHandler(this.rowFilterButton_Click);
            //
            // label1
            //
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.label1.Location = new System.Drawing.Point(216, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "DataViewRowState Filter : ";
            //
            // rowStateFilter
            //
            this.rowStateFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.rowStateFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.rowStateFilter.Items.AddRange(new object[] {
                    "[All]",
                    "Added",
                    "CurrentRows",
                    "Deleted",
                    "ModifiedCurrent",
                    "ModifiedOriginal",
                    "None",
                    "OriginalRows",
                    "Unchanged"});
            this.rowStateFilter.Location = new System.Drawing.Point(360, 13);
            this.rowStateFilter.Name = "rowStateFilter";
            this.rowStateFilter.Size = new System.Drawing.Size(121, 21);
            this.rowStateFilter.TabIndex = 4;
            this.rowStateFilter.SelectedIndexChanged += new System.EventHandler(this.rowStateFilter_SelectedIndexChanged);
            //
            // grid
            //
            this.grid.AlternatingBackColor = System.Drawing.Color.Lavender;
            this.grid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.grid.BackColor = System.Drawing.Color.WhiteSmoke;
            this.grid.BackgroundColor = System.Drawing.Color.LightGray;
            this.grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.grid.CaptionBackColor = System.Drawing.Color.LightSteelBlue;
            this.grid.CaptionForeColor = System.Drawing.Color.MidnightBlue;
            this.grid.DataMember = "";
            this.grid.FlatMode = true;
            this.grid.Font = new System.Drawing.Font("Tahoma", 8F);
            this.grid.ForeColor = System.Drawing.Color.MidnightBlue;
            this.grid.GridLineColor = System.Drawing.Color.Gainsboro;
            this.grid.GridLineStyle = System.Windows.Forms.DataGridLineStyle.None;
            this.grid.HeaderBackColor = System.Drawing.Color.MidnightBlue;
            this.grid.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.grid.HeaderForeColor = System.Drawing.Color.WhiteSmoke;
            this.grid.LinkColor = System.Drawing.Color.Teal;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.Name = "grid";
            this.grid.ParentRowsBackColor = System.Drawing.Color.Gainsboro;
            this.grid.ParentRowsForeColor = System.Drawing.Color.MidnightBlue;
            this.grid.SelectionBackColor = System.Drawing.Color.CadetBlue;
            this.grid.SelectionForeColor = System.Drawing.Color.WhiteSmoke;
            this.grid.Size = new System.Drawing.Size(488, 272);
            this.grid.TabIndex = 1;
            //
            // filterPanel
            //
            this.filterPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
            this.filterPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.filterPanel.Controls.Add(this.cancelButton);
            this.filterPanel.Controls.Add(this.clearFilterButton);
            this.filterPanel.Controls.Add(this.rowFilterExpression);
            this.filterPanel.Controls.Add(this.applyFilterButton);
            this.filterPanel.Controls.Add(this.label2);
            this.filterPanel.Location = new System.Drawing.Point(96, 208);
            this.filterPanel.Name = "filterPanel";
            this.filterPanel.Size = new System.Drawing.Size(384, 100);
            this.filterPanel.TabIndex = 7;
            //
            // cancelButton
            //
            this.cancelButton.Location = new System.Drawing.Point(296, 62);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 3;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            //
            // clearFilterButton
            //
            this.clearFilterButton.Location = new System.Drawing.Point(296, 34);
            this.clearFilterButton.Name = "clearFilterButton";
            this.clearFilterButton.TabIndex = 2;
            this.clearFilterButton.Text = "Clear";
            this.clearFilterButton.Click += new System.EventHandler(this.clearFilterButton_Click);
            //
            // rowFilterExpression
            //
            this.rowFilterExpression.Location = new System.Drawing.Point(8, 24);
            this.rowFilterExpression.Multiline = true;
            this.rowFilterExpression.Name = "rowFilterExpression";
            this.rowFilterExpression.Size = new System.Drawing.Size(280, 64);
            this.rowFilterExpression.TabIndex = 0;
            this.rowFilterExpression.Text = "";
            //
            // applyFilterButton
            //
            this.applyFilterButton.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.applyFilterButton.Location = new System.Drawing.Point(296, 8);
            this.applyFilterButton.Name = "applyFilterButton";
            this.applyFilterButton.TabIndex = 1;
            this.applyFilterButton.Text = "Apply";
            this.applyFilterButton.Click += new System.EventHandler(this.applyFilterButton_Click);
            //
            // label2
            //
            this.label2.Location = new System.Drawing.Point(8, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(256, 23);
            this.label2.TabIndex = 2;
            this.label2.Text = "Row Filter : (enter a row filter expression below)";
            //
            // EnhancedGrid
            //
            this.Controls.Add(this.filterPanel);
            this.Controls.Add(this.operationsPanel);
            this.Controls.Add(this.grid);
            this.Name = "EnhancedGrid";
            this.Size = new System.Drawing.Size(488, 320);
            this.operationsPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.filterPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
		
		private void rowStateFilter_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ApplyFilter(false);
		}

		private void ApplyFilter(bool showAll)
		{
			try
			{
				if(_dataSource == null)
					return;

				// Index 0 is "[All]"; with no expression as well, no filtering is needed and the
				// table's DefaultView is used.
				if(showAll || (this.rowStateFilter.SelectedIndex == 0 && this.rowFilterExpression.Text == string.Empty))
				{
					_view = _dataSource.DefaultView;
				}
				else
				{
					_view = new DataView(_dataSource);

					if(this.rowStateFilter.SelectedIndex != 0)
					{
						// The item text is parsed case-insensitively into a DataViewRowState;
						// "[All]" never reaches here.
						_view.RowStateFilter = (DataViewRowState)Enum.
							Parse(typeof(DataViewRowState), rowStateFilter.SelectedItem.ToString(), true);
					}

					// An empty expression leaves only the row-state filter in effect.
					_view.RowFilter = this.rowFilterExpression.Text;
				}
				
				this.grid.DataSource = _view;

				if(FilterChanged != null)
				{
					// The sender is the inner DataGrid. Excluded equals total minus shown, for
					// example 10 rows with 7 shown gives 3 excluded.
					FilterChanged(this.grid, new FilterChangedEventArgs(_dataSource, _view.Count, _dataSource.Rows.Count - _view.Count));
				}

				this.grid.Refresh();
			}
			catch(Exception ex)
			{
				// The view that failed is dropped for the one still bound, so the counts follow the rows shown.
				_view = this.grid.DataSource as DataView;
                MessageBox.Show(string.Format("There was a problem applying the row filter\n\n{0}", ex.Message), "Row Filter", MessageBoxButtons.OK , MessageBoxIcon.Information);
			}
		}

		private void copyButton_Click(object sender, System.EventArgs e)
		{

		}

		private void EnhancedGrid_Load(object sender, System.EventArgs e)
		{
			// Setting the index raises SelectedIndexChanged, which runs ApplyFilter(false); with
			// empty filter text that binds the DefaultView.
			this.rowStateFilter.SelectedIndex = 0;
			// Hidden only once the grid is laid out at its docked size, so that anchoring keeps the
			// panel above the grid's bottom edge.
			this.BeginInvoke(new MethodInvoker(delegate { this.filterPanel.Visible = false; }));
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			this.filterPanel.Visible = false;
		}

		private void rowFilterButton_Click(object sender, System.EventArgs e)
		{
			this.filterPanel.Visible = true;
			this.rowFilterExpression.Focus();
		}

		private void applyFilterButton_Click(object sender, System.EventArgs e)
		{
			// Apply needs a non-empty expression; removing the filter goes through Clear instead.
			if(this.rowFilterExpression.Text != string.Empty)
			{
				ApplyFilter(false);
				this.filterPanel.Visible = false;
			}
			else
			{
                MessageBox.Show("Please enter a row filter expression", "Row Filter", MessageBoxButtons.OK , MessageBoxIcon.Exclamation);
			}
		}

		private void clearFilterButton_Click(object sender, System.EventArgs e)
		{
			this.rowFilterExpression.Text = string.Empty;
			// With "[All]" selected this goes back to the DefaultView; otherwise the row-state
			// filter stays applied on its own.
			this.ApplyFilter(false);
			this.filterPanel.Visible = false;
		}

		/// <summary>
		/// This is null until DataSource is set.
		/// </summary>
		public System.Data.DataView CurrentView
		{
			get
			{
				return _view;
			}
		}
	}
}
