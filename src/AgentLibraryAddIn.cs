/*
 * Adds the agent library to Simio as a design add-in and opens its management window. The first
 * click configures logging, brings user settings forward and creates the static
 * AgentSimulationContext that all later windows share. Each click restarts the context's polling
 * listeners and shows the window, restoring an open one rather than making another. Hiding the
 * window stops the listeners.
 */
using SimioAPI.Extensions;
using TeltaLix.UI;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TeltaLix
{
    public class AgentLibraryAddIn : IDesignAddIn, IDesignAddInGuiDetails
    {
        /// <summary>
        /// Set on the first Execute, which makes Executing true from then on.
        /// </summary>
        public static AgentSimulationContext Context;

        public string CategoryName => string.Empty;
        public string TabName => "TELMELIN";
        public string GroupName => "AddIns";
        public string Name => "Simio AgentLibrary";
        public string Description => "Extension which adds agent modelling and simulation functionality to Simio";
        public Image Icon => Properties.Resources.AgentImg_32;
        public static bool Executing => Context != null;

        public void Execute(IDesignContext context)
        {
            // At most one management window is opened here; a window that is found is restored to
            // normal size and brought forward.
            var form = Application.OpenForms.OfType<AgentManagementForm>().FirstOrDefault();

            if (form != null)
            {
                form.WindowState = FormWindowState.Normal;

                // Hiding the window cancelled the listeners, so they are restarted here before it
                // is shown again; Run also ends those still running for a window left open.
                Context.Run();

                form.Show();
                form.Focus();
            }
            else
            {
                if (Context == null)
                {
                    ConfigureLogging();
                    UpgradeSettings();

                    Context = new AgentSimulationContext(context);
                }

                var newForm = new AgentManagementForm(Context);

                // Attached once to each new window, so every later hide stops the listeners that
                // the latest Run started.
                newForm.VisibleChanged += (sender, args) =>
                {
                    if (((Form)sender).Visible == false)
                    {
                        Context.Stop();
                    }
                };

                Context.Run();

                newForm.Show();
            }
        }

        private static void UpgradeSettings()
        {
            var settings = Properties.Settings.Default;
            var userSettingsChanged = false;
            Version settingsVersion;
            if (!Version.TryParse(settings.SettingsVersion, out settingsVersion)) // User settings not upgraded yet
            {
                userSettingsChanged = true;
            }
            else if (settingsVersion < System.Reflection.Assembly.GetEntryAssembly().GetName().Version)
            {
                userSettingsChanged = true;
            }

            if (userSettingsChanged)
            {
                settings.Upgrade();
                settings.SettingsVersion = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                settings.Save();
            }
        }

        public static bool IsPelvodor
        {
            // True only when both the machine name and the user name equal fixed values, ignoring
            // case.
            get { return String.Equals(Environment.MachineName, "devbox-ws", StringComparison.OrdinalIgnoreCase) && String.Equals(Environment.UserName, "dev.user", StringComparison.OrdinalIgnoreCase); }
        }

        private void ConfigureLogging()
        {
            var assemblyFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // The path is built from the add-in assembly's own folder, not the host's. The true
            // argument tells NLog to ignore errors in the file.
            NLog.LogManager.Configuration = new NLog.Config.XmlLoggingConfiguration(assemblyFolder + "\\NLog.config", true);
        }
    }
}
