/*
 * Feeds disk-usage values in through the lockdown text and checks both the raw properties and the
 * formatted report.
 */
using System.Globalization;
using System.Threading;
using ITMDWrapper;
using Xunit;

public class DiskUsageTests : DeviceTest
{
	public DiskUsageTests(StandInDevice device) : base(device)
	{
	}

	[Fact]
	public void TheReportHoldsTheDevicesDiskUsageAsReadableSizes()
	{
		// Invariant culture makes the decimal point in "1.00 GB" independent of the machine's
		// settings.
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		Device.Plug(StandInDevice.Lockdown + "CameraUsage=512\nTotalAppExeUsage=1536\nNotesUsage=536870912\nPhotosUsage=1073741824\nTotalDataCapacity=8589934592\nTotalDataAvailable=2147483648\n");
		WASMobileDeviceDiskUsageByCategory usage = null;
		ManualResetEvent determined = new ManualResetEvent(false);
		Wrapper.OnDiskUsageDeterminedEvent += diskUsage => { usage = diskUsage; determined.Set(); };

		Wrapper.StartDetermineDiskUsage();

		Assert.True(determined.WaitOne(5000), "no disk usage");
		Assert.Equal(1073741824L, usage.PhotosUsage);
		Assert.Equal(2147483648L, usage.TotalDataAvailable);
		// BooksUsage has no value in the lockdown text, so its property keeps the default 0.
		Assert.Equal(0L, usage.BooksUsage);
		string report = usage.ToString();
		Assert.Contains("Camera Usage               : 512 bytes\r\n", report);
		Assert.Contains("Photo Usage                : 1.00 GB\r\n", report);
		Assert.Contains("Documents & Data           : 512.00 MB\r\n", report);
		Assert.Contains("Apps                       : 1.50 KB\r\n", report);
		// 8 GB capacity minus 2 GB available gives the 6.00 GB used. Taking away the listed
		// categories leaves just under 4.5 GB for Other.
		Assert.Contains("Other : 4.50 GB\r\n", report);
		Assert.Contains("TotalData Used             : 6.00 GB\r\n", report);
	}
}
