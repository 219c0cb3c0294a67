// The stand-in for Visual Studio: loads the DSWatch add-in, stops a debuggee whose locals are data
// sets read from XML files, and picks the add-in's command from the code window's menu.
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using EnvDTE;

namespace VSHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: VSHost.exe DOCUMENT SELECTION [FILE.xml ...]   e.g. VSHost.exe Form1.cs orders orders.xml");
                return 2;
            }
            Host host = new Host(args[0], args[1]);
            for (int i = 2; i < args.Length; i++)
            {
                DataSet data = new DataSet();
                data.ReadXml(args[i]);
                host.Locals[Path.GetFileNameWithoutExtension(args[i])] = data;
            }

            DSWatch.Connect addIn = new DSWatch.Connect();
            host.Load(addIn);
            foreach (NamedCommand command in host.Commands)
                Console.WriteLine("command {0}: \"{1}\"", command.Name, command.ButtonText);
            foreach (var bar in host.Bars)
                Console.WriteLine("command bar \"{0}\": {1}", bar.Key, string.Join(", ", bar.Value.Controls));

            string name = host.Commands[0].Name;
            Console.WriteLine("design mode: {0}", host.QueryStatus(addIn, name));
            host.CurrentMode = dbgDebugMode.dbgBreakMode;
            vsCommandStatus status = host.QueryStatus(addIn, name);
            Console.WriteLine("break mode: {0}", status);
            if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                return 1;

            Console.WriteLine("exec {0} on \"{1}\" in {2}", name, host.Text, host.FullName);
            host.Exec(addIn, name);
            // The message loop runs until the add-in's windows are closed.
            int open = Application.OpenForms.Count;
            foreach (Form form in Application.OpenForms)
                form.FormClosed += delegate { if (--open == 0) Application.ExitThread(); };
            if (open > 0)
                Application.Run();
            return 0;
        }
    }
}
