/*
 * WinForms user control that lets a user edit report filters in a three-column grid: column name,
 * operator and value. LoadFilters keeps the given filters, adds one row per filter and stores each
 * filter object in the Tag of its name cell. ExtractSelection later walks the rows and builds a
 * filter from each tagged row that has a value, using the chosen operator and typed text.
 * LoadFilters must run first, because extraction relies on the Tags it sets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using cyvivan.Connect.ServiceModel;
using System.Windows.Forms;

namespace cyvivan.Connect.Configuration
{
    public class ReportFilterBuilder : UserControl
    {
        /// <summary>
        /// Operators in enum declaration order. Their names fill each operator combo box and are
        /// matched back by name when rows are read.
        /// </summary>
        private static readonly List<ReportFilterOperator> ops = System.Enum.GetValues(typeof(ReportFilterOperator)).Cast<ReportFilterOperator>().ToList();
        private static readonly List<string> opStrings = ops.Select(x => x.ToString()).ToList();
        private List<InternalReportFilter> filterList;
        private IContainer components;
        private TableLayoutPanel tlpMain;
        private DataGridView dgvSelektion;
        private DataGridViewComboBoxColumn ColumnName;
        private DataGridViewComboBoxColumn Operator;
        private DataGridViewTextBoxColumn Value;

        public ReportFilterBuilder()
        {
            InitializeComponent();
        }

        public void LoadFilters(IEnumerable<InternalReportFilter> filters)
        {
            this.filterList = filters.ToList();
            var colnames = filterList.Select(x => x.Name).ToList();
            dgvSelektion.Rows.Clear();
            for (int i = 0; i < filterList.Count; i++)
            {
                var rf = filterList[i];
                // The grid was just cleared, so each pass adds a new row.
                var rowIndex = i >= dgvSelektion.Rows.Count ? dgvSelektion.Rows.Add() : i;
                var cell_colname = dgvSelektion[0, rowIndex] as DataGridViewComboBoxCell;
                var cell_operator = dgvSelektion[1, rowIndex] as DataGridViewComboBoxCell;
                var cell_value = dgvSelektion[2, rowIndex] as DataGridViewTextBoxCell;

                cell_colname.DataSource = colnames;
                cell_colname.Value = rf.Name;
                cell_colname.Tag = rf;
                cell_colname.ReadOnly = true;
                // A nocheck default is shown as contains, so such a row comes back with contains
                // once the user types a value.
                if (rf.DefaultOperator == ReportFilterOperator.nocheck)
                {
                    cell_operator.Value = ReportFilterOperator.contains.ToString();
                }
                else
                {
                    cell_operator.Value = rf.DefaultOperator.ToString();
                }
                cell_operator.DataSource = opStrings;

                cell_value.Value = rf.DefaultValue;
            }
        }

        public IEnumerable<InternalReportFilter> ExtractSelection()
        {
            for (int rowIndex = 0; rowIndex < dgvSelektion.Rows.Count; rowIndex++)
            {
                var cell_colname = dgvSelektion[0, rowIndex] as DataGridViewComboBoxCell;
                var cell_operator = dgvSelektion[1, rowIndex] as DataGridViewComboBoxCell;
                var cell_value = dgvSelektion[2, rowIndex] as DataGridViewTextBoxCell;
                // Rows whose value is null, empty or only whitespace yield no filter.
                if(cell_value.Value == null || string.IsNullOrWhiteSpace(cell_value.Value.ToString())) { continue; }
                var rf_orig = cell_colname.Tag as InternalReportFilter;
                if (rf_orig == null) { continue; }
                var rf = rf_orig.Clone() ;
                // A name with no match falls back to the enum's default value.
                rf.Operator = ops.FirstOrDefault(x=> x.ToString()== cell_operator.Value.ToString());
                rf.Value = cell_value.Value.ToString();
                // Iterator method: the grid is read only as the result is enumerated, and again on
                // each new enumeration.
                yield return rf;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tlpMain = new TableLayoutPanel();
            this.dgvSelektion = new DataGridView();
            this.ColumnName = new DataGridViewComboBoxColumn();
            this.Operator = new DataGridViewComboBoxColumn();
            this.Value = new DataGridViewTextBoxColumn();
            this.tlpMain.SuspendLayout();
            ((ISupportInitialize)(this.dgvSelektion)).BeginInit();
            this.SuspendLayout();
            // 
            // tlpMain
            // 
            this.tlpMain.ColumnCount = 1;
            this.tlpMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 76.34195F));
            this.tlpMain.Controls.Add(this.dgvSelektion, 0, 0);
            this.tlpMain.Dock = DockStyle.Fill;
            this.tlpMain.Location = new Point(0, 0);
            this.tlpMain.Name = "tlpMain";
            this.tlpMain.RowCount = 1;
            this.tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 82.85714F));
            this.tlpMain.Size = new Size(503, 210);
            this.tlpMain.TabIndex = 0;
            // 
            // dgvSelektion
            // 
            this.dgvSelektion.AllowUserToAddRows = false;
            this.dgvSelektion.AllowUserToDeleteRows = false;
            this.dgvSelektion.AllowUserToResizeRows = false;
            this.dgvSelektion.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSelektion.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSelektion.Columns.AddRange(new DataGridViewColumn[] {
            this.ColumnName,
            this.Operator,
            this.Value});
            this.dgvSelektion.Dock = DockStyle.Fill;
            this.dgvSelektion.Location = new Point(3, 3);
            this.dgvSelektion.Name = "dgvSelektion";
            this.dgvSelektion.RowHeadersVisible = false;
            this.dgvSelektion.Size = new Size(497, 204);
            this.dgvSelektion.TabIndex = 2;
            // 
            // ColumnName
            // 
            this.ColumnName.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            this.ColumnName.HeaderText = "Spaltenname";
            this.ColumnName.Name = "ColumnName";
            // 
            // Operator
            // 
            this.Operator.AutoComplete = false;
            this.Operator.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
            this.Operator.FillWeight = 50F;
            this.Operator.HeaderText = "Operator";
            this.Operator.Name = "Operator";
            // 
            // Value
            // 
            this.Value.HeaderText = "Wert";
            this.Value.Name = "Value";
            // 
            // ReportFilterBuilder
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tlpMain);
            this.Name = "ReportFilterBuilder";
            this.Size = new Size(503, 210);
            this.tlpMain.ResumeLayout(false);
            ((ISupportInitialize)(this.dgvSelektion)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
