/*
 * Loads the settings once through ConfigAppHost, binds them to the grid and, on save, writes the
 * same edited object back. The report list, the filter refresh and the designer all resolve their
 * services from that one host. Each handler logs and shows its error instead of rethrowing, so a
 * database or designer failure leaves the window open and the settings still editable.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using log4net;
using ServiceStack;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration
{
    /// <summary>
    /// Main window of the settings tool: the settings of cyvivan.Connect.exe.config (working
    /// directory) in a property grid, written back with "Speichern"; beside it the reports of the
    /// configured database with the chosen one's filters, opened in the List &amp; Label designer
    /// with its data.
    /// </summary>
    public partial class Main : Form
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(Main));

        /// <summary>
        /// Real password of the connection string while the grid shows "[hidden]" (PasswordConverter).
        /// </summary>
        public static string HiddenPassword;

        /// <summary>
        /// Created with the form and disposed in Dispose, so every resolve below uses one
        /// container.
        /// </summary>
        private readonly ConfigAppHost appHost = new ConfigAppHost();
        private readonly AnnotatedSettings settings;

        public Main()
        {
            InitializeComponent();
            this.Text += " " + ThisAssembly.Git.Tag;

            // The grid edits this instance in place. That is why btnSave_Click can save it without
            // reading the grid back.
            settings = appHost.LoadSettings();
            lblStatus.Text = Path.GetFullPath(ConfigAppHost.CONFIG_PATH);
        }

        private void Main_Load(object sender, EventArgs e)
        {
            propertyGrid.SelectedObject = settings;
            try
            {
                using (var dbContext = appHost.Resolve<DbContextFactory>().CreateDbContext(readOnly: true))
                {
                    // Lists the reports visible to the Admin role. ToList finishes the query
                    // before the read-only context is disposed.
                    lstReports.DataSource = appHost.Resolve<IReportRepository>().All(dbContext, UserAccountRole.Admin).ToList();
                }
            }
            catch (Exception ex)
            {
                s_log.Error("Loading reports failed.", ex);
                lblStatus.Text = "Berichte nicht geladen: " + ex.Message;
            }
        }

        private void lstReports_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Safe() lets a report without filters clear the builder with an empty sequence.
            reportFilterBuilder.LoadFilters(((InternalReport)lstReports.SelectedItem).Filters.Safe());
        }

        private void btnDesigner_Click(object sender, EventArgs e)
        {
            var report = (InternalReport)lstReports.SelectedItem;
            try
            {
                // The context and the data stay open until OpenDesigner returns. The status line
                // is set only after that, and is skipped when anything throws.
                using (var dbContext = appHost.Resolve<DbContextFactory>().CreateDbContext(readOnly: true))
                using (var data = appHost.Resolve<IReportDataProvider>().GetDataFromDb(dbContext, report, reportFilterBuilder.ExtractSelection()))
                {
                    new ListLabelReportingPdfCreator(appHost.Resolve<IConfigurationManager>(), appHost.Resolve<AvailablePrinters>())
                        .OpenDesigner(report.Path, data);
                }
                lblStatus.Text = "Designer beendet: " + report.Path;
            }
            catch (Exception ex)
            {
                s_log.Error("Opening the designer failed.", ex);
                MessageBox.Show(this, ex.Message, "Designer fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // On failure the settings object keeps its edits, so the user can correct them and
                // save again.
                appHost.SaveConfig(settings);
                lblStatus.Text = "Gespeichert: " + Path.GetFullPath(ConfigAppHost.CONFIG_PATH);
            }
            catch (Exception ex)
            {
                s_log.Error("Saving failed.", ex);
                MessageBox.Show(this, ex.Message, "Speichern fehlgeschlagen", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
