using System.Windows.Forms;

namespace Host;

public static class Program
{
    // Host.exe [--exit] mesh files...   With --exit the window closes by itself once everything is loaded.
    [STAThread]
    public static int Main(string[] args)
    {
        bool exit = args.Contains("--exit");
        var files = args.Where(a => a != "--exit").ToList();
        HostStart.BuildServices(Console.WriteLine);
        using var form = new Form { Text = "EvreNor", Width = 800, Height = 600 };
        HostStart.OpenScene(form, files, Console.WriteLine);
        if (exit)
        {
            form.Close();
            Console.WriteLine("closed");
            return 0;
        }
        Application.Run(form);
        return 0;
    }
}
