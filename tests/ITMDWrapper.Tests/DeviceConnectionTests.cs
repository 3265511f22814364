/*
 * Checks the connect path: the values read on arrival, a refused pairing, unplugging, and which
 * notices reach OnNotificationReceived.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using ITMDWrapper;
using Xunit;

public class DeviceConnectionTests : DeviceTest
{
	public DeviceConnectionTests(StandInDevice device) : base(device)
	{
	}

	[Fact]
	public void ConnectingReadsTheDeviceValuesAndStartsItsServices()
	{
		DeviceConnectedEventArgs connected = Device.Plug(StandInDevice.Lockdown);

		Assert.Equal(DevicePairingStatus.DevicePaired, connected.PairingStatus);
		Assert.True(connected.ServicesStarted);
		Assert.Equal("Test iPhone", CITMDWrapper.DeviceName);
		Assert.Equal("17.4", CITMDWrapper.IOSVersion);
		Assert.Equal("iPhone", CITMDWrapper.DeviceClass);
		Assert.Equal("00008101-000A", CITMDWrapper.DeviceIdentifier);
		Assert.False(Wrapper.IsDeviceJailBreaked());
		Assert.True(CITMDWrapper.IsNotificationsRunning());
	}

	[Fact]
	public void AnUnpairedDeviceThatRefusesPairingStartsNoServices()
	{
		DeviceConnectedEventArgs connected = Device.Plug(StandInDevice.Lockdown + "Paired=false\n");

		// A failed pairing skips the services branch, so ServicesStarted stays false.
		Assert.Equal(DevicePairingStatus.DevicePairingFailed, connected.PairingStatus);
		Assert.False(connected.ServicesStarted);
	}

	[Fact]
	public void UnpluggingRaisesTheDisconnectEventAndStopsTheNotifications()
	{
		Device.Plug(StandInDevice.Lockdown);

		Assert.True(Device.Unplug(), "no disconnect event");
		// The disconnect path stops the proxy before raising the event, so the flag is already
		// false here.
		Assert.False(CITMDWrapper.IsNotificationsRunning());
	}

	[Fact]
	public void ObservedNoticesReachTheListenerUntilTheDeviceShutsDown()
	{
		BlockingCollection<string> received = new BlockingCollection<string>();
		EventHandler<string> handler = (sender, notice) => received.Add(notice);
		Device.Plug(StandInDevice.Lockdown);
		string notifications = Path.Combine(Device.Root, "notifications");
		CITMDWrapper.OnNotificationReceived += handler;
		try
		{
			// The unobserved name is written first, so receiving the observed name as the first
			// notice shows that the other one was filtered out.
			File.AppendAllText(notifications, "com.example.not_observed\ncom.apple.mobile.application_installed\n");
			Assert.True(received.TryTake(out string notice, 5000), "no notice");
			Assert.Equal("com.apple.mobile.application_installed", notice);

			File.AppendAllText(notifications, "com.apple.springboard.deviceWillShutDown\n");
			// The shutdown notice is expected to stop the proxy without being forwarded, hence the
			// empty collection.
			Assert.True(SpinWait.SpinUntil(() => !CITMDWrapper.IsNotificationsRunning(), 5000));
			Assert.Empty(received);
		}
		finally
		{
			// Removed in finally because the event is static and would otherwise outlive this
			// test.
			CITMDWrapper.OnNotificationReceived -= handler;
		}
	}
}
