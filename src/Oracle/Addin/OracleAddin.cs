/*
 * Plugs Oracle tooling into the IDE through the shared add-in base. GetAddinInfo supplies identity
 * and license class names, and RegisterCommands declares the menu commands, picking some of them
 * by whether DBMonitor is installed. ExecuteCommand handles the package wizard and help itself and
 * forwards every other default-execution command to the base class. The three wizard launchers
 * share one pattern: resolve the active designer host, project and folder, warn when no project is
 * selected, and show any exception as an error box.
 */
using System;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel.Design;
using EnvDTE;
using Microsoft.Win32;
using Extensibility;
using JallaRel.Common.DTE;
using JallaRel.Oracle.Wizards;

namespace JallaRel.Oracle.Addin {
	[GuidAttribute("29FF54D2-1E6A-4c32-9DF2-77E829EE1B9B"), ProgId("JallaRel.Oracle.Addin.OracleAddin")]
	public class OracleAddin : DteAddinBase {
		/// <summary>
		/// Registry path under HKCU and the value name that IsDbMonitorInstalled reads.
		/// </summary>
		const string DbMonitorKeyName = @"Software\JallaRel\DBMonitor", DbMonitorSelfId = "Self";
		const string MigrCommandName = "&Migration Wizard...";
		const string MigrCommandToolTip = "Run OraDirect .NET Migration Wizard";
		const string PackWizCommandName = "&Oracle Package Wizard...";
		const string PackWizCommandToolTip = "Run Typed Oracle Package Wizard";
		/// <summary>
		/// Matched in ExecuteCommand as CommandCaptionParent + '.' + this id.
		/// </summary>
		string PackWizCommandId = "OraclePackageWizard";

		/// <summary>
		/// AddinInfo is declared without new, so each of its fields must be assigned here before
		/// return; a field added to the struct must be set in this method too.
		/// </summary>
		protected override AddinInfo GetAddinInfo() {
			AddinInfo info;

			info.Name = "OraDirect .NET";
			info.AddInUniqueKey = @"Software\JallaRel\OraDirect";
			info.CaptionParent = "O&racle";
			info.LicenseKeyLib = "JallaRel.Oracle";
			info.AssemblyName = "OraDirect";
			// Fully qualified type names handed to the base class together with LicenseKeyLib.
			info.LicenseClasses = new string[] {
          "JallaRel.Oracle.OracleConnection",
          "JallaRel.Oracle.OracleCommand",
          "JallaRel.Oracle.OracleDataAdapter",
          "JallaRel.Oracle.OracleCommandBuilder",
          "JallaRel.Oracle.OracleScript",
          "JallaRel.Oracle.OracleDataTable",
          "JallaRel.Oracle.OraclePackage",
          "JallaRel.Oracle.OracleLoader",
          "JallaRel.Oracle.OracleMonitor"
        };

			return info;
		}

		protected override System.Windows.Forms.Form CreateToolWindow() {
			return new LicenseForm();
		}

		/// <summary>
		/// Returns true only when the key exists and its Self value is a non-empty string; a
		/// missing key or value gives false, and a non-string value makes the cast throw.
		/// </summary>
		public static bool IsDbMonitorInstalled() {
			string id = null;

			// Look for DBMonitor key in HKCU
			RegistryKey rkDbMonitor = Registry.CurrentUser.OpenSubKey(DbMonitorKeyName);
			if (rkDbMonitor != null) {
				id = (string)rkDbMonitor.GetValue(DbMonitorSelfId);
				rkDbMonitor.Close();
			}
			return (id != null && id != "");
		}

