using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;
using JallaRel.Oracle.Addin;
using JallaRel.Stubs;
using Microsoft.Win32;
using Xunit;

public class OracleAddinTests : IDisposable {
	const string DbMonitorKey = @"Software\JallaRel\DBMonitor";
	IdeStandIn ide;
	IDTCommandTarget addin;

	public OracleAddinTests() {
		// Also clears any value left behind by an earlier run. The false argument means that
		// deleting a key that does not exist throws nothing.
		Dispose();
	}

	public void Dispose() {
		Registry.CurrentUser.DeleteSubKeyTree(DbMonitorKey, false);
	}

	static void SetSelf(string value) {
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DbMonitorKey))
			key.SetValue("Self", value);
	}

	/// <summary>
	/// The trailing newline matches the AppendLine after every line of IdeStandIn.Menu.
	/// </summary>
	static string Lines(params string[] lines) {
		return string.Join(Environment.NewLine, lines) + Environment.NewLine;
	}

	void Connect(string project) {
		// The ProgID comes from the add-in's type, so the names built in Exec match the prefix
		// that OracleAddin checks.
		ide = new IdeStandIn(Marshal.GenerateProgIdForType(typeof(OracleAddin)), project);
		OracleAddin oracleAddin = new OracleAddin();
		Array custom = new object[0];
		oracleAddin.OnConnection(ide.Dte, ext_ConnectMode.ext_cm_AfterStartup, ide.AddIn, ref custom);
		addin = oracleAddin;
	}

	/// <summary>
	/// Returns Handled, so an option other than DoDefault can be tested.
	/// </summary>
	bool Exec(string id, vsCommandExecOption option = vsCommandExecOption.vsCommandExecOptionDoDefault) {
		object variantIn = null, variantOut = null;
		bool handled = false;
		addin.Exec(ide.AddIn.ProgID + "." + id, option, ref variantIn, ref variantOut, ref handled);
		return handled;
	}

	[Fact]
	public void DbMonitorIsInstalledOnlyWithAPathInSelf() {
		// Without the key the result is false. An empty value also gives false, while any
		// non-empty path gives true, even one that does not exist.
		Assert.False(OracleAddin.IsDbMonitorInstalled());
		SetSelf("");
		Assert.False(OracleAddin.IsDbMonitorInstalled());
		SetSelf("/opt/dbmonitor/dbmonitor");
		Assert.True(OracleAddin.IsDbMonitorInstalled());
	}

	[Fact]
	public void MenuHoldsTheCommandsInOrderWithTheDbMonitorItemThatFits() {
		Connect(null);
		// Without "Self", the menu lists the download item right after the web page item.
		Assert.Equal(Lines("O&racle", "  DBMonitor &Web Page", "  Do&wnload DBMonitor", "  ----",
			"  &JallaRel Home Page", "  &Migration Wizard...", "  &Oracle Package Wizard...", "  ----",
			"  &Data Adapter Wizard...", "  OraDirect .NET &Help", "  ----", "  &License Information..."), ide.Menu());
		// The menu is built in OnConnection, so SetSelf must come before Connect to change it. The
		// separators move along with the Run item.
		SetSelf("/opt/dbmonitor/dbmonitor");
		Connect(null);
		Assert.Equal(Lines("O&racle", "  DBMonitor &Web Page", "  ----", "  &JallaRel Home Page",
			"  &Migration Wizard...", "  &Oracle Package Wizard...", "  &Data Adapter Wizard...", "  ----",
			"  &Run DBMonitor", "  OraDirect .NET &Help", "  ----", "  &License Information..."), ide.Menu());
	}

	[Fact]
	public void HelpOpensTheHelpPageThenSyncsTheContents() {
		Connect(null);
		Assert.True(Exec("Help"));
		// The second call carries an empty argument, hence the trailing space.
		Assert.Equal(new[] { "ExecuteCommand View.ShowWebBrowser ms-help://JallaRel.Oracle/OraDirect/Overview.html",
			"ExecuteCommand Help.SyncContents " }, ide.Log);
	}

	[Fact]
	public void PagesAndAbsentDbMonitorNavigateTheBrowser() {
		Connect(null);
		// && stops at the first unhandled command, and each of the three handled commands adds one
		// navigation to the log.
		Assert.True(Exec("HomePage") && Exec("DbMonitorPage") && Exec("DBMonitor"));
		Assert.Equal(new[] { "Navigate http://www.jallarel.com/ vsNavigateOptionsDefault",
			"Navigate http://www.jallarel.com/dbmonitor/download.html vsNavigateOptionsDefault",
			"Navigate http://www.jallarel.com/dbmonitor/download.html vsNavigateOptionsDefault" }, ide.Log);
	}

	[Fact]
	public void InstalledDbMonitorIsStarted() {
		// Builds a shell script that creates a marker file, named after the script plus ".ran",
		// when it runs. This needs a Unix-like system with sh and chmod.
		string program = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		File.WriteAllText(program, "#!/bin/sh\ntouch \"$0.ran\"\n");
		System.Diagnostics.Process.Start("chmod", "+x " + program).WaitForExit();
		SetSelf(program);
		Connect(null);
		Assert.True(Exec("DBMonitor"));
		// Process.Start does not wait for the program, so the loop polls up to 100 × 50 ms, or 5
		// s.
		for (int i = 0; i < 100 && !File.Exists(program + ".ran"); i++)
			System.Threading.Thread.Sleep(50);
		Assert.True(File.Exists(program + ".ran"));
		// An empty log shows that the browser was not used.
		Assert.Empty(ide.Log);
		File.Delete(program + ".ran");
		File.Delete(program);
	}

	[Fact]
	public void WizardsStartForTheActiveProjectAndItsFolder() {
		string folder = Path.Combine(Path.GetTempPath(), "Demo");
		Connect(Path.Combine(folder, "Demo.csproj"));
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try {
			Assert.True(Exec("OraclePackageWizard") && Exec("MigrationWizard") && Exec("DataAdapterWizard"));
		}
		finally {
			Console.SetOut(console);
		}
		Assert.Equal(Lines("Package wizard: project Demo, folder " + folder,
			"Migration wizard: project Demo, folder " + folder,
			"Data adapter wizard: project Demo, folder " + folder), output.ToString());
	}

	[Fact]
	public void LicenseOpensTheToolWindowWithTheLicensedClasses() {
		Connect(null);
		Assert.True(Exec("License"));
		// The window opens without blocking, and this takes it to be the only open form. It is
		// closed in finally.
		Form form = System.Windows.Forms.Application.OpenForms[0];
		try {
			Assert.Equal("OraDirect .NET License Information", form.Text);
			// Each of the nine licensed classes is paired with the assembly name.
			Assert.Equal(Array.ConvertAll(new[] { "Connection", "Command", "DataAdapter", "CommandBuilder", "Script",
				"DataTable", "Package", "Loader", "Monitor" }, name => "JallaRel.Oracle.Oracle" + name + ", OraDirect"),
				((TextBox)form.Controls[0]).Lines);
		}
		finally {
			form.Close();
		}
	}

	[Fact]
	public void OnlyDoDefaultRunsAndOnlyOwnCommandsAreEnabled() {
		Connect(null);
		// PromptUser is not DoDefault, so the command is not handled and nothing is logged.
		Assert.False(Exec("HomePage", vsCommandExecOption.vsCommandExecOptionPromptUser));
		Assert.Empty(ide.Log);
		vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported, other = status;
		object text = null;
		addin.QueryStatus(ide.AddIn.ProgID + ".HomePage", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
		addin.QueryStatus("Edit.Copy", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref other, ref text);
		Assert.Equal(vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled, status);
		Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, other);
	}
}
