/*
 * Declares the COM interop types for a native monitor component. There are two enums with numbered
 * placeholder members, two empty structs and an IUnknown-based interface bound by GUID. The
 * interface passes strings as ANSI and takes the structs by reference or as a marshaled array.
 */
using System;
using System.Runtime.InteropServices;

namespace JallaRel.DbMonitor
{
	internal enum MonitorCode {
		Code0,
		Code1,
		Code2,
		Code3,
		Code4,
		Code5,
		Code6,
		Code7,
		Code8,
		Code9,
		Code10,
		Code11
	}

	internal enum MonitorFlag {
		Flag0,
		Flag1
	}

	internal struct MonitorSession {}

	internal struct MonitorEntry {}
	
	/// <summary>
	/// Methods follow IUnknown in vtable order, so reordering or inserting a method changes which
	/// native slot each call reaches.
	/// </summary>
	[ComImport, Guid("89F49E64-F6E0-11D6-9038-00C02631BDC7"), 
	 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IMonitorControl 
	{	
		void GetName([MarshalAs(UnmanagedType.LPStr)] out  string caption);
		void SetName([MarshalAs(UnmanagedType.LPStr), In] string caption);
		void GetCount(out int Recno);
		void Register(ref DbMonitor.MonitorSession EventId, [MarshalAs(UnmanagedType.LPStr), In] string param);
		void RegisterEntries(ref DbMonitor.MonitorSession EventId, [MarshalAs(UnmanagedType.LPStr), In ] string param, 
			              [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct), In] MonitorEntry[] buf, int size, int index);
	}
	
}
