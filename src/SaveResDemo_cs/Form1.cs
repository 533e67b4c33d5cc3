/*
 * Shows an Employees table in a grid, where the user can edit it and then either send the edits to
 * the database or save them to local XML files and carry on later. On load, PopulateGrid reads the
 * DiffGram file if one exists and otherwise reads the database. A DiffGram keeps each row's
 * original and current values and its row state, so pending edits survive a restart. Edits raise
 * CurrencyManager events that call RefreshAppUI, which enables the review, reject and submit
 * buttons only while the DataSet has changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;

namespace SaveAndRes_CS
{
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.DataGrid grid;
		private System.Windows.Forms.StatusBar messageBar;
		private System.Windows.Forms.Button btnRejectChanges;
		private System.Windows.Forms.Button btnSaveChanges;
		private System.Windows.Forms.Button btnViewChanges;
		private System.Windows.Forms.Button btnLocalSave;
		private System.Windows.Forms.Button btnClear;
		private System.Windows.Forms.DataGrid gridChanges;

		/// <summary>
		/// DATA SOURCE is a relative path, so it is resolved against the process's current
		/// directory.
		/// </summary>
		private string m_connectionString = @"PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE=..\..\..\..\myemployees.mdb;";
		
		// Added for Save-and-Resume
		private string m_diffgram = @"_diffgr_.xml";
		/// <summary>
		/// Both files sit in the working directory. The schema must be read before the DiffGram so
		/// the table and its columns exist.
		/// </summary>
		private string m_schema  = @"_schema_.xml";
		// End add

		private OleDbConnection m_conn;
		/// <summary>
		/// One DataSet is shared by the grid, database updates and the local store. All code
		/// reaches the table by the name "Employees".
		/// </summary>
		private DataSet m_dataSet = new DataSet();
		private CurrencyManager m_bmbEmployees;

		public Form1()
		{
			InitializeComponent();
		}
		#region WindowsFormsDesigner

		private void InitializeComponent()
		{
			this.grid = new System.Windows.Forms.DataGrid();
			this.btnSaveChanges = new System.Windows.Forms.Button();
			this.messageBar = new System.Windows.Forms.StatusBar();
			this.btnRejectChanges = new System.Windows.Forms.Button();
			this.btnViewChanges = new System.Windows.Forms.Button();
			this.gridChanges = new System.Windows.Forms.DataGrid();
			this.btnLocalSave = new System.Windows.Forms.Button();
			this.btnClear = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridChanges)).BeginInit();
			this.SuspendLayout();
			// 
			// grid
			// 
			this.grid.AlternatingBackColor = System.Drawing.Color.GhostWhite;
			this.grid.BackColor = System.Drawing.Color.GhostWhite;
			this.grid.BackgroundColor = System.Drawing.Color.Lavender;
			this.grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.grid.CaptionBackColor = System.Drawing.Color.RoyalBlue;
			this.grid.CaptionForeColor = System.Drawing.Color.White;
			this.grid.CaptionText = "Original Data";
			this.grid.DataMember = "";
			this.grid.FlatMode = true;
			this.grid.Font = new System.Drawing.Font("Tahoma", 8F);
			this.grid.ForeColor = System.Drawing.Color.MidnightBlue;
			this.grid.GridLineColor = System.Drawing.Color.RoyalBlue;
			this.grid.HeaderBackColor = System.Drawing.Color.MidnightBlue;
			this.grid.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.grid.HeaderForeColor = System.Drawing.Color.Lavender;
			this.grid.LinkColor = System.Drawing.Color.Teal;
			this.grid.Name = "grid";
			this.grid.ParentRowsBackColor = System.Drawing.Color.Lavender;
			this.grid.ParentRowsForeColor = System.Drawing.Color.MidnightBlue;
			this.grid.SelectionBackColor = System.Drawing.Color.Teal;
			this.grid.SelectionForeColor = System.Drawing.Color.PaleGreen;
			this.grid.Size = new System.Drawing.Size(608, 192);
			this.grid.TabIndex = 0;
			// 
			// btnSaveChanges
			// 
			this.btnSaveChanges.Enabled = false;
			this.btnSaveChanges.Location = new System.Drawing.Point(504, 200);
			this.btnSaveChanges.Name = "btnSaveChanges";
			this.btnSaveChanges.Size = new System.Drawing.Size(104, 23);
			this.btnSaveChanges.TabIndex = 1;
			this.btnSaveChanges.Text = "Submit changes...";
			this.btnSaveChanges.Click += new System.EventHandler(this.btnSaveChanges_Click);
			// 
			// messageBar
			// 
			this.messageBar.Location = new System.Drawing.Point(0, 359);
			this.messageBar.Name = "messageBar";
			this.messageBar.Size = new System.Drawing.Size(608, 22);
			this.messageBar.TabIndex = 2;
			this.messageBar.Text = "Ready.";
			// 
			// btnRejectChanges
			// 
			this.btnRejectChanges.Enabled = false;
			this.btnRejectChanges.Location = new System.Drawing.Point(504, 328);
			this.btnRejectChanges.Name = "btnRejectChanges";
			this.btnRejectChanges.Size = new System.Drawing.Size(104, 23);
			this.btnRejectChanges.TabIndex = 3;
			this.btnRejectChanges.Text = "Reject Changes";
			this.btnRejectChanges.Click += new System.EventHandler(this.btnRejectChanges_Click);
			// 
			// btnViewChanges
			// 
			this.btnViewChanges.Enabled = false;
			this.btnViewChanges.Location = new System.Drawing.Point(400, 200);
			this.btnViewChanges.Name = "btnViewChanges";
			this.btnViewChanges.Size = new System.Drawing.Size(104, 23);
			this.btnViewChanges.TabIndex = 4;
			this.btnViewChanges.Text = "Review Changes";
			this.btnViewChanges.Click += new System.EventHandler(this.btnViewChanges_Click);
			// 
			// gridChanges
			// 
			this.gridChanges.CaptionText = "Changes";
			this.gridChanges.DataMember = "";
			this.gridChanges.Enabled = false;
			this.gridChanges.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.gridChanges.Location = new System.Drawing.Point(0, 224);
			this.gridChanges.Name = "gridChanges";
			this.gridChanges.ReadOnly = true;
			this.gridChanges.Size = new System.Drawing.Size(608, 104);
			this.gridChanges.TabIndex = 5;
			// 
			// btnLocalSave
			// 
			this.btnLocalSave.Location = new System.Drawing.Point(8, 200);
			this.btnLocalSave.Name = "btnLocalSave";
			this.btnLocalSave.Size = new System.Drawing.Size(104, 23);
			this.btnLocalSave.TabIndex = 6;
			this.btnLocalSave.Text = "Save Local...";
			this.btnLocalSave.Click += new System.EventHandler(this.btnLocalSave_Click);
			// 
			// btnClear
			// 
			this.btnClear.Location = new System.Drawing.Point(112, 200);
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(104, 23);
			this.btnClear.TabIndex = 7;
			this.btnClear.Text = "Clear local...";
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(608, 381);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnClear,
																		  this.btnLocalSave,
																		  this.gridChanges,
																		  this.btnViewChanges,
																		  this.btnRejectChanges,
																		  this.messageBar,
																		  this.btnSaveChanges,
																		  this.grid});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "Save-and-Resume";
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridChanges)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		
		/// <summary>
		/// Tracks whether the View Changes button is currently showing the changes grid or hiding
		/// it.
		/// </summary>
		bool m_isReviewingChanges = false;

		[STAThread]
		static void Main() 
		{
			Application.Run(new Form1());
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			m_conn = new OleDbConnection(m_connectionString);
			
			// Must run first, because the BindingContext lookup below needs the "Employees" table
			// to exist.
			PopulateGrid();

			// Added event handler to detect any data 
			// change by current row
			m_bmbEmployees = (CurrencyManager)this.
				BindingContext[m_dataSet,"Employees"];
			// ItemChanged fires for edits to the current row, while ListChanged covers added and
			// deleted rows. Both refresh the UI.
			m_bmbEmployees.ItemChanged += 
				new ItemChangedEventHandler(this.CurrentChanged);
			m_bmbEmployees.ListChanged += 
				new System.ComponentModel.ListChangedEventHandler(this.CurrentChanged);
			// End added statement

			// Added for Save-and-Resume
			btnClear.Enabled = 
				System.IO.File.Exists(m_schema)
				&& System.IO.File.Exists(m_diffgram);
		}

		private void PopulateGrid()
		{
			// Added for Save-and-Resume
			if(!System.IO.File.Exists(m_diffgram))
			{
				// Only the DiffGram's presence decides the source. The schema file is assumed to
				// exist alongside it.
				LoadFromDatabase();
				this.Text = "Save-and-Resume [database]";
			}
			else
			{
				LoadFromLocalStore();
				this.Text = "Save-and-Resume [local]";
			}
			// End added section

			grid.DataSource = m_dataSet;
			grid.DataMember = "Employees";
			// After resuming from a DiffGram with pending edits, this enables Submit and the other
			// buttons at once.
			RefreshAppUI();
		}

		// Use when load from database
		private void LoadFromDatabase()
		{
			string sql = "SELECT * FROM employees";
			OleDbDataAdapter da = new OleDbDataAdapter(sql,m_connectionString);

			// Populate dataset:
			da.Fill( m_dataSet, "Employees");
		}

		private void RefreshAppUI()
		{
			bool bHasChanges = m_dataSet.HasChanges();

			btnViewChanges.Enabled = bHasChanges;
			btnRejectChanges.Enabled = bHasChanges;
			btnSaveChanges.Enabled = bHasChanges;	
			UpdateMessageBar(bHasChanges);
			}

		private void btnSaveChanges_Click(object sender, System.EventArgs e)
		{
			// Create data adapter:
			OleDbDataAdapter da = new OleDbDataAdapter();
			// Added for Reconciling Data   
			da.ContinueUpdateOnError = true;
			// End added 

			da.SelectCommand = new OleDbCommand("SELECT " +
				"employeeid, firstname, lastname, title, country FROM employees",m_conn);
            // Derives insert, update and delete commands from the SELECT, which needs a key column
            // such as employeeid.
            OleDbCommandBuilder cb = new OleDbCommandBuilder(da);

			// Post updates:
			da.Update(m_dataSet, "Employees");

			// Added code for Reconciling data**
			SetReconcileInfo();
			//End added code
			
			// Update UI:
			RefreshAppUI();
		}

		private void SetReconcileInfo()
		{
			DataRow[] rowError; 

			// Show if any row is failed to apply to server
			rowError = m_dataSet.Tables["Employees"].GetErrors();
			foreach(DataRow row in rowError)
			{
				// Rows that succeeded have already been accepted, so only failed rows remain here.
				// For example, a failed edit reads "Modified row. Failed."
				row.RowError = row.RowState.ToString() + " row. Failed.";
			}
		}

		private void CurrentChanged(object sender, 
			System.EventArgs e)
		{
			RefreshAppUI();
		}


		private void btnRejectChanges_Click(object sender, System.EventArgs e)
		{
			RejectAllChanges();
		}


		private void btnViewChanges_Click(object sender, System.EventArgs e)
		{
			if(!m_isReviewingChanges)
			{
				btnViewChanges.Text = "Hide Changes";
				m_isReviewingChanges = true;
				// Returns null when nothing is pending.
				DataTable dt = m_dataSet.Tables["Employees"].GetChanges();
				if(dt == null)
					return;
				DataView dv = dt.DefaultView;
				// ModifiedOriginal shows the pre-edit values of changed rows. Deleted rows appear
				// only through this state filter.
				dv.RowStateFilter = DataViewRowState.Added | DataViewRowState.Deleted | DataViewRowState.ModifiedOriginal;
				gridChanges.DataSource = dv;
				gridChanges.Enabled = m_isReviewingChanges;
			}
			else
			{
				btnViewChanges.Text = "Review Changes";
				m_isReviewingChanges = false;
				gridChanges.DataSource = null;
				gridChanges.Enabled = m_isReviewingChanges;
			}

		}

		
		private void UpdateMessageBar(bool bHasChanges)
		{
			if(bHasChanges)
				messageBar.Text  = "*** Pending changes ***";
			else	
				messageBar.Text  = "Ready.";
		}
		

		// [ SAVE-AND-RESUME SPECIFIC METHOD ]
		private void btnLocalSave_Click(object sender, System.EventArgs e)
		{
			// Write the local copy of the dataset to a file.
			SaveToLocalStore();

			// Update the user interface.
			btnClear.Enabled = 
				System.IO.File.Exists(m_schema)
				&& System.IO.File.Exists(m_diffgram);
		}

		// [ SAVE-AND-RESUME SPECIFIC METHOD ]
		private void SaveToLocalStore()
		{
			// Write the XML representation.
			m_dataSet.WriteXmlSchema(m_schema);
			// DiffGram mode writes original and current versions, so HasChanges is true again
			// after reloading.
			m_dataSet.WriteXml(m_diffgram, System.Data.XmlWriteMode.DiffGram);
		}

		// [ SAVE-AND-RESUME SPECIFIC METHOD ]
		private void LoadFromLocalStore()
		{
			// Read the XML representation.
			m_dataSet.ReadXmlSchema(m_schema);
			m_dataSet.ReadXml(m_diffgram, XmlReadMode.DiffGram);
		}

		// [ SAVE-AND-RESUME SPECIFIC METHOD ]
		private void RejectAllChanges()
		{
			// Restores original values, drops added rows and brings back deleted ones.
			m_dataSet.RejectChanges();

			// Clear invalid changes.
			gridChanges.DataSource = null;
			// Clears the RowError text that SetReconcileInfo set after a failed submit.
			DataRow[] rowError = m_dataSet.Tables["Employees"].GetErrors();
			foreach(DataRow row in rowError)
				row.ClearErrors();

			// Update UI.
			grid.Update();
			grid.Refresh();
		}


		// [ SAVE-AND-RESUME SPECIFIC METHOD ]
		private void btnClear_Click(object sender, System.EventArgs e)
		{
			// Clears only in-memory edits. The grid returns to the values the file or database
			// held, with no reload.
			RejectAllChanges();

			// Delete the local files 
			// and update the user interface.
			System.IO.File.Delete(m_schema);
			// File.Delete does not throw for a missing file, so the recheck below leaves Clear
			// disabled.
			System.IO.File.Delete(m_diffgram);
			btnClear.Enabled = 
				System.IO.File.Exists(m_schema)
				&& System.IO.File.Exists(m_diffgram);
		}

	}
}
