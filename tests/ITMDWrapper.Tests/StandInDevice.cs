using System;
using System.IO;
using System.Threading;
using ITMDWrapper;
using Xunit;

/// <summary>
/// One folder, one environment variable and static events are shared, so tests in this collection
/// must run one at a time.
/// </summary>
[CollectionDefinition("device", DisableParallelization = true)]
public class DeviceCollection : ICollectionFixture<StandInDevice>
{
}

/// <summary>
/// One wrapper, connected once as a program does, and the folder that the stand-in in stubs/
/// serves as the iPhone: a test plugs a device in by making the folder and unplugs it by removing it.
/// </summary>
public sealed class StandInDevice : IDisposable
{
	public const string Lockdown = "DeviceName=Test iPhone\nProductVersion=17.4\nDeviceClass=iPhone\nUniqueDeviceID=00008101-000A\n";

	public readonly CITMDWrapper Wrapper = new CITMDWrapper();

	public readonly string Root = Path.Combine(Path.GetTempPath(), "itmd-device-" + Guid.NewGuid().ToString("N"));

	private readonly AutoResetEvent _connected = new AutoResetEvent(false);

	private readonly AutoResetEvent _disconnected = new AutoResetEvent(false);

	private DeviceConnectedEventArgs _lastConnect;

	public StandInDevice()
	{
		Environment.SetEnvironmentVariable("ITMD_STUB_DEVICE", Root);
		CITMDWrapper.OnDeviceConnectedEvent += e => { _lastConnect = e; _connected.Set(); };
		CITMDWrapper.OnDeviceDisconnectedEvent += e => _disconnected.Set();
		Wrapper.AttemptConnect();
	}

	public string Media => Path.Combine(Root, "var/mobile/Media");

	public DeviceConnectedEventArgs Plug(string lockdown)
	{
		// The folder is built aside and moved into place, so the device never appears without its
		// lockdown file.
		string staging = Root + ".new";
		Directory.CreateDirectory(Path.Combine(staging, "var/mobile/Media"));
		File.WriteAllText(Path.Combine(staging, "lockdown"), lockdown);
		Directory.Move(staging, Root);
		// AutoResetEvent lets each Plug consume exactly one connect signal.
		Assert.True(_connected.WaitOne(5000), "the device was not connected");
		return _lastConnect;
	}

	public bool Unplug()
	{
		Directory.Delete(Root, true);
		return _disconnected.WaitOne(5000);
	}

	public void Dispose()
	{
		// Tests that never plugged have no folder to delete.
		if (Directory.Exists(Root))
		{
			Unplug();
		}
	}
}

/// <summary>
/// A test with its own wrapper object, a local folder, and the device unplugged after it.
/// </summary>
[Collection("device")]
public abstract class DeviceTest : IDisposable
{
	protected readonly StandInDevice Device;

	protected readonly CITMDWrapper Wrapper = new CITMDWrapper();

	protected readonly string Local = Path.Combine(Path.GetTempPath(), "itmd-local-" + Guid.NewGuid().ToString("N"));

	protected DeviceTest(StandInDevice device)
	{
		Device = device;
		Directory.CreateDirectory(Local);
	}

	public void Dispose()
	{
		// Unplugging after every test clears Root, so the next Plug can move its staging folder
		// onto it.
		Device.Dispose();
		Directory.Delete(Local, true);
	}
}
