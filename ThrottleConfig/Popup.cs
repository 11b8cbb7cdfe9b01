/*
 * A small borderless window, centred on the screen, whose only content is a "Loading..." label
 * filling it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ThrottleConfig
{
	/// <summary>
	/// The "Loading..." splash shown while ThrottleConfig starts.
	/// </summary>
	public class Popup : Form
	{
		public Popup()
		{
			Label loading = new Label();
			loading.Text = "Loading...";
			loading.TextAlign = ContentAlignment.MiddleCenter;
			loading.Dock = DockStyle.Fill;
			this.Controls.Add(loading);
			this.FormBorderStyle = FormBorderStyle.None;
			this.StartPosition = FormStartPosition.CenterScreen;
			// The docked label stretches to this fixed client size, so its text stays centred in
			// the box.
			this.ClientSize = new Size(160, 40);
			this.Text = "ThrottleConfig";
		}
	}
}
