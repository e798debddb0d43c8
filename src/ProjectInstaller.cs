using System.ComponentModel;
using System.Configuration.Install;

namespace VelbeVio
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// The installer registers the service as "VelbeVio" under LocalSystem with automatic
        /// start.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }
    }
}
