/*
 * Entry point: it sets exception handlers that exit the application and tells StructureMap to scan
 * this assembly and the one holding TaskScheduler so ObjectFactory lookups resolve. It runs the
 * hidden host form only when IsPrimaryInstance reports true.
 */
using System;
using System.Windows.Forms;

using PriroRio.Common;
using StructureMap;

/// <summary>
/// Application entry point that keeps a single toaster running.
/// </summary>
class Program
{
	// Enforce instance uniqueness
	static HiddenManagerForm	s_Toaster = null;
    static SingleInstance	s_SingleInstance = new SingleInstance( "Toaster", SingleInstance.Uniqueness.BySystem );

	/// <summary>
	/// The main entry point for the application.
	/// </summary>
	[STAThread]
	static void Main( String[] args )
	{
		// Any exception that escapes setup or the message loop ends Main silently.
		try
		{
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler( UnhandledExceptionHandler );
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler( ThreadExceptionHandler );

			// This must happen before the form loads, because ToastManager's constructor already
			// resolves ITaskScheduler.
			ObjectFactory.Initialize( x => { x.UseDefaultStructureMapConfigFile = false;
			x.Scan( s => s.TheCallingAssembly() );
			x.Scan( s => s.AssemblyContainingType<PriroRio.Common.TaskScheduler>() ); } );

			// Enable XP skinning
			Application.EnableVisualStyles();

			// If there are no other toast managers, let's get the party started.
			if ( Program.s_SingleInstance.IsPrimaryInstance() )
			{
				s_Toaster	= new HiddenManagerForm();
				Application.Run( s_Toaster );
			}
		}
		catch
		{}
	}
	static void UnhandledExceptionHandler( object sender, UnhandledExceptionEventArgs args )
	{
		Application.Exit();
	}

	static void ThreadExceptionHandler( object sender, System.Threading.ThreadExceptionEventArgs args )
	{
		Application.Exit();
	}
}
