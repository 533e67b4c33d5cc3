using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using SaveAndRes_CS;
using Xunit;

namespace SaveAndRes_CS.Tests
{
	// Each test starts Form1 as Main does, in a folder of its own four levels below
	// a copy of the database, so that ..\..\..\..\myemployees.mdb names that copy.
	// The tests share the current directory: they stay in one class, never in parallel.
	public class Form1Tests : IDisposable
	{
		private string m_root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private string m_startDir = Directory.GetCurrentDirectory();

		public Form1Tests()
		{
			string work = Path.Combine(m_root, "a", "b", "c", "d");
			Directory.CreateDirectory(work);
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "myemployees.mdb"), Path.Combine(m_root, "myemployees.mdb"));
			Directory.SetCurrentDirectory(work);
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(m_startDir);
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
			return form.Controls[name].Enabled;
		}

		private static DataTable Employees(Form1 form)
		{
			return ((DataSet)((DataGrid)form.Controls["grid"]).DataSource).Tables["Employees"];
		}

		[Fact]
		public void StartLoadsDatabaseEvenWithAStraySchemaFile()
		{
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
	}
}
