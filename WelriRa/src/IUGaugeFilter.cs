/*
 * COM interface that the runtime matches by its GUID, exposing a filter's SetInterval call.
 * Because of PreserveSig, the native HRESULT comes back as the int return value instead of being
 * thrown as an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace WelriRa
{

	// Type library ID : 4A99023A-6213-470a-B07C-BBC3BFFA9C55

	#region Interfaces

	#region Interface: IUGaugeFilter

	[ComImport()]
	[SuppressUnmanagedCodeSecurity()]
	[Guid("4A99023A-6213-470a-B07C-BBC3BFFA9C55")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IUGaugeFilter
	{
		[PreserveSig()]
		int SetInterval(
			[In] long start,
			[In] long stop);
	}

	#endregion

	#endregion

}
