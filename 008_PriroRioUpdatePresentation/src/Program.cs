/*
 * The update service's start: parses the command line, asks whether this process is the primary
 * instance, sets StructureMap up over the assemblies that hold the classes, and hands the command
 * line to the starter view, which hands it to its presenter.
 */
using System;
using System.Windows.Forms;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ICommandLine line = new CommandLine();
            line.Parse(args);
            bool primary = new SingleInstance("UpdateService", SingleInstance.Uniqueness.ByLoginSession).IsPrimaryInstance();

            ObjectFactory.Initialize(x => x.Scan(s =>
            {
                s.TheCallingAssembly();
                s.AssemblyContainingType<UpdateConstants>();
            }));

            Application.EnableVisualStyles();
            ObjectFactory.GetInstance<IUpdateServiceStarterView>().StartUpdateService(line, primary);
        }
    }
}
