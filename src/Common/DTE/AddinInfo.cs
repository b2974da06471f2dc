namespace JallaRel.Common.DTE {
	/// <summary>
	/// What an add-in tells its base class about itself: the product's name, the menu's caption and
	/// the licensed classes that the license window lists.
	/// </summary>
	public struct AddinInfo {
		public string Name, AddInUniqueKey, CaptionParent, LicenseKeyLib, AssemblyName;
		public string[] LicenseClasses;
	}
}
