/*
 * Adds an About button to the same ribbon tab as the agent library. Clicking it opens a fixed web
 * page through the system's default handler.
 */
using TeltaLix.Properties;

namespace TeltaLix
{
    using System.Diagnostics;
    using System.Drawing;

    using SimioAPI.Extensions;

    public class TelmelinAddIn : IDesignAddIn, IDesignAddInGuiDetails
    {
        public string CategoryName => string.Empty;

        public string TabName => "TELMELIN";

        public string GroupName => "About";

        public string Name => "Simulation@TELMELIN";

        public string Description => "Take a look and enjoy!";

        public Image Icon => Resources.icon_telmelin;

        public void Execute(IDesignContext designContext)
        {
            Process.Start("https://simulation-lab.example/de/");
        }
    }
}