		/// <summary>
		/// Both DBMonitor declarations use the id "DBMonitor", and they sit under opposite install
		/// checks, so only the download entry or the run entry is declared.
		/// </summary>
		protected override void RegisterCommands() {
			DeclareCommand(DbMonitorCommandName, DbMonitorCommandStr, DbMonitorCommandTooltip, false);
			if (!IsDbMonitorInstalled()) {
				DeclareCommand("DBMonitor", "Do&wnload DBMonitor", jallaRelDbMonUrl, false);
			}
			DeclareCommand("HomePage", "&JallaRel Home Page", "Browse JallaRel home page", true);
			DeclareCommand(MigrCommandId, MigrCommandName, MigrCommandToolTip, false,
				new System.Drawing.Bitmap(typeof(OracleAddin), "Wizard.bmp"));
			DeclareCommand(PackWizCommandId, PackWizCommandName, PackWizCommandToolTip, false,
				new System.Drawing.Bitmap(typeof(OracleAddin), "OraclePackageWizard.bmp"));
			// Reads the registry again, so the install state is checked twice per registration.
			bool isDbMonitorMissing = !IsDbMonitorInstalled();
			DeclareCommand(DataAdapterWizardName, DataAdapterWizardCmdName, DataAdapterWizardCmdTooltip,
				isDbMonitorMissing, new System.Drawing.Bitmap(typeof(OracleAddin), "DataSetWizard.bmp"));
			if (!isDbMonitorMissing) {
				DeclareCommand("DBMonitor", DbMonitorRunCaption, DbMonitorRunTooltip, true,
					new System.Drawing.Bitmap(typeof(OracleAddin), "DbMonitor.bmp"));
			}
			DeclareCommand("Help", OraDirectHelpCommandName, OraDirectHelpCommandTooltip, false,
				new System.Drawing.Bitmap(typeof(OracleAddin), "Help.bmp"));
		}

		public override void ExecuteCommand(string CommandName, vsCommandExecOption ExecuteOption,
			ref object VariantIn, ref object VariantOut, ref bool Handled) {
			Handled = false;
			// Other execute options leave Handled false so the IDE keeps processing the command.
			if (ExecuteOption == vsCommandExecOption.vsCommandExecOptionDoDefault) {
				if (CommandName == CommandCaptionParent + '.' + PackWizCommandId) {
					LaunchPackageWizard();
				}
				//Display Microsoft Help, Contents
				else if (CommandName == CommandCaptionParent + '.' + "Help") {
					// Opens the help page first, then syncs the Contents pane to it.
					Application.ExecuteCommand("View.ShowWebBrowser", "ms-help://JallaRel.Oracle/OraDirect/Overview.html");
					Application.ExecuteCommand("Help.SyncContents", "");
				}
				else
					base.Exec(CommandName, ExecuteOption, ref VariantIn, ref VariantOut, ref Handled);
				// Set after base.Exec, so it replaces whatever Handled value the base wrote.
				Handled = true;
			}
		}

		/// <summary>
		/// Catches every exception and reports its message, so a wizard failure never propagates
		/// into the IDE.
		/// </summary>
		protected override void LaunchDataSetWizard() {
			try {
				IDesignerHost host;
				Project project;
				string current_folder;
				GetActiveDesignerHost(out host, out project, out current_folder);
				if (project == null)
					MessageBox.Show("Unable to start wizard. No project selected.",
						GetAddinInfo().Name,
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
				else
					OracleWizardLauncherService.ActivateDasaSetWizard(host, project, Application, current_folder);
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, GetAddinInfo().Name,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		protected void LaunchPackageWizard() {
			try {
				IDesignerHost host;
				Project project;
				string current_folder;
				GetActiveDesignerHost(out host, out project, out current_folder);
				if (project == null)
					MessageBox.Show("Unable to start wizard. No project selected.",
						GetAddinInfo().Name,
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
				else
					OraclePackWizardLauncherService.ActivatePackageWizard(host, project, current_folder);
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, GetAddinInfo().Name,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Unlike the package wizard, this launcher also passes the DTE Application object to the
		/// wizard service.
		/// </summary>
		protected override void LaunchMigrationWizard() {
			try {
				IDesignerHost host;
				Project project;
				string current_folder;
				GetActiveDesignerHost(out host, out project, out current_folder);
				if (project == null)
					MessageBox.Show("Unable to start wizard. No project selected.",
						GetAddinInfo().Name,
						MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
				else
					OracleMigrWizardLauncherService.ActivateMigrationWizard(Application, host,
						project, current_folder);
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, GetAddinInfo().Name,
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

	}
}
