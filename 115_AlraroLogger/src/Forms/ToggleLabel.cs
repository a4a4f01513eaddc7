/*
 * A Label that works as a checkbox: a mouse press followed by a release on it flips IsChecked, and
 * its background color shows the state, hover and press. Each real change first raises a
 * cancellable IsCheckedChanging, then applies the checked or unchecked look, then raises
 * IsCheckedChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Alraro.Logger.Forms
{
    /// <summary>
    /// A Label which changes its appearance when it is toggled. Allows to simulate checkboxes.
    /// </summary>
    [DefaultEvent("IsCheckedChanged")]
	public class ToggleLabel : Label
	{
		public event EventHandler IsCheckedChanged;

		protected virtual void OnIsCheckedChanged(EventArgs e)
		{
			if (IsCheckedChanged != null) IsCheckedChanged( this, e );
		}

		public event EventHandler IsCheckedChanging;

		/// <summary>
		/// A handler can veto the change by setting Cancel to true, so IsChecked keeps its old
		/// value and IsCheckedChanged is not raised.
		/// </summary>
		protected virtual void OnIsCheckedChanging(CancelEventArgs e)
		{
			if (IsCheckedChanging != null) IsCheckedChanging( this, e );
		}

		private bool isChecked = false;

        /// <summary>
        /// Gets or sets the checked state of the ToggleLabel.
        /// </summary>
        [ DefaultValue(false)]
		public bool IsChecked
		{
			get
			{
				return isChecked;
			}
			set
			{
				// Setting the current value again returns here and raises no events.
				if (isChecked == value) return;
				CancelEventArgs e = new CancelEventArgs();
				OnIsCheckedChanging( e );
				if (e.Cancel) return;
				
				// The assignment stores the new state and the branch tests that stored value, so
				// true picks the checked look.
				if (isChecked = value)
				{
					this.BackColor = System.Drawing.Color.Gold;
					BorderStyle = BorderStyle.FixedSingle;
				}
				else
				{
					this.BackColor = System.Drawing.SystemColors.Control;
					BorderStyle = BorderStyle.None;
				}

				OnIsCheckedChanged( EventArgs.Empty );
			}
		}

		private bool mouseOver = false;

		private bool mouseDown = false;

		private System.ComponentModel.IContainer components;

		public ToggleLabel()
		{
			InitializeComponent();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint (pe);
		}

        /// <summary>
        /// Event is raised when Mouse enters the Label.
        /// </summary>
        /// <param name="e"></param>
		protected override void OnMouseEnter(EventArgs e)
		{
			mouseOver = true;
			if (isChecked)
			{
				this.BackColor = Color.Yellow;
			}
			else
			{
				this.BackColor = Color.Khaki;
			}

			base.OnMouseEnter (e);
		}

		/// <summary>
		/// Event is raised when Mouse leaves the Label.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseLeave(EventArgs e)
		{
			if (isChecked)
			{
				this.BackColor = Color.Gold;
			}
			else
			{
				this.BackColor = SystemColors.Control;
			}

			base.OnMouseLeave (e);
			mouseOver = false;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			mouseDown = true;
			// While pressed, the label shows the color of the opposite state as a preview: Khaki
			// when checked, Gold when unchecked.
			if (isChecked)
			{
				this.BackColor = Color.Khaki;
			}
			else
			{
				this.BackColor = Color.Gold;
			}

			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// The toggle goes through the IsChecked property so the events fire and can cancel it;
			// a release without a press on this label does not toggle.
			if (mouseDown) IsChecked = !IsChecked;
			base.OnMouseUp (e);
			mouseDown = false;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
