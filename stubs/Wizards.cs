// Plain stand-ins of the product's wizards, which live in another assembly that needs the product's
// Oracle provider and an Oracle server: each only says which wizard it would start, for which project.
using System;
using System.ComponentModel.Design;
using EnvDTE;
using EnvDTE80;

namespace JallaRel.Oracle.Wizards {
	public static class OracleWizardLauncherService {
		public static void ActivateDasaSetWizard(IDesignerHost host, Project project, DTE2 application, string folder) {
			Console.WriteLine("Data adapter wizard: project " + project.Name + ", folder " + folder);
		}
	}

	public static class OraclePackWizardLauncherService {
		public static void ActivatePackageWizard(IDesignerHost host, Project project, string folder) {
			Console.WriteLine("Package wizard: project " + project.Name + ", folder " + folder);
		}
	}

	public static class OracleMigrWizardLauncherService {
		public static void ActivateMigrationWizard(DTE2 application, IDesignerHost host, Project project, string folder) {
			Console.WriteLine("Migration wizard: project " + project.Name + ", folder " + folder);
		}
	}
}
