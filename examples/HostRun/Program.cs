/*
 * Loads TeltaLix.dll from the program's own folder and builds a design context from the model file
 * named in the first argument. It then lists every IDesignAddIn the assembly offers and executes
 * each one named after "--addin", in the order given. With "--run" it runs the design and exits.
 * Otherwise, if add-ins opened forms, it pumps the Windows message loop until none of them is
 * visible.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HostStandIn;
using SimioAPI.Extensions;

/// <summary>
/// Does the host's part: HostRun MODEL.json [--addin NAME]... [--run]
/// </summary>
internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: HostRun MODEL.json [--addin NAME]... [--run]");
            // Exit code 2 means no model file was given.
            return 2;
        }

        var addInAssembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TeltaLix.dll"));
        var design = DesignContext.Load(args[0], addInAssembly);

        var addIns = PlugIns.Find<IDesignAddIn>(addInAssembly);
        foreach (var addIn in addIns)
        {
            var gui = addIn as IDesignAddInGuiDetails;
            Console.WriteLine($"add-in {gui?.TabName} / {gui?.GroupName} / {addIn.Name} ({addIn.Icon?.Width}x{addIn.Icon?.Height} icon)");
        }

        // Starting at 1 skips the model path, and stopping before the last argument keeps args[i +
        // 1] in range, so a trailing "--addin" without a name is ignored.
        for (var i = 1; i < args.Length - 1; i++)
        {
            if (args[i] == "--addin")
            {
                // A name may match either the display name or the class name; First throws when
                // neither matches any add-in.
                var addIn = addIns.First(x => x.Name == args[i + 1] || x.GetType().Name == args[i + 1]);
                Console.WriteLine($"execute {addIn.Name}");
                addIn.Execute(design);
            }
        }

        if (args.Contains("--run"))
        {
            design.Run();
            return 0;
        }

        // Runs the message loop until no window is visible any more.
        if (Application.OpenForms.Count > 0)
        {
            // This Windows Forms timer ticks on the UI thread every 200 ms, so the visibility
            // check runs inside the loop it ends.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                if (!Application.OpenForms.Cast<Form>().Any(x => x.Visible))
                {
                    Application.ExitThread();
                }
            };
            timer.Start();
            Application.Run();
        }

        return 0;
    }
}
