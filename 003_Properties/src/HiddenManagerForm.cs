/*
 * An invisible, zero-opacity form owns the process's message loop and starts the toast manager
 * when it loads. A folder watcher refreshes the manager whenever a matching toast file is created
 * or written. The manager closes this form through its hide callback once no toast remains on
 * screen, which ends Application.Run.
 */
using System;
using System.Windows.Forms;
using System.IO;

using PriroRio.Common;
using StructureMap;

/// <summary>
/// Hidden form that hosts the toast manager.
/// </summary>
public class HiddenManagerForm : Form
{

	#region Member Variables

	static ToastManager			s_Manager;
	static FileSystemWatcher	m_FileWatcher;

	private System.ComponentModel.IContainer components = null;

	#endregion

	#region Construction/Disposal
	public HiddenManagerForm()
	{
		InitializeComponent();
	}
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing )
	{
		if( disposing )
		{
			if( components != null )
				components.Dispose();
		}
		base.Dispose( disposing );
	}

	private void InitializeComponent()
	{
		this.SuspendLayout();
		//
		// HiddenManagerForm
		//
		this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size( 10, 10 );
		this.ControlBox = false;
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "HiddenManagerForm";
		this.Opacity = 0D;
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.Text = "HiddenManagerForm";
		this.WindowState = FormWindowState.Minimized;
		this.Load += new EventHandler( this.Toaster_Load );
		this.ResumeLayout( false );
	}
	#endregion

	void Hide()
	{
		Close();
	}
	#region Event handlers

	private void Toaster_Load(Object sender, EventArgs e)
	{
		//Create toastmanager
		ToastManager.ToastEmptyCallback hide	= new ToastManager.ToastEmptyCallback( Hide );
		s_Manager							= new ToastManager( hide );
		
		// Bring up file watcher to update when new toasts are dropped in dir
		String folder					= UpdateConstants.ToastDirectory;
		if ( Directory.Exists( folder ) )
		{
			m_FileWatcher					= new FileSystemWatcher( folder, String.Format( "{0}*{1}", ToastData.Prefix, ToastData.Suffix ) );
			m_FileWatcher.NotifyFilter		= NotifyFilters.LastWrite;
			m_FileWatcher.Created			+= new FileSystemEventHandler( HiddenManagerForm.FileSystemWatcher_Changed );
			m_FileWatcher.Changed			+= new FileSystemEventHandler( HiddenManagerForm.FileSystemWatcher_Changed );
			// Watcher events are raised on this form's thread, where Refresh can touch windows and
			// the forms timer.
			m_FileWatcher.SynchronizingObject = this;
			m_FileWatcher.EnableRaisingEvents = true;
		}
		
		// The first refresh runs 100 ms after load, once the message loop is running.
		s_Manager.StartPolling();
	}
	
	private static void FileSystemWatcher_Changed( Object sender, FileSystemEventArgs e )
	{
		s_Manager.Refresh();
	}
	#endregion
}
