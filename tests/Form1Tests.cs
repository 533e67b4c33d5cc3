/*
 * Each test copies the database into a fresh temporary folder, starts Form1 from a subfolder,
 * edits rows through the binding manager the grid uses, clicks buttons with PerformClick, and
 * checks the form's caption, message bar and button states. Results on disk are read back straight
 * through SQLite, bypassing the form. Controls are looked up by name in form.Controls, so the
 * tests rely on those names and on the controls being direct children of the form.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;

namespace SaveAndRes_CS.Tests
{
	// Each test starts Form1 as Main does, in a folder of its own four levels below
	// a copy of the database, so that ..\..\..\..\myemployees.mdb names that copy.
	// The tests share the current directory: they stay in one class, never in parallel.
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own random folder and
		/// its own database copy.
		/// </summary>
		private string m_root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		/// <summary>
		/// Captured before the constructor moves into the work folder, so Dispose can step back out
		/// before deleting it.
		/// </summary>
		private string m_startDir = Directory.GetCurrentDirectory();

		public Form1Tests()
		{
			string work = Path.Combine(m_root, "a", "b", "c", "d");
			Directory.CreateDirectory(work);
			// The database is taken from the test output folder; the copy is written to the root,
			// four levels above the work folder.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "myemployees.mdb"), Path.Combine(m_root, "myemployees.mdb"));
			Directory.SetCurrentDirectory(work);
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(m_startDir);
			// The recursive delete also removes any _schema_.xml and _diffgr_.xml that Save Local
			// wrote into the work folder.
			Directory.Delete(m_root, true);
		}

		private static Form1 Start()
		{
			Form1 form = new Form1();
			form.Show();
			return form;
		}

		private static bool Enabled(Form1 form, string name)
		{
			// The name indexer yields null for an unknown name, so a renamed control fails here
			// with a NullReferenceException.
			return form.Controls[name].Enabled;
		}

		private static DataTable Employees(Form1 form)
		{
			return ((DataSet)((DataGrid)form.Controls["grid"]).DataSource).Tables["Employees"];
		}

		private static void Click(Form1 form, string name)
		{
			((Button)form.Controls[name]).PerformClick();
		}

		// The edits go through the form's CurrencyManager, as the grid makes them.
		private static CurrencyManager Rows(Form1 form)
		{
			// The same data set and member give back the same CurrencyManager the grid is bound
			// to, so edits here reach the form's handlers.
			return (CurrencyManager)form.BindingContext[Employees(form).DataSet, "Employees"];
		}

		private static void Edit(Form1 form, int position, string column, object value)
		{
			CurrencyManager rows = Rows(form);
			rows.Position = position;
			((DataRowView)rows.Current)[column] = value;
			// Ending the edit commits the proposed value, which turns the row's state to Modified.
			rows.EndCurrentEdit();
		}

		private object Query(string sql)
		{
			using(SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(m_root, "myemployees.mdb")))
			{
				conn.Open();
				// ExecuteScalar returns the first column of the first row; SQLite's COUNT(*) comes
				// back as a long, hence 0L and 1L below.
				return new SqliteCommand(sql, conn).ExecuteScalar();
			}
		}

		[Fact]
		public void StartLoadsDatabaseEvenWithAStraySchemaFile()
		{
			// A schema file without its diffgram must not make the form resume; it still loads
			// from the database.
			File.WriteAllText("_schema_.xml", "left without its diffgram");
			using(Form1 form = Start())
			{
				Assert.Equal("Save-and-Resume [database]", form.Text);
				Assert.Equal(6, Employees(form).Rows.Count);
				Assert.Equal("Ready.", form.Controls["messageBar"].Text);
				Assert.False(Enabled(form, "btnViewChanges") || Enabled(form, "btnSaveChanges") || Enabled(form, "btnRejectChanges"));
				Assert.False(Enabled(form, "btnClear"));
			}
		}

		[Fact]
		public void EditMarksPendingChanges()
		{
			using(Form1 form = Start())
			{
				Edit(form, 0, "title", "Chief");
				Assert.Equal("*** Pending changes ***", form.Controls["messageBar"].Text);
				Assert.True(Enabled(form, "btnViewChanges") && Enabled(form, "btnSaveChanges") && Enabled(form, "btnRejectChanges"));
			}
		}

		[Fact]
		public void ReviewShowsChangedRowsAndHideEmptiesThem()
		{
			using(Form1 form = Start())
			{
				Edit(form, 0, "title", "Chief");
				Rows(form).RemoveAt(1);
				Click(form, "btnViewChanges");
				DataView changes = (DataView)((DataGrid)form.Controls["gridChanges"]).DataSource;
				Assert.Equal(2, changes.Count);
				Assert.Equal("Sales Representative", changes[0]["title"]);
				Assert.Equal("Hide Changes", form.Controls["btnViewChanges"].Text);
				Assert.True(Enabled(form, "gridChanges"));
				Click(form, "btnViewChanges");
				Assert.Null(((DataGrid)form.Controls["gridChanges"]).DataSource);
			}
		}

		[Fact]
		public void SubmitWritesEditedAddedAndDeletedRows()
		{
			using(Form1 form = Start())
			{
				Edit(form, 0, "title", "Chief");
				Rows(form).RemoveAt(1);
				Rows(form).AddNew();
				// After one of the six rows is removed, five remain, so the added row sits at
				// position 5.
				Edit(form, 5, "lastname", "King");
				Click(form, "btnSaveChanges");
				Assert.Equal("Chief", Query("SELECT title FROM employees WHERE employeeid = 1"));
				Assert.Equal(0L, Query("SELECT COUNT(*) FROM employees WHERE employeeid = 2"));
				Assert.Equal(1L, Query("SELECT COUNT(*) FROM employees WHERE lastname = 'King'"));
				Assert.Equal("Ready.", form.Controls["messageBar"].Text);
			}
		}

		// A row changed in the database meanwhile fails, and Reject then drops its change and error.
		[Fact]
		public void SubmitMarksARowChangedMeanwhileAndRejectDropsIt()
		{
			using(Form1 form = Start())
			{
				Edit(form, 0, "title", "Chief");
				Edit(form, 1, "title", "Mine");
				// The row is changed on disk behind the form's back, so it no longer holds the
				// values the form read.
				Query("UPDATE employees SET title = 'Theirs' WHERE employeeid = 2");
				Click(form, "btnSaveChanges");
				DataRow failed = Employees(form).Rows[1];
				Assert.Equal("Modified row. Failed.", failed.RowError);
				Assert.Equal(DataRowState.Modified, failed.RowState);
				// Only the conflicting row stays Modified; the first row's update went through.
				Assert.Equal(DataRowState.Unchanged, Employees(form).Rows[0].RowState);
				Assert.Equal("Theirs", Query("SELECT title FROM employees WHERE employeeid = 2"));
				Assert.Equal("*** Pending changes ***", form.Controls["messageBar"].Text);

				Click(form, "btnRejectChanges");
				// Rejecting restores the value the form originally read, not the one now on disk.
				Assert.Equal("Vice President, Sales", failed["title"]);
				Assert.False(Employees(form).HasErrors);
				Assert.Equal("Ready.", form.Controls["messageBar"].Text);
			}
		}

		// Save Local, then the next start resumes, and Clear local ends it.
		[Fact]
		public void SaveLocalResumeAndClearLocal()
		{
			using(Form1 form = Start())
			{
				Edit(form, 0, "title", "Chief");
				Click(form, "btnLocalSave");
				Assert.True(File.Exists("_schema_.xml") && File.Exists("_diffgr_.xml"));
				Assert.True(Enabled(form, "btnClear"));
			}
			// The second form starts in the same folder and finds the files the first one left.
			using(Form1 form = Start())
			{
				Assert.Equal("Save-and-Resume [local]", form.Text);
				Assert.Equal("Chief", Employees(form).Rows[0]["title"]);
				Assert.Equal("*** Pending changes ***", form.Controls["messageBar"].Text);

				Click(form, "btnClear");
				Assert.False(File.Exists("_schema_.xml") || File.Exists("_diffgr_.xml"));
				Assert.False(Employees(form).DataSet.HasChanges());
				Assert.False(Enabled(form, "btnClear"));
			}
		}
	}
}
