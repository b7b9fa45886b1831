/*
 * Pairs a codec name with a Windows Media profile so lists of them sort by name. CompareTo casts
 * its argument, so comparing with any other type throws.
 */
using System;
using WindowsMediaLib;

namespace WelriRa
{
	/// <summary>
	/// Summary description for WMVProfileElement.
	/// </summary>
	public class WMVProfileElement : IComparable
	{
		public string codecName;
		public WindowsMediaLib.IWMProfile profile;

		public string CodecName { get { return codecName; } set { codecName = value; } }

		public WMVProfileElement(string name, WindowsMediaLib.IWMProfile profile) 
		{
			codecName = name;
			this.profile = profile;
		}

		public int CompareTo(Object obj)
		{
			WMVProfileElement other = (WMVProfileElement)obj;
			return codecName.CompareTo(other.codecName);
		}
	}
}
