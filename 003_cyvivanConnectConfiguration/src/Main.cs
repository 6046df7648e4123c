using System;
using System.IO;
using System.Windows.Forms;
using log4net;

namespace cyvivan.Connect.Configuration
{
    /// <summary>
    /// Main window of the settings tool: the settings of cyvivan.Connect.exe.config (working
    /// directory) in a property grid, written back with "Speichern".
    /// </summary>
    public partial class Main : Form
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(Main));

        /// <summary>
        /// Real password of the connection string while the grid shows "[hidden]" (PasswordConverter).
        /// </summary>
        public static string tmpPassword;

        private readonly ConfigAppHost appHost = new ConfigAppHost();
        private readonly AnnotatedSettings settings;

        public Main()
        {
            InitializeComponent();
            this.Text += " " + ThisAssembly.Git.Tag;

            settings = appHost.LoadSettings();
            lblStatus.Text = Path.GetFullPath(ConfigAppHost.CONFIG_PATH);
        }

        private void Main_Load(object sender, EventArgs e)
        {
            propertyGrid.SelectedObject = settings;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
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
