/*
 * Reads identification strings through WMI and returns each as text. Four of the methods run one
 * query each, trim one property of every object the query returns and join the values with ';', so
 * a machine that reports two processors gives "id1;id2". Any exception, including one from a
 * property that has no value, ends the method with an empty string. GetHardDriveID finds the disk
 * that holds the Program Files folder by following the associations from disk to partition to
 * logical disk.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Management;

namespace WelriRa
{
	public class Hardware
	{
		public static string GetWindowsId()
		{
	
			try
			{
				string result = string.Empty;
				using ( ManagementObjectSearcher searcher = new ManagementObjectSearcher( "SELECT * FROM Win32_OperatingSystem" ) )
				{
					bool first = true;
					foreach ( ManagementObject wmi in searcher.Get() )
					{
						// Each returned management object is disposed once its property has been
						// read.
						using ( wmi )
						{
							// first keeps the separator off the front, so three objects give
							// "a;b;c".
							if ( first )
							{
								first = false;
							}
							else
							{
								result += ";";
							}
							result += wmi[ "Caption" ].ToString().Trim();
						}
					}
				}
				// The OS bitness, not the process bitness, is appended after the caption, followed
				// by the service pack text, so a 64-bit system adds " 64-Bit " and then that text.
				result += " " + (Environment.Is64BitOperatingSystem ? 64 : 32) + "-Bit " + Environment.OSVersion.ServicePack;
				return result;
			}
			catch ( Exception )
			{
			}
			return "";
		}

		public static string GetProcessorId()
		{
			try
			{
				string result = string.Empty;
				using ( ManagementObjectSearcher searcher = new ManagementObjectSearcher( "SELECT * FROM Win32_processor" ) )
				{
					bool first = true;
					foreach ( ManagementObject wmi in searcher.Get() )
					{
						using ( wmi )
						{
							if ( first )
							{
								first = false;
							}
							else
							{
								result += ";";
							}
							result += wmi[ "processorId" ].ToString().Trim();
						}
					}
				}
				return result;
			}
			catch ( Exception )
			{
			}
			return "";
		}

		public static string GetMotherBoardID()
		{
			try
			{
				string result = string.Empty;
				using ( ManagementObjectSearcher searcher = new ManagementObjectSearcher( "SELECT * FROM Win32_BaseBoard" ) )
				{
					bool first = true;
					foreach ( ManagementObject wmi in searcher.Get() )
					{
						using ( wmi )
						{
							if ( first )
							{
								first = false;
							}
							else
							{
								result += ";";
							}
							result += wmi[ "SerialNumber" ].ToString().Trim();
						}
					}
				}
				return result;
			}
			catch ( Exception )
			{
			}
			return "";
		}

		public static string GetBiosID()
		{
	
			try
			{
				string result = string.Empty;
				using ( ManagementObjectSearcher searcher = new ManagementObjectSearcher( "SELECT * FROM Win32_BIOS" ) )
				{
					bool first = true;
					foreach ( ManagementObject wmi in searcher.Get() )
					{
						using ( wmi )
						{
							if ( first )
							{
								first = false;
							}
							else
							{
								result += ";";
							}
							result += wmi[ "SerialNumber" ].ToString().Trim();
						}
					}
				}
				return result;
			}
			catch ( Exception )
			{
			}

			return "";
		}

		public static string GetHardDriveID()
		{
	
			try
			{
				// The drive letter comes from the root of the Program Files folder, so a root of
				// C:\ gives c = 'C'.
				System.IO.DirectoryInfo mydir = new System.IO.DirectoryInfo( System.Environment.GetFolderPath( System.Environment.SpecialFolder.ProgramFiles ) );
				System.IO.DriveInfo driveInfo = new System.IO.DriveInfo( mydir.Root.ToString() );
				char c = driveInfo.Name.Trim()[ 0 ];
				bool found = false;

				using ( ManagementObjectSearcher searcher = new ManagementObjectSearcher( "SELECT * FROM Win32_DiskDrive" ) )
				{
					foreach ( ManagementObject wmi_HD in searcher.Get() )
					{
						using ( wmi_HD )
						{
							foreach ( ManagementObject partition in wmi_HD.GetRelated( "Win32_DiskPartition" ) )
							{
								using ( partition )
								{
									// Logical disk names start with their drive letter, such as
									// "C:", so only that first character is compared with c, and
									// the comparison is case-sensitive.
									foreach ( ManagementObject logical in partition.GetRelated( "Win32_LogicalDisk" ) )
									{
										using ( logical )
										{
											if ( logical[ "Name" ].ToString().Trim()[ 0 ].Equals( c ) )
											{
												found = true;
												break;
											}
										}
									}
									// The break above only leaves the logical-disk loop; this one
									// leaves the partition loop once the letter has matched.
									if ( found )
									{
										break;
									}
								}
							}
							if ( found )
							{
								// The physical media associated with the matched disk are
								// enumerated, and each one is disposed.
								foreach ( ManagementBaseObject physical in wmi_HD.GetRelated( "Win32_PhysicalMedia" ) )
								{
									using ( physical )
									{
									}
								}
							}
						}
					}
				}
			}
			catch ( Exception )
			{
			}
			return "";
		}
	}
}
