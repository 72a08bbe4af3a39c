using System;
using System.Windows.Forms;

namespace Lornevia.EchoSounderViews.SounderViewForms
{
	/// <summary>
	/// Percentage slider, 0 to 100. Value keeps the exact value it was given; ValueChangedEvent is
	/// raised only when the user moves the slider, never when code sets Value.
	/// </summary>
	public class UserControl1 : System.Windows.Forms.UserControl
	{
		public delegate void ValueChangedEventHandler(object sender, EventArgs args);
		public event ValueChangedEventHandler ValueChangedEvent;

		private TrackBar trackBar = new TrackBar();
		private Label label = new Label();
		private float value;

		public UserControl1()
		{
			trackBar.AutoSize = false;
			trackBar.Maximum = 100;
			trackBar.TickStyle = TickStyle.None;
			trackBar.Dock = DockStyle.Fill;
			trackBar.Scroll += new EventHandler(trackBar_Scroll);
			label.Dock = DockStyle.Right;
			label.Width = 48;
			label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			Controls.Add(trackBar);
			Controls.Add(label);
			Value = 0;
		}

		public float Value
		{
			get { return value; }
			set
			{
				this.value = value;
				trackBar.Value = (int)Math.Round(Math.Max(0, Math.Min(100, value)));
				label.Text = value.ToString("f1") + " %";
			}
		}

		private void trackBar_Scroll(object sender, EventArgs e)
		{
			Value = trackBar.Value;
			if (ValueChangedEvent != null)
			{
				ValueChangedEvent(this, EventArgs.Empty);
			}
		}
	}
}
