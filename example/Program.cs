// Does the IDE's part: connects the add-in to the IDE stand-in, prints its menu, then runs each
// command id given on the command line. Usage: Example [--project PATH] [id ...]
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using JallaRel.Oracle.Addin;
using JallaRel.Stubs;

static class Program {
	[STAThread]
	static void Main(string[] args) {
		int first = args.Length > 1 && args[0] == "--project" ? 2 : 0;
		IdeStandIn ide = new IdeStandIn(Marshal.GenerateProgIdForType(typeof(OracleAddin)), first == 2 ? args[1] : null);
		OracleAddin addin = new OracleAddin();
		Array custom = new object[0];
		addin.OnConnection(ide.Dte, ext_ConnectMode.ext_cm_AfterStartup, ide.AddIn, ref custom);
		Console.Write(ide.Menu());
		for (int i = first; i < args.Length; i++) {
			string name = ide.AddIn.ProgID + "." + args[i];
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object text = null, variantIn = null, variantOut = null;
			bool handled = false;
			((IDTCommandTarget)addin).QueryStatus(name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
			((IDTCommandTarget)addin).Exec(name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref variantIn, ref variantOut, ref handled);
			Console.WriteLine(name + ": status " + status + ", handled " + handled);
		}
		if (Application.OpenForms.Count > 0)
			Application.Run(Application.OpenForms[0]);
	}
}
