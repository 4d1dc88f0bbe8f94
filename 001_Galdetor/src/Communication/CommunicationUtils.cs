/*
 * Builds the lists of connection names offered to the user and recognises a chosen name again.
 * Serial ports reported by the operating system are merged with fixed device names, some of them
 * only from the EXPERT user level up, and each list is sorted before it is returned. Gateway names
 * get " : " plus an IP appended to form a connection string, and the prefix checks still match
 * that combined form. IsPortBusy probes a serial port by opening it and disposing it straight
 * away.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Galdetor.Framework;
using Galdetor.Data;
using NLog;

namespace Galdetor.Communication
{
	public static class CommunicationUtils
	{
		public const string GTW05 = "GTW-05";
		public const string GTW05V1 = "GTW-05V1";
		public const string GTW06 = "GTW-06";
		public const string SEPERATOR = " : ";
		private const string FILTER_ALL = "ALL";
		private const string FILTER_ETHERNET = "ETHERNET";
		private const string FILTER_WIFI = "WIFI";
		private const string FILTER_USB_SERIAL = "USB/SERIAL";
		#region [public] Static methods
		public static string[] GetAvailablePortNames()
		{
			// Delegates with UserLevel.SERVICE, so the EXPERT-only names appear only if SERVICE
			// compares at or above EXPERT.
			return GetAvailablePortNames(UserLevel.SERVICE);
		}
		
		public static string[] GetAvailablePortNames(UserLevel userLevel)
		{
			// OS serial names come first, then the fixed names are appended; the final Sort mixes
			// both groups, so callers cannot rely on positions.
			List<string> ports = new List<string>(SerialPort.GetPortNames());
			ports.Add("OCI700/LPB");
			if (userLevel >= UserLevel.EXPERT)
			{
				ports.Add("RENDALIX CAN");
				ports.Add(GTW06);
			}
			ports.Add(GTW05);
			ports.Add(GTW05V1);
			ports.Sort();
			return ports.ToArray();
		}
		
		public static string[] GetAvailablePortNames(UserLevel userLevel, string autoDetectFilter)
		{
			List<string> portNames = new List<string>();
			// The filter must be one of the strings returned by GetAutodetectFilters; an unknown
			// or null filter matches no case and gives an empty array, as does ETHERNET below
			// EXPERT level.
			switch (autoDetectFilter)
			{
				case FILTER_ALL:
					portNames.AddRange(SerialPort.GetPortNames());
					portNames.Add("OCI700/LPB");
					portNames.Add(GTW05);
					portNames.Add(GTW05V1);
					if (userLevel >= UserLevel.EXPERT)
					{
						portNames.Add(GTW06);
						portNames.Add("RENDALIX CAN");
					}
					break;
				case FILTER_ETHERNET:
					if (userLevel >= UserLevel.EXPERT)
					{
						portNames.Add(GTW06);
					}
					break;
				case FILTER_WIFI:
					portNames.Add(GTW05);
					portNames.Add(GTW05V1);
					break;
				case FILTER_USB_SERIAL:
					portNames.AddRange(SerialPort.GetPortNames());
					portNames.Add("OCI700/LPB");
					if (userLevel >= UserLevel.EXPERT)
					{
						portNames.Add("RENDALIX CAN");
					}
					break;
			}
			portNames.Sort();
			return portNames.ToArray();
		}
		
		/// <summary>
		/// The order here is fixed and not sorted; ETHERNET is offered only at EXPERT level or
		/// above, the same condition under which that filter yields GTW-06.
		/// </summary>
		public static string[] GetAutodetectFilters(UserLevel userLevel)
		{
			List<string> filters = new List<string>();
			filters.Add(FILTER_ALL);
			if (userLevel >= UserLevel.EXPERT)
			{
				filters.Add(FILTER_ETHERNET);
			}
			filters.Add(FILTER_WIFI);
			filters.Add(FILTER_USB_SERIAL);
			return filters.ToArray();
		}
		
		/// <summary>
		/// For "GTW-05" and an ip the result is "GTW-05 : " followed by the ip; a name that already
		/// holds the separator, or a serial name such as "COM3", comes back unchanged, so repeated
		/// calls do not add a second suffix. portName must not be null.
		/// </summary>
		public static string CreateBoilerConnectionString(string portName, string ip)
		{
			string connectionString = portName;
			if (connectionString.IndexOf(SEPERATOR) == -1  && IsPortGateway(portName))
			{
				connectionString = portName + SEPERATOR + ip;
			}
			return connectionString;
		}
		
		public static bool IsPortSerial(string portName)
		{
			// A prefix test only, so names such as "/dev/ttyUSB0" are not serial here and
			// IsPortBusy reports them as not busy.
			return portName.StartsWith("/dev/ttyS") || portName.StartsWith("COM");
		}
		
		public static bool IsPortGateway(string portName)
		{
			// Every gateway constant starts with "GTW", so this matches all of them, with or
			// without the " : ip" suffix.
			return portName.StartsWith("GTW");
		}
		
		public static bool IsPortGateway05V1(string portName)
		{
			return portName.StartsWith(GTW05V1);
		}
		
		public static bool IsPortGateway05(string portName)
		{
			// "GTW-05V1" already starts with "GTW-05", so both variants return true.
			return	portName.StartsWith(GTW05)
				|| portName.StartsWith(GTW05V1);
		}
		
		public static bool IsPortGateway06(string portName)
		{
			return portName.StartsWith(GTW06);
		}
		
		/// <summary>
		/// Returns true only when opening throws UnauthorizedAccessException; argument and IO
		/// errors are logged and count as not busy, as do null and non-serial names. The using
		/// block closes the port again right after a successful open.
		/// </summary>
		public static bool IsPortBusy(string portName)
		{
			bool isBusy = false;
			if (portName != null)
			{
				if (IsPortSerial(portName))
				{
						try
						{
							using (DisposableSerialPort disposableSerialPort = new DisposableSerialPort(portName))
							{
								disposableSerialPort.Open();
							}
						}
						catch (System.UnauthorizedAccessException unauthorizedAccessException){
							ApplicationExpert.Instance.Logger.Error(unauthorizedAccessException.Message);
							isBusy = true;
						}
						catch (System.ArgumentException argumentException){
							ApplicationExpert.Instance.Logger.Error(argumentException.Message);
						}
						catch (System.IO.IOException ioException){
							ApplicationExpert.Instance.Logger.Error(ioException.Message);
						}
				}
			}
			return isBusy;
		}
		#endregion
	}
}
