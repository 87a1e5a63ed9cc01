using System.ServiceProcess;
using System.Configuration;
using System.Configuration.Install;

namespace HRMSEmailService
{
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller:System.Configuration.Install.Installer
    {
        private System.ComponentModel.IContainer components = null;

        #region designer not to touch
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceProcessInstaller1.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.serviceProcessInstaller1_AfterInstall);
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.ServiceName = "HRMSEmailService";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});
        }
        #endregion

        public ProjectInstaller()
            : base()
        {
            InitializeComponent();//by default

        }//end construtor


        private void serviceProcessInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {
            
        }

        protected override void OnAfterInstall(System.Collections.IDictionary savedState)
        {
            
            string connectionString = "Data Source =" + Context.Parameters["DataSource"];
            string InitialCatalog = string.Empty;
            string persistSecurityInfo = string.Empty;
            string dbType = Context.Parameters["DatabaseType"];

            //1 for sql,2 for Oracle
            if (dbType == "1")
            {
                InitialCatalog = "Initial Catalog=" + Context.Parameters["InitialCatalog"];
                connectionString = connectionString + ";" + InitialCatalog;
            }
            else if (dbType == "2")
            {
                persistSecurityInfo = ";Persist Security Info=True;";
                connectionString = connectionString + ";" + persistSecurityInfo;
            }

            connectionString = connectionString + "; User ID =" + Context.Parameters["UserID"];
            connectionString = connectionString + "; Password =" + Context.Parameters["Password"];

            System.Configuration.ExeConfigurationFileMap configFileMap = new System.Configuration.ExeConfigurationFileMap();
            string fname = System.Reflection.Assembly.GetExecutingAssembly().Location + ".config";

            configFileMap.ExeConfigFilename = fname;
            System.Configuration.Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            
            System.Configuration.ConnectionStringSettings connString = null;

            config.ConnectionStrings.ConnectionStrings.Remove("HRMSConnectionStringSqlServer");
            config.ConnectionStrings.ConnectionStrings.Remove("HRMSConnectionStringORACLE");
            KeyValueConfigurationCollection settings = config.AppSettings.Settings;
            //1 for sql,2 for Oracle
            if (dbType == "1")
            {
                connString = new System.Configuration.ConnectionStringSettings("HRMSConnectionStringSqlServer", connectionString);
                settings["HRMSDatabaseName"].Value = "SQLSERVER";
            }
            else if (dbType == "2")
            {
                connString = new System.Configuration.ConnectionStringSettings("HRMSConnectionStringORACLE", connectionString);
                settings["HRMSDatabaseName"].Value = "ORACLE";
            }
            else
            {
                connString = new System.Configuration.ConnectionStringSettings("", connectionString);
                settings["HRMSDatabaseName"].Value = "";
            }

            string perfEmail = Context.Parameters["PerfEmail"];
            if (perfEmail == "1")
            {
                string PerformaceEmail = settings["PerformaceEmail"]?.Value;
                if (PerformaceEmail != null)
                {
                    settings["PerformaceEmail"].Value = "1";
                }
                else
                {
                    config.AppSettings.Settings.Add("PerformaceEmail", "1");
                }
            }
            else if (perfEmail == "2")
            {
                string PerformaceEmail = settings["PerformaceEmail"]?.Value;
                if (PerformaceEmail != null)
                {
                    settings["PerformaceEmail"].Value = "0";
                }
                else
                {
                    config.AppSettings.Settings.Add("PerformaceEmail", "0");

                }

            }
            else
            {
                string PerformaceEmail = settings["PerformaceEmail"]?.Value;
                if (PerformaceEmail != null)
                {
                    config.AppSettings.Settings.Remove("PerformaceEmail");
                }
            }

            config.ConnectionStrings.ConnectionStrings.Add(connString);
            config.Save(ConfigurationSaveMode.Modified, true);
            


            ConfigurationManager.RefreshSection("connectionStrings");
            
        }

    }
}
