using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Backend.Tests.Lissy;
using Backend.Tests.Service;
using cyvivan.Connect.Configuration;
using Xunit;

namespace Backend.Tests.Configuration
{
    /// <summary>
    /// The settings editor's report part behind its licence check: its Main form over a cyvivan.Connect.exe.config in the
    /// working directory that points at the LISSY stand-in database; List &amp; Label finds its printer through the
    /// private CUPS server (CUPS_SERVER) of scripts/test.sh.
    /// </summary>
    [Collection(ServiceHostTests.Collection)]
    public class ReportEditorTests
    {
        [Fact]
        public void ListsTheReportsShowsTheFiltersAndOpensTheDesignerWithTheFilteredData()
        {
            var oldDirectory = Environment.CurrentDirectory;
            var directory = Path.Combine(Path.GetTempPath(), "cyvivan.Configuration-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            var layout = Path.Combine(directory, "kursliste.lst");
            // The layout is created beforehand. The test later reads this same file to see what
            // the designer put into it.
            File.WriteAllText(layout, "Kursliste");
            using (var lissy = new LissyDatabase())
            {
                lissy.Exec("insert into KURS (KURS_ID, KNR, PERIODE, TITEL1, STATUS) values (500, '241-100', '2030H', 'Spanisch A1', 'geplant'), (600, '241-600', '2030H', 'Italienisch A1', 'geplant')");
                // REP_SELVAR holds three CRLF-separated lines of the same width: the grid labels,
                // the columns they filter, and one letter per column. REP_SELECT carries @WHERE,
                // where the filter is expected to narrow the rows to course 241-100.
                lissy.Exec("insert into REP (REP_ID, REP_FLABEL, REP_DATEI, REP_FORTYP, REP_SELECT, REP_SELVAR, REP_WEBFREIGABE, REP_AKTIV, REP_NOTRANSLATOR) values " +
                           "(900, 'Kursliste', 'kursliste', 'lst', 'select KURS.KNR, KURS.TITEL1 from KURS @WHERE', @selvar, 'J', 'J', 'J')",
                    new { selvar = "Kurs-Nr.,Titel\r\nKURS.KNR,KURS.TITEL1\r\nC,C" });
                // LLDir points at the temporary directory, which is where kursliste.lst was
                // written.
                new XDocument(new XElement("configuration", new XElement("appSettings",
                    new XElement("add", new XAttribute("key", "TargetSystemConfig"),
                        new XAttribute("value", "{ConnectionString:\"" + lissy.Config.ConnectionString + "\",DbType:MSSQL,TargetType:LISSY,UserId:WS,IsEncrypted:False}")),
                    new XElement("add", new XAttribute("key", "NotificationOptions"), new XAttribute("value", "{LLDir:\"" + directory + "\"}")))))
                    .Save(Path.Combine(directory, "cyvivan.Connect.exe.config"));
                // Main reads cyvivan.Connect.exe.config from the working directory, so the
                // directory is changed only after that file is saved.
                Environment.CurrentDirectory = directory;
                try
                {
                    using (var form = new Main())
                    {
                        form.Show();
                        Application.DoEvents();
                        var reports = (ListBox)form.Controls.Find("lstReports", true).Single();
                        Assert.Equal(new[] { "Kursliste" }, reports.Items.Cast<object>().Select(reports.GetItemText));
                        var filters = (DataGridView)form.Controls.Find("dgvSelektion", true).Single();
                        Assert.Equal(new object[] { "Kurs-Nr.", "Titel" }, filters.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));

                        // This is column 2 of the first filter row, which is Kurs-Nr.
                        filters[2, 0].Value = "241-100";
                        // A failure shows a message box: closed, so the test fails instead of waiting.
                        var closer = new Timer { Interval = 2000 };
                        // Every tick closes all open forms except Main.
                        closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());
                        closer.Start();
                        ((Button)form.Controls.Find("btnDesigner", true).Single()).PerformClick();
                        closer.Stop();
                    }

                    var project = File.ReadAllText(layout);
                    // Only the columns of the select appear, and only the course matching the
                    // filter; the other course is absent.
                    Assert.Contains("Fields=KNR;TITEL1", project);
                    Assert.Contains("Row=241-100;Spanisch A1", project);
                    Assert.DoesNotContain("Italienisch", project);
                }
                finally
                {
                    Environment.CurrentDirectory = oldDirectory;
                    Directory.Delete(directory, true);
                }
            }
        }
    }
}
