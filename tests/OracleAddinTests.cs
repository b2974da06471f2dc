using System;
using JallaRel.Oracle.Addin;
using Microsoft.Win32;
using Xunit;

public class OracleAddinTests : IDisposable {
	const string DbMonitorKey = @"Software\JallaRel\DBMonitor";

	public OracleAddinTests() {
		Dispose();
	}

	public void Dispose() {
		Registry.CurrentUser.DeleteSubKeyTree(DbMonitorKey, false);
	}

	static void SetSelf(string value) {
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(DbMonitorKey))
			key.SetValue("Self", value);
	}

	[Fact]
	public void DbMonitorIsInstalledOnlyWithAPathInSelf() {
		Assert.False(OracleAddin.IsDbMonitorInstalled());
		SetSelf("");
		Assert.False(OracleAddin.IsDbMonitorInstalled());
		SetSelf("/opt/dbmonitor/dbmonitor");
		Assert.True(OracleAddin.IsDbMonitorInstalled());
	}
}
