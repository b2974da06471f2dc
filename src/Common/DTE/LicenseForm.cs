using System;
using System.Windows.Forms;

namespace JallaRel.Common.DTE {
	/// <summary>
	/// The add-in's tool window: lists the licenses.licx line of each licensed class of the
	/// AddinInfo in Tag.
	/// </summary>
	public class LicenseForm : Form {
		TextBox licenses = new TextBox();

		public LicenseForm() {
			licenses.Multiline = true;
			licenses.ReadOnly = true;
			licenses.Dock = DockStyle.Fill;
			Controls.Add(licenses);
		}

		protected override void OnLoad(EventArgs e) {
			AddinInfo info = (AddinInfo)Tag;
			Text = info.Name + " License Information";
			string[] lines = new string[info.LicenseClasses.Length];
			for (int i = 0; i < lines.Length; i++)
				lines[i] = info.LicenseClasses[i] + ", " + info.AssemblyName;
			licenses.Lines = lines;
			base.OnLoad(e);
		}
	}
}
