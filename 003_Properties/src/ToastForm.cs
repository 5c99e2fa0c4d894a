/*
 * A borderless 250 by 140 window shows one reminder's title, text and up to three buttons, and
 * moves itself toward a target point with a timer. On load it parks just below the bottom right of
 * the working area. Callers then shift the target with SlideUpOne or SlideDownOne, and each timer
 * tick steps the window a few pixels until it arrives. A button click launches its command, then
 * either republishes the reminder for later or removes it, and closes the window. The close
 * reports back through the closed callback unless Dismiss did the closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using PriroRio.Common;
using PriroRio.ToasterManaged.Properties;
using StructureMap;

/// <summary>
/// Floating toast window
/// </summary>
public class ToastForm : Form
{
	#region Member Variables

	#region Constants

	// Move constants
	private const Int32 PixelsDefaultMoveDelta = 4;
	/// <summary>
	/// Timer period in milliseconds; with the 4 pixel step a toast moves about 267 pixels per
	/// second.
	/// </summary>
	private const Int32 MoveInterval = 15;

	// Layout constants
	private const Int32 Margin = 10;

	// Spacing between stacked toasts
	private const Int32 ToastSpacing = 2;

	#endregion

	// Controls
	private System.ComponentModel.IContainer components = null;
	private System.Windows.Forms.Timer moveTimer;
	private Label toastText;
	private Label toastTitle;
	private Button leftButton;
	private Button rightButton;
	private PictureBox closeButton;

	/// <summary>
	/// When true, Toast_Load skips parking the window at the screen corner and leaves the move
	/// target as it was.
	/// </summary>
	private Boolean		m_Ignoring = false;

	//Move
	private Boolean		m_bMoving;
	/// <summary>
	/// Screen point the move timer steers toward; OffsetTarget changes only its Y, so X stays at
	/// the parked column.
	/// </summary>
	private Point		m_AimLocation;

	//Data
	private ToastData	m_Data;

	//Events
	public delegate void ToastClosedCallback(ToastForm closedToast);
	private ToastClosedCallback m_ClosedDelegate;
	private Boolean		m_Open = true;

	#endregion

	#region Member Properties
	/// <summary>
	/// Get Reminder time of toast
	/// </summary>
	public DateTime GetDisplayDate() { return m_Data.DisplayDate; }
	/// <summary>
	/// Get filename of toast
	/// </summary>
	public String GetFilename() { return m_Data.Filename; }

	public String GetUniqueFamilyId() { return m_Data.UniqueFamilyId; }
	#endregion

	#region Construction, disposal

	/// <summary>
	/// In-place constructor. The toast will immediately be shown on the screen
	/// </summary>
	/// <param name="data"></param>
	public ToastForm( ToastData data, Boolean bIgnoring )
		: this( data, null )
	{
		this.m_Ignoring = bIgnoring;
	}

	/// <summary>
	/// Deferred constructor. The invoker must immediately call either
	/// Ignore() or SlideBy on this toast
	/// </summary>
	/// <param name="data"></param>
	/// <param name="closedDelegate"></param>
	public ToastForm( ToastData data, ToastClosedCallback closedDelegate )
	{
		this.InitializeComponent();

		// Create a move timer
		this.moveTimer.Interval = MoveInterval;

		// Set up data members
		this.m_bMoving			= false;
		this.m_Data				= data;
		this.m_ClosedDelegate	= closedDelegate;

		// Configure UI
		if ( this.m_Data.BackgroundImage == ToastData.BackgroundType.NI )
		{
			this.BackgroundImage		= Resources.ToastBackgroundNI;
		}

		this.toastTitle.Text		= this.m_Data.Title;
		this.toastText.Text			= this.m_Data.Text;
		// Buttons must hold at least three entries: index 0 feeds the left button, 1 the right
		// button and 2 the close image.
		this.closeButton.Visible	= this.m_Data.Buttons[ 2 ].Visible;

		this.leftButton.Text	= this.m_Data.Buttons[0].Label;
		this.leftButton.Visible = this.m_Data.Buttons[0].Visible;

		this.rightButton.Text	= this.m_Data.Buttons[1].Label;
		this.rightButton.Visible = this.m_Data.Buttons[1].Visible;

		// Center a single-button layout
		if ( true == this.leftButton.Visible && false == this.rightButton.Visible )
		{
			Point centerLocation		= this.leftButton.Location;
			// Example: form width 250 and button width 70 give X = 90, centring the lone button
			// while Y stays at 105.
			centerLocation.X			= ( this.Width - this.leftButton.Width ) / 2;
			this.leftButton.Location	= centerLocation;
		}
		else if ( false == this.leftButton.Visible && true == this.rightButton.Visible )
		{
			Point centerLocation		= this.rightButton.Location;
			centerLocation.X			= ( this.Width - this.rightButton.Width ) / 2;
			this.rightButton.Location	= centerLocation;
		}

		// Shield buttons that require elevation
		if ( true == m_Data.Buttons[ 0 ].RequiresElevation )
		{
			UIUtils.SetShieldIcon( this.leftButton, true );
		}
		if ( true == m_Data.Buttons[ 1 ].RequiresElevation )
		{
			UIUtils.SetShieldIcon( this.rightButton, true );
		}
	}

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.moveTimer = new System.Windows.Forms.Timer( this.components );
		this.toastText = new Label();
		this.toastTitle = new Label();
		this.leftButton = new Button();
		this.rightButton = new Button();
		this.closeButton = new PictureBox();
		((ISupportInitialize)( this.closeButton )).BeginInit();
		this.SuspendLayout();
		//
		// moveTimer
		//
		this.moveTimer.Tick += new EventHandler( this.moveTimer_Tick );
		//
		// toastText
		//
		this.toastText.Anchor = AnchorStyles.Top;
		this.toastText.AutoEllipsis = true;
		this.toastText.ForeColor = Color.Black;
		this.toastText.BackColor = Color.Transparent;
		this.toastText.Location = new Point( 12, 62 );
		this.toastText.Name = "toastText";
		this.toastText.Size = new Size( 226, 40 );
		this.toastText.TabIndex = 0;
		this.toastText.TextAlign = ContentAlignment.TopCenter;
		//
		// toastTitle
		//
		this.toastTitle.AutoEllipsis = true;
		this.toastTitle.ForeColor = Color.Black;
		this.toastTitle.BackColor = Color.Transparent;
		this.toastTitle.Font = new Font( "Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)) );
		this.toastTitle.Location = new Point( 12, 44 );
		this.toastTitle.Name = "toastTitle";
		this.toastTitle.Size = new Size( 226, 16 );
		this.toastTitle.TabIndex = 1;
		this.toastTitle.TextAlign = ContentAlignment.TopCenter;
		//
		// leftButton
		//
		this.leftButton.BackColor = Color.FromArgb( 224, 224, 224 );
		this.leftButton.Cursor = Cursors.Default;
		this.leftButton.FlatStyle = FlatStyle.System;
		this.leftButton.Location = new Point( 40, 105 );
		this.leftButton.Name = "leftButton";
		this.leftButton.Size = new Size( 70, 23 );
		this.leftButton.TabIndex = 2;
		this.leftButton.UseVisualStyleBackColor = false;
		this.leftButton.Click += new EventHandler( this.leftButton_Click );
		//
		// rightButton
		//
		this.rightButton.BackColor = Color.FromArgb( 224, 224, 224 );
		this.rightButton.FlatStyle = FlatStyle.System;
		this.rightButton.Location = new Point( 140, 105 );
		this.rightButton.Name = "rightButton";
		this.rightButton.Size = new Size( 70, 23 );
		this.rightButton.TabIndex = 4;
		this.rightButton.UseVisualStyleBackColor = false;
		this.rightButton.Click += new EventHandler( this.rightButton_Click );
		//
		// closeButton
		//
		this.closeButton.Cursor = Cursors.Default;
		this.closeButton.Image = Resources.ToastClose;
		this.closeButton.Location = new Point( 232, 7 );
		this.closeButton.Name = "closeButton";
		this.closeButton.Size = new Size( 11, 11 );
		this.closeButton.SizeMode = PictureBoxSizeMode.StretchImage;
		this.closeButton.TabIndex = 5;
		this.closeButton.TabStop = false;
		this.closeButton.Click += new EventHandler( this.closeButton_Click );
		//
		// ToastForm
		//
		this.AutoScaleDimensions = new SizeF( 6F, 13F );
		this.AutoScaleMode = AutoScaleMode.Font;
		this.BackgroundImage = Resources.ToastBackground;
		this.BackgroundImageLayout = ImageLayout.Stretch;
		this.ClientSize = new Size( 250, 140 );
		this.Controls.Add( this.closeButton );
		this.Controls.Add( this.rightButton );
		this.Controls.Add( this.leftButton );
		this.Controls.Add( this.toastTitle );
		this.Controls.Add( this.toastText );
		this.DoubleBuffered = true;
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
		this.MinimizeBox = false;
		this.Name = "Toast";
		this.ShowInTaskbar = false;
		this.Text = "Toast";
		this.FormClosed += new FormClosedEventHandler( this.Toast_Closed );
		this.Load += new EventHandler( this.Toast_Load );
		((ISupportInitialize)( this.closeButton )).EndInit();
		this.ResumeLayout( false );
	}
	#endregion

	#region Equality
	/// <summary>
	/// Relies on ToastData's == operator; LoadToasts replaces the window whenever this returns
	/// false for a reread file.
	/// </summary>
	public Boolean Matches( ToastData other )
	{
		return m_Data == other;
	}
	#endregion

	#region Move
	public void OffsetTarget( Int32 position )
	{
		this.m_AimLocation.Y	+= position;
		MoveStart();
	}
	/// <summary>
	/// With animated set, position counts toast slots: the target moves by position times the
	/// height plus 2 pixels of spacing, or minus 2 when negative, so one slot up is -140 - 2 = -142
	/// pixels and one down is +142. Otherwise position is raw pixels.
	/// </summary>
	public void SlideBy( Int32 position, Boolean animated )
	{
		if ( true == animated )
		{
			if ( position >= 0 )
			{
				OffsetTarget( ( position * Height ) + ToastForm.ToastSpacing );
				return;
			}
			OffsetTarget( ( position * Height ) - ToastForm.ToastSpacing );
		}
		else
		{
			OffsetTarget( position );
		}
	}
	public void SlideByNegated( Int32 position, Boolean animated )
	{
		SlideBy( -position, animated );
	}
	/// <summary>
	/// Move the toast up by one position.
	/// </summary>
	public void SlideUpOne()
	{
		SlideByNegated( 1, true );
	}
	public void SlideForward( Int32 position, bool animated )
	{
		SlideBy( position, animated );
	}
	/// <summary>
	/// Move the toast down by one position.
	/// </summary>
	public void SlideDownOne()
	{
		SlideForward( 1, true );
	}
	/// <summary>
	/// The flag keeps repeated OffsetTarget calls during a move from restarting the timer; the next
	/// tick simply steers to the new target.
	/// </summary>
	private void MoveStart()
	{
		// Start the move timer
		if ( false == this.m_bMoving )
		{
			this.m_bMoving = true;
			this.moveTimer.Start();
		}
	}
	private void MoveStop()
	{
		// Stop the move timer
		if ( true == this.m_bMoving )
		{
			this.moveTimer.Stop();
			this.m_bMoving = false;
		}
	}
	/// <summary>
	/// Each tick moves each axis 4 pixels toward the target, or exactly the remaining distance when
	/// under 4, so the window lands on it. Example: a 142 pixel climb takes 35 ticks of 4 (140) and
	/// then one tick of 2.
	/// </summary>
	private void moveTimer_Tick( Object sender, EventArgs e )
	{
		// Distance computation
		Int32 iDeltaX	= this.m_AimLocation.X - Location.X;
		Int32 iDeltaY	= this.m_AimLocation.Y - Location.Y;
		Int32 iX		= PixelsDefaultMoveDelta;
		Int32 iY		= PixelsDefaultMoveDelta;
		if (iDeltaX < 0)
		{
			iX					*= -1;
		}
		if ( iDeltaY < 0)
			iY					*= -1;

		// Throttling
		if ( Math.Abs( iDeltaX ) < PixelsDefaultMoveDelta )
			iX					= iDeltaX;

		if ( Math.Abs( iDeltaY ) < PixelsDefaultMoveDelta )
			iY					= iDeltaY;

		// Movement
		if ( 0 != iX )
			Left				+= iX;
		if ( 0 != iY )
			Top					+= iY;

		// Should we stop yet?
		if ( Location == this.m_AimLocation )
		{
			TopMost = true;
			MoveStop();
		}
	}
	#endregion

	#region Form events
	private void Toast_Load(Object sender, EventArgs e)
	{
		if ( !this.m_Ignoring )
		{
			// Example: a working area whose right edge is at 1920 gives Left = 1920 - (250 + 10) = 1660;
			// Top at the area's bottom puts the window just below its bottom edge, so a later
			// SlideUpOne raises it into view.
			this.Left		= SystemInformation.WorkingArea.Right - ( Size.Width + ToastForm.Margin );
			this.Top		= SystemInformation.WorkingArea.Bottom;

			this.m_AimLocation			= Location;
		}
	}

	/// <summary>
	/// An empty command skips launching. Any launch result other than -1 cancels persistence, so
	/// the reminder is removed. Otherwise a persisting button snoozes it by moving its display date
	/// persistHours ahead and republishing it.
	/// </summary>
	void ButtonClickAction( String command, String args, Boolean persist, Int32 persistHours, Boolean shield )
	{
		if ( command != String.Empty )
		{
			if ( -1 != ObjectFactory.GetInstance<ILaunchProcess>().Launch( command, args, false, shield ) )
			{
				persist = false;
			}
		}

		if( persist )
		{
			// Reset the toast
			this.m_Data.DisplayDate		= DateTime.Now.AddHours( persistHours );
			ToastPublisher.Publish( this.m_Data );
		}
		else
		{
			// Clean this toast up so it may now be removed from the queue
			ToastPublisher.Remove( this.m_Data );
		}

		// Close the window. This will invoke the Closed callback.
		Close();
	}

	private void leftButton_Click( Object sender, System.EventArgs e )
	{
		ToastButtonData button = this.m_Data.Buttons[0];
		ButtonClickAction( button.Command, button.Arguments, button.Persist, button.PersistHours, button.RequiresElevation );
	}
	private void rightButton_Click( Object sender, System.EventArgs e )
	{
		ToastButtonData button = this.m_Data.Buttons[1];
		ButtonClickAction( button.Command, button.Arguments, button.Persist, button.PersistHours, button.RequiresElevation );
	}
	private void closeButton_Click( Object sender, System.EventArgs e )
	{
		ToastButtonData button = this.m_Data.Buttons[2];
		ButtonClickAction( button.Command, button.Arguments, button.Persist, button.PersistHours, button.RequiresElevation );
	}

	/// <summary>
	/// Runs for button closes and for Dismiss, but only button closes reach the manager's
	/// OnToastClosed, which restacks the other toasts.
	/// </summary>
	private void Toast_Closed( Object sender, FormClosedEventArgs args )
	{
		if ( true == m_Open && null != m_ClosedDelegate )
		{
			// Inform queue that this toast closed
			m_ClosedDelegate( this );
		}
	}
	#endregion
	
	#region Dispose
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
	protected override void Dispose( Boolean disposing )
	{
		if( disposing )
		{
			if ( null != this.components )
			{
				this.components.Dispose();
			}
		}
		base.Dispose( disposing );
	}
	#endregion

	/// <summary>
	/// Clearing m_Open first keeps Toast_Closed from calling the manager back while the manager is
	/// already updating its own maps.
	/// </summary>
	public void Dismiss( )
	{
		this.m_Open	= false;
		this.Close( );
	}
}
