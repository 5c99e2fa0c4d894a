/*
 * Keeps reminder windows keyed by file path, loaded from the toast folder, and shows each one once
 * its display date has passed, stacking shown toasts upward from the screen corner. Three maps
 * share the state: m_Toasts holds every loaded window, m_DisplayedToasts holds the shown ones with
 * their stack slot, and m_ResourceMap maps a family id to the file that owns it. Each Refresh
 * rereads the folder, shows what is due and rearms the timer for the next hidden toast. When no
 * toast is on screen, it schedules the helper's task for the earliest pending toast and calls the
 * hide callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;

using PriroRio.Common;
using StructureMap;
using System.Windows.Forms;

//Display manager
class ToastManager
{
	#region Member Variables
	
	//Timer to poll for toasts
	private Timer						m_Timer;
	
	//List of toasts - keys are toast filenames
	private Dictionary<String,ToastForm>	m_Toasts;

	//List of displayed toasts and their stack positions
	private Dictionary<String,Int32>	m_DisplayedToasts;

	// Lookup from resource->toast
	private Dictionary<String,String>	m_ResourceMap;
	
	//Callback
	public delegate void ToastEmptyCallback();
	private ToastEmptyCallback			m_HideToaster;
	/// <summary>
	/// Holds the file search pattern used by LoadToasts: the prefix, then a wildcard, then the
	/// suffix.
	/// </summary>
	private string						m_searchPattern;

	#endregion
	#region Construction/Disposal
	
	public ToastManager( ToastEmptyCallback hideToasterCallback )
	{
		this.m_HideToaster = hideToasterCallback;

		this.m_Toasts			= new Dictionary<String,ToastForm>();
		this.m_DisplayedToasts	= new Dictionary<String, int>();
		this.m_ResourceMap		= new Dictionary<String,String>();

		// Set up our filename prefix and suffix
		m_searchPattern = string.Format( "{0}*{1}", ToastData.Prefix, ToastData.Suffix );
		
		//Create a timer
		this.m_Timer			= new Timer();
		this.m_Timer.Interval	= 100;
		this.m_Timer.Tick		+= new EventHandler( this.m_Timer_Tick );
		try {
			// While the helper runs it needs no return task, so the task is deleted and any
			// failure is ignored; OnAllToastsFinished creates a new task if toasts remain.
			ObjectFactory.GetInstance<ITaskScheduler>().DeleteScheduledTask( ToastPublisher.ToasterTaskName );
		}
		catch{}
	}
	#endregion
	
	#region Update
	public void Refresh()
	{
		// Kill the timer
		this.m_Timer.Stop();
		
		// Update state
		LoadToasts();
		// Loading must come first so that files dropped since the last pass can be shown in this
		// same pass.
		ShowDueToasts();
		
		// Reinitialize if necessary
		if ( this.m_Toasts.Count != this.m_DisplayedToasts.Count )
		{
			// Toasts are waiting, schedule the next update for when they are due
			// A toast due more than about 24.8 days ahead gets the longest interval; the tick rearms it.
			this.m_Timer.Interval	= (Int32)Math.Min( GetNextUpdateTime().TotalMilliseconds, Int32.MaxValue - 100 );

			// This margin makes the toast strictly past its date when the tick runs, because
			// ShowDueToasts compares with <.
			this.m_Timer.Interval += 100;// Give it an extra 100 milliseconds buffer

			// Restart the timer
			this.m_Timer.Start();
		}
	}

	/// <summary>
	/// Resets the timer to a short interval (100 milliseconds) to spur an immediate update.
	/// Used because setting the Interval does not restart the timer.
	/// </summary>
	public void StartPolling()
	{
		// Kill the timer
		this.m_Timer.Stop();

		// Reset the timer to a small interval
		this.m_Timer.Interval = 100;
		
		// Restart the timer
		this.m_Timer.Start();
	}

	/// <summary>
	/// Takes the earliest display date among hidden toasts only, and returns TimeSpan.Zero when
	/// that date has already passed.
	/// </summary>
	private TimeSpan GetNextUpdateTime()
	{
		DateTime nextUpdate = DateTime.MaxValue;

		//For each non-visible toast
		foreach ( ToastForm toast in this.m_Toasts.Values )
		{
			//If toast will become visible before nextUpdate
			if ( toast.GetDisplayDate() < nextUpdate && !toast.Visible )
			{
				nextUpdate				= toast.GetDisplayDate();
			}
		}

		//If the next update is already due
		if ( nextUpdate <= DateTime.Now )
			return TimeSpan.Zero;

		//Return date span
		return nextUpdate - DateTime.Now;
	}
	#endregion
	
	#region Management
	public bool LoadToasts()
	{
		String folder = string.Empty;
		try
		{
			folder					= UpdateConstants.ToastDirectory;
		}
		catch
		{
			return false;
		}

		if ( !Directory.Exists( folder ) )
			return false;

		String[] toastfiles			= Directory.GetFiles( folder, m_searchPattern );

		ToastForm.ToastClosedCallback del	= new ToastForm.ToastClosedCallback( OnToastClosed );

		foreach( String file in toastfiles )
		{
			try
			{
				// Read toast
				ToastData data		= new ToastData( file );

				//If toast is already in queue
				if( this.m_Toasts.ContainsKey( file ) )
				{
					//If new data is different, replace the toast
					if ( !this.m_Toasts[file].Matches( data ) )
					{
						// A rewritten file whose data no longer matches gets a new window;
						// RemoveToast first clears the old family entry so the Add below does not
						// collide.
						RemoveToast( this.m_Toasts[file] );
						this.m_Toasts.Add( file, new ToastForm( data, del ) );
						this.m_ResourceMap.Add( data.UniqueFamilyId, file );
					}
					continue;
				}
				else if (this.m_ResourceMap.ContainsKey(data.UniqueFamilyId))
				{
					// Another file already holds this family id, so its toast and file are removed
					// and the new file takes over; at most one toast per family is kept.
					ToastForm removeToast = m_Toasts[m_ResourceMap[data.UniqueFamilyId]];
					RemoveToast(removeToast);
					File.Delete(removeToast.GetFilename());
				}

				//Create new toast
				this.m_Toasts.Add( file, new ToastForm( data, del ) );
				this.m_ResourceMap.Add( data.UniqueFamilyId, file );
			}
			catch
			{
				// A file that fails to parse, or whose Add hits a duplicate key, is skipped and
				// read again on the next pass.
				continue;
			}
		}

		return true;
	}
	#endregion
	
	#region Display
	/// <summary>
	/// Shows the specified toast in queue for the first time.
	/// </summary>
	/// <param name="toast"></param>
	private void DisplayToast( ToastForm toast)
	{
		String toastname	= toast.GetFilename();

		// Verify toast is in queue
		if( !this.m_Toasts.ContainsValue( toast ) )
		{
			// Can't happen!
			throw new ArgumentException( "Toast is invalid" );
		}

		// If this toast is already displayed
		if ( this.m_DisplayedToasts.ContainsKey( toastname ) )
		{
			// Close this instance
			toast.Dismiss();
			
			// The closed window leaves both maps; its file gets a new window when the folder is next loaded.
			PermanentlyRemoveToast( toast );
			return;
		}

		// Add to displayed toasts map
		this.m_DisplayedToasts.Add( toastname, 0 );

		//Display toast
		toast.Show();

		try
		{
			// Move every displayed toast up one position
			ArrayList list		= new ArrayList( this.m_DisplayedToasts.Keys );
			foreach ( String displayed in list )
			{
				this.m_DisplayedToasts[displayed]++;
				this.m_Toasts[displayed].SlideUpOne();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Remove toast from array
	/// </summary>
	/// <param name="toast"></param>
	private void RemoveToast( ToastForm toast )
	{
		// Make sure it is closed
		toast.Dismiss();

		//If toast is displayed, make sure the toasts above it are moved
		if( this.m_DisplayedToasts.ContainsKey( toast.GetFilename() ) )
		{
			// A shown toast goes through PermanentlyRemoveToast so the toasts above it drop down
			// to close the gap.
			PermanentlyRemoveToast(toast);
			return;
		}

		//Simply remove it
		m_ResourceMap.Remove(toast.GetUniqueFamilyId());
		this.m_Toasts.Remove( toast.GetFilename() );
	}

	private void PermanentlyRemoveToast(ToastForm toast)
	{
		String toastname	= toast.GetFilename();

		//Verify that toast is displayed
		if( !this.m_Toasts.ContainsValue( toast ) || !this.m_DisplayedToasts.ContainsKey( toastname ) )
		{
			//This should never happen.
			throw new ArgumentException( "Toast is invalid" );
		}

		// Slot of the removed toast; toasts with a larger slot sit higher on screen.
		Int32 itemIndex	= this.m_DisplayedToasts[ toastname ];
		//Remove toast from toasts collection
		this.m_DisplayedToasts.Remove( toastname );
		this.m_Toasts.Remove( toastname );
		this.m_ResourceMap.Remove(toast.GetUniqueFamilyId());

		//Move all toasts that appear after it
		ArrayList list		= new ArrayList( this.m_DisplayedToasts.Keys );

		//For each toast in the displayed map
		foreach ( String displayed in list )
		{
			//If it is farther up than the current toast
			if ( this.m_DisplayedToasts[displayed] > itemIndex )
			{
				// Decrease its position
				this.m_DisplayedToasts[displayed]--;
				// Example: with slots 1, 2 and 3 shown, removing slot 2 moves slot 3 to slot 2 and
				// slides it down 142 pixels, while slot 1 stays where it is.
				this.m_Toasts[displayed].SlideDownOne();
			}
		}
	}
	/// <summary>
	/// Shows all the toasts that are in queue if the time to display them has passed. If there are no toasts left, remove Toaster from startup.
	/// </summary>
	public void ShowDueToasts()
	{
		//If there are toasts in queue; a copy, as DisplayToast may remove from the map
		foreach ( ToastForm toast in new ArrayList( this.m_Toasts.Values ) )
		{
			//If toast is ready for display
			if ( toast.GetDisplayDate() < DateTime.Now && !toast.Visible )
			{
				// Show it
				DisplayToast( toast );
			}
		}

		if ( this.m_DisplayedToasts.Count == 0 )
		{
			OnAllToastsFinished();
		}
	}

	public void OnToastClosed( ToastForm closedToast )
	{
		// Called from ToastForm.Toast_Closed after a button has closed the window.
		PermanentlyRemoveToast( closedToast );
		if ( this.m_DisplayedToasts.Count != 0 )
			return;
		OnAllToastsFinished();
	}

	/// <summary>
	/// conditionally (re)configure toaster task, then hide the toaster
	/// </summary>
	private void OnAllToastsFinished()
	{
		// When nothing is shown, any toasts still loaded are ones that are not yet due.
		if ( this.m_Toasts.Count > 0 )
		{
			//schedule the toaster for the toasts that are not yet due
			ITaskScheduler taskScheduler				= ObjectFactory.GetInstance<ITaskScheduler>();
			String	toasterExecutable		= UpdateConstants.ToasterExe;
			taskScheduler.ScheduleTask( ToastPublisher.ToasterTaskName, toasterExecutable, toasterExecutable,
				DateTime.Now + GetNextUpdateTime(), ScheduledExecutionFrequency.OnceOnlyTask );
		}
		// The hide callback closes the hidden host form.
		if (this.m_HideToaster != null)
			this.m_HideToaster();
	}
	#endregion

	#region event and delegate handlers

	private void m_Timer_Tick( Object sender, EventArgs e)
	{
		// Just call update
		this.Refresh();
	}
	#endregion
}
