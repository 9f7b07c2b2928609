using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using HostStandIn;
using SimioAPI;
using SimioAPI.Extensions;
using TeltaLix;
using TeltaLix.UI;

/// <summary>
/// WindowDriver MODEL.json: executes the agent library add-in twice, hides its window and executes it
/// again while the model changes (once while hidden, once after), then clicks Start; prints what the
/// window and the run show.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        var design = DesignContext.Load(args[0], typeof(AgentLibraryAddIn).Assembly);
        var addIn = PlugIns.Find<IDesignAddIn>(design.AddInAssembly).OfType<AgentLibraryAddIn>().Single();
        addIn.Execute(design);
        addIn.Execute(design);
        var form = Application.OpenForms.OfType<AgentManagementForm>().Single();
        Console.WriteLine($"windows {Application.OpenForms.Count}");
        Console.WriteLine("agent types " + string.Join(", ", ((ListBox)form.Controls["agentTypes"]).Items.Cast<object>()));

        var changes = 0;
        AgentLibraryAddIn.Context.ModelChanged += (sender, e) => changes++;
        form.Close();
        Pump();
        Move(design);
        Console.WriteLine($"hidden {!form.Visible}, changes {changes}");
        addIn.Execute(design);
        Pump();
        Move(design);
        Console.WriteLine($"shown {form.Visible}, changes {changes}");

        design.Log = Console.Out;
        ((Button)form.Controls["start"]).PerformClick();
        foreach (var message in ((ListBox)form.Controls["messages"]).Items)
        {
            Console.WriteLine($"message {message}");
        }
    }

    /// <summary>
    /// Moves the model's first object and gives the listeners a second to see it.
    /// </summary>
    private static void Move(DesignContext design)
    {
        var moved = design.ActiveModel.Objects[0];
        moved.Location = new FacilityLocation(moved.Location.X + 1, moved.Location.Y, moved.Location.Z);
        Pump();
    }

    /// <summary>
    /// Runs the message loop for a second.
    /// </summary>
    private static void Pump()
    {
        var watch = Stopwatch.StartNew();
        while (watch.ElapsedMilliseconds < 1000)
        {
            Application.DoEvents();
        }
    }
}
