/*
 * Builds the add-in's menu and runs the commands that every add-in shares. OnConnection keeps the
 * host and the add-in, adds a popup to the IDE's menu bar, captions it with
 * GetAddinInfo().CaptionParent and keeps the popup's command bar in menu. It then calls
 * RegisterCommands, where the derived class declares its own items, and adds the License item
 * last. Calls from the IDE reach Exec through the explicit IDTCommandTarget.Exec and the virtual
 * ExecuteCommand, so a derived class sees each call before the shared Exec does. DeclareCommand
 * needs menu, so it works only after OnConnection has set it.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.Win32;

namespace JallaRel.Common.DTE {
	/// <summary>
	/// What every JallaRel add-in shares: the menu on the IDE's menu bar, the common commands and
	/// the license window. The IDE names each command ProgID + "." + id.
	/// </summary>
	public abstract class DteAddinBase : IDTExtensibility2, IDTCommandTarget {
		/// <summary>
		/// Exec accepts both this id and "DBMonitor". It reads the registry only for "DBMonitor",
		/// so this id always navigates the browser.
		/// </summary>
		protected const string DbMonitorCommandName = "DbMonitorPage";
		protected const string DbMonitorCommandStr = "DBMonitor &Web Page";
		protected const string DbMonitorCommandTooltip = "Browse DBMonitor web page";
		protected const string jallaRelDbMonUrl = "http://www.jallarel.com/dbmonitor/download.html";
		protected const string DbMonitorRunCaption = "&Run DBMonitor";
		protected const string DbMonitorRunTooltip = "Run DBMonitor";
		protected const string MigrCommandId = "MigrationWizard";
		protected const string DataAdapterWizardName = "DataAdapterWizard";
		protected const string DataAdapterWizardCmdName = "&Data Adapter Wizard...";
		protected const string DataAdapterWizardCmdTooltip = "Run Data Adapter Wizard";
		protected const string OraDirectHelpCommandName = "OraDirect .NET &Help";
		protected const string OraDirectHelpCommandTooltip = "Show OraDirect .NET help";
		const string jallaRelHomeUrl = "http://www.jallarel.com/";

		/// <summary>
		/// Set in OnConnection. Every other member assumes OnConnection has already run.
		/// </summary>
		protected DTE2 Application;
		protected AddIn AddInInstance;
		/// <summary>
		/// The popup's command bar. DeclareCommand appends each new item to it, and it is null
		/// until OnConnection sets it.
		/// </summary>
		CommandBar menu;

		/// <summary>
		/// This is the prefix of every full command name. For example, a ProgID of "A.B" and the id
		/// "License" give "A.B.License".
		/// </summary>
		protected string CommandCaptionParent {
			get { return AddInInstance.ProgID; }
		}

		protected abstract AddinInfo GetAddinInfo();
		protected abstract void RegisterCommands();
		protected abstract Form CreateToolWindow();
		protected abstract void LaunchDataSetWizard();
		protected abstract void LaunchMigrationWizard();

		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom) {
			Application = (DTE2)application;
			AddInInstance = (AddIn)addInInst;
			CommandBar menuBar = ((CommandBars)Application.CommandBars)["MenuBar"];
			// The last argument makes the popup temporary, so the IDE does not save it between
			// sessions. No Before position is given, so the popup goes at the end of the menu bar.
			CommandBarPopup popup = (CommandBarPopup)menuBar.Controls.Add(MsoControlType.msoControlPopup,
				Type.Missing, Type.Missing, Type.Missing, true);
			popup.Caption = GetAddinInfo().CaptionParent;
			menu = popup.CommandBar;
			// menu must already be set here, because RegisterCommands calls DeclareCommand.
			// License is declared after the derived items with beginGroup set, so it always comes
			// last, below a separator.
			RegisterCommands();
			DeclareCommand("License", "&License Information...", "Show license information", true);
		}

		public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom) { }
		public void OnAddInsUpdate(ref Array custom) { }
		public void OnStartupComplete(ref Array custom) { }
		public void OnBeginShutdown(ref Array custom) { }

		protected CommandBarControl DeclareCommand(string id, string caption, string tooltip, bool beginGroup) {
			object[] contextGuids = new object[] { };
			Command command = ((Commands2)Application.Commands).AddNamedCommand2(AddInInstance, id, caption,
				tooltip, true, 0, ref contextGuids);
			// Position Count + 1 puts the new control after the ones already there, so the menu
			// shows the items in the order they were declared.
			CommandBarControl control = (CommandBarControl)command.AddControl(menu, menu.Controls.Count + 1);
			control.BeginGroup = beginGroup;
			return control;
		}

		/// <summary>
		/// Assumes the control created for the command is a CommandBarButton. The colour of the
		/// bitmap's top-left pixel becomes the mask's transparent colour.
		/// </summary>
		protected void DeclareCommand(string id, string caption, string tooltip, bool beginGroup, Bitmap bitmap) {
			CommandBarButton button = (CommandBarButton)DeclareCommand(id, caption, tooltip, beginGroup);
			try {
				stdole.StdPicture picture = PictureConverter.FromBitmap(bitmap);
				button.Picture = picture;
				button.Mask = PictureConverter.ConvertWithPalette(picture, bitmap.GetPixel(0, 0));
			}
			catch (DllNotFoundException) {
				// No OLE picture can be made without Oleaut32.dll (as under Mono): the button keeps its caption.
			}
		}

		public void QueryStatus(string CmdName, vsCommandStatusTextWanted NeededText,
			ref vsCommandStatus StatusOption, ref object CommandText) {
			// Any name with this prefix is reported as supported and enabled, whatever the id. For
			// other names StatusOption keeps the caller's value, so "Edit.Copy" stays Unsupported.
			if (CmdName.StartsWith(CommandCaptionParent + '.'))
				StatusOption = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
		}

		/// <summary>
		/// Routes each IDE call through the virtual ExecuteCommand, so an override can handle its
		/// own ids first.
		/// </summary>
		void IDTCommandTarget.Exec(string CmdName, vsCommandExecOption ExecuteOption,
			ref object VariantIn, ref object VariantOut, ref bool Handled) {
			ExecuteCommand(CmdName, ExecuteOption, ref VariantIn, ref VariantOut, ref Handled);
		}

		public virtual void ExecuteCommand(string CommandName, vsCommandExecOption ExecuteOption,
			ref object VariantIn, ref object VariantOut, ref bool Handled) {
			// An override that does not handle an id can call this base version to reach the
			// shared commands.
			Exec(CommandName, ExecuteOption, ref VariantIn, ref VariantOut, ref Handled);
		}

		/// <summary>
		/// Runs the commands that every add-in shares. Handled is true only for those.
		/// </summary>
		public void Exec(string CmdName, vsCommandExecOption ExecuteOption,
			ref object VariantIn, ref object VariantOut, ref bool Handled) {
			string prefix = CommandCaptionParent + '.';
			// Gives null for commands of other add-ins. For example, "A.B.HomePage" with the
			// prefix "A.B." gives "HomePage".
			string id = CmdName.StartsWith(prefix) ? CmdName.Substring(prefix.Length) : null;
			// Any option other than DoDefault, and any foreign name, leaves Handled false and runs
			// nothing.
			Handled = ExecuteOption == vsCommandExecOption.vsCommandExecOptionDoDefault && id != null;
			if (!Handled)
				return;
			if (id == MigrCommandId)
				LaunchMigrationWizard();
			else if (id == DataAdapterWizardName)
				LaunchDataSetWizard();
			else if (id == "HomePage")
				Application.ItemOperations.Navigate(jallaRelHomeUrl, vsNavigateOptions.vsNavigateOptionsDefault);
			else if (id == "DBMonitor" || id == DbMonitorCommandName) {
				// A missing or empty "Self" value falls back to the download page.
				string program = id == "DBMonitor"
					? Registry.GetValue(@"HKEY_CURRENT_USER\Software\JallaRel\DBMonitor", "Self", null) as string : null;
				if (string.IsNullOrEmpty(program))
					Application.ItemOperations.Navigate(jallaRelDbMonUrl, vsNavigateOptions.vsNavigateOptionsDefault);
				else
					System.Diagnostics.Process.Start(program);
			}
			else if (id == "License") {
				// Each run opens a new window. Tag is set before Show because LicenseForm reads it
				// in OnLoad.
				Form form = CreateToolWindow();
				form.Tag = GetAddinInfo();
				form.Show();
			}
			else
				Handled = false;
		}

		/// <summary>
		/// The first active project, its folder, and the designer of the active window (null when
		/// there is none).
		/// </summary>
		protected void GetActiveDesignerHost(out IDesignerHost host, out Project project, out string current_folder) {
			// If there is no active project, both project and current_folder come back null.
			Array projects = (Array)Application.ActiveSolutionProjects;
			project = projects.Length > 0 ? (Project)projects.GetValue(0) : null;
			current_folder = project == null ? null : Path.GetDirectoryName(project.FullName);
			// host is null when the active window's object is not an IDesignerHost.
			host = Application.ActiveWindow.Object as IDesignerHost;
		}
	}
}
