/*
 * Connects to a phone through the wrapper, prints its identity, copies one device folder down and
 * one local folder up, then prints the disk usage. Static event handlers are attached before
 * AttemptConnect, and a ManualResetEvent turns the connect event into a five-second wait. The same
 * event is reset and reused to wait for the disk-usage result. Exit code 2 means wrong arguments
 * and 1 a failed connection; every other run returns 0, even when a copy fails.
 */
using System;
using System.IO;
using System.Threading;
using ITMDWrapper;

/// <summary>
/// Example: connects to the iPhone, prints its details, copies a folder from it and one to it,
/// and prints its disk usage, with the notifications and exceptions that the library reports.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length != 3)
		{
			Console.WriteLine("usage: Example.exe DEVICE_FOLDER LOCAL_DESTINATION LOCAL_FOLDER_TO_UPLOAD");
			return 2;
		}
		CITMDWrapper.OnMobileDeviceWrapperExceptionEvent += e => Console.WriteLine("Exception: " + e.Message);
		CITMDWrapper.OnNotificationReceived += (sender, notice) => Console.WriteLine("Notification: " + notice);
		DeviceConnectedEventArgs connected = null;
		ManualResetEvent signal = new ManualResetEvent(false);
		CITMDWrapper.OnDeviceConnectedEvent += e => { connected = e; signal.Set(); };
		CITMDWrapper wrapper = new CITMDWrapper();
		wrapper.AttemptConnect();
		bool found = signal.WaitOne(5000);
		// This is checked before the timeout result because a missing library raises no connect
		// event, so the wait would have failed as well.
		if (CITMDWrapper.IsMobileDeviceDLLFailedToLoad)
		{
			Console.WriteLine("The iTunesMobileDevice library failed to load.");
			return 1;
		}
		if (!found)
		{
			Console.WriteLine("No device connected.");
			return 1;
		}
		if (!connected.ServicesStarted)
		{
			Console.WriteLine("The device refused pairing: " + connected.PairingStatus);
			return 1;
		}
		Console.WriteLine("Device:     " + CITMDWrapper.DeviceName);
		Console.WriteLine("iOS:        " + CITMDWrapper.IOSVersion);
		Console.WriteLine("Class:      " + CITMDWrapper.DeviceClass);
		Console.WriteLine("Identifier: " + CITMDWrapper.DeviceIdentifier);
		Console.WriteLine("Jailbroken: " + wrapper.IsDeviceJailBreaked());

		Directory.CreateDirectory(args[1]);
		Console.WriteLine("Copy " + args[0] + " to " + args[1] + ": " + (wrapper.GetDirectory(args[0], args[1]) ? "done" : "failed"));
		// The upload target is built from the folder's own name, so "C:\data\photos\" becomes
		// "/photos". The trimming matters because GetFileName of a path that ends in a separator
		// is empty, which would give "/".
		string upload = "/" + Path.GetFileName(Path.GetFullPath(args[2]).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
		Console.WriteLine("Copy " + args[2] + " to " + upload + ": " + (wrapper.PutDirectory(args[2], upload) ? "done" : "failed"));
		Console.WriteLine("Size of " + upload + " on the device: " + wrapper.GetDirectorySize(upload) + " bytes");

		WASMobileDeviceDiskUsageByCategory usage = null;
		// Reset is needed because the signal is still set from the connect event, which would make
		// the next wait return at once.
		signal.Reset();
		wrapper.OnDiskUsageDeterminedEvent += diskUsage => { usage = diskUsage; signal.Set(); };
		wrapper.StartDetermineDiskUsage();
		if (signal.WaitOne(5000))
		{
			Console.Write("Disk usage:\n" + usage.ToString().Replace("\r\n", "\n"));
		}
		return 0;
	}
}
