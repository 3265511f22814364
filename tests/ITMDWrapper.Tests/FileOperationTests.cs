/*
 * Exercises copying between the local disk and the device folder. It covers single files with
 * progress, nested trees in both directions, sizes past 32 bits, cancelling or unplugging
 * mid-copy, jailbroken root paths and a missing source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ITMDWrapper;
using Xunit;

public class FileOperationTests : DeviceTest
{
	public FileOperationTests(StandInDevice device) : base(device)
	{
	}

	private static byte[] WriteFile(string path, int length)
	{
		byte[] bytes = new byte[length];
		// Seeding with the length makes the contents repeatable, while files of different sizes
		// still differ.
		new Random(length).NextBytes(bytes);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, bytes);
		return bytes;
	}

	/// <summary>
	/// Compares files only, by count and by bytes at the same relative path; empty folders are not
	/// checked.
	/// </summary>
	private static void AssertSameTree(string expected, string actual)
	{
		string[] files = Directory.GetFiles(expected, "*", SearchOption.AllDirectories);
		Assert.Equal(files.Length, Directory.GetFiles(actual, "*", SearchOption.AllDirectories).Length);
		foreach (string file in files)
		{
			Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(actual + file.Substring(expected.Length)));
		}
	}

	[Fact]
	public void GetFileCopiesTheBytesAndReportsProgress()
	{
		Device.Plug(StandInDevice.Lockdown);
		byte[] bytes = WriteFile(Path.Combine(Device.Media, "Docs/big.bin"), 100000);
		List<uint[]> progress = new List<uint[]>();
		Wrapper.OnCopyProgressEvent += (maximum, current, description) => progress.Add(new uint[2] { maximum, current });

		Assert.True(Wrapper.GetFile(new FileCopyInfo("/Docs/big.bin", Local, 1)));

		Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Local, "big.bin")));
		// 65536 is one chunk, and the remaining 34464 bytes complete the 100000.
		Assert.Equal(new[] { new uint[2] { 100000, 65536 }, new uint[2] { 100000, 100000 } }, progress);
	}

	[Fact]
	public void GetDirectoryCopiesANestedTree()
	{
		Device.Plug(StandInDevice.Lockdown);
		string tree = Path.Combine(Device.Media, "Tree");
		WriteFile(Path.Combine(tree, "a.txt"), 10);
		WriteFile(Path.Combine(tree, "sub/b.txt"), 20);
		WriteFile(Path.Combine(tree, "sub/deeper/c.txt"), 30);

		// The listing order is not assumed, hence the sort; the trailing '*' marks sub as a
		// folder.
		Assert.Equal(new[] { "a.txt", "sub*" }, Wrapper.GetDirectoryListing("/Tree", EDirectoryFileTypes.AllFiles).OrderBy(name => name));
		// A path starting with '!' names the same folder by its full device path.
		Assert.Equal(Wrapper.GetDirectoryListing("/Tree", EDirectoryFileTypes.AllFiles), Wrapper.GetDirectoryListing("!/var/mobile/Media/Tree", EDirectoryFileTypes.AllFiles));
		Assert.True(Wrapper.GetDirectory("/Tree", Local));
		AssertSameTree(tree, Local);
	}

	[Fact]
	public void PutDirectoryUploadsANestedTreeThatGetDirectorySizeAddsUp()
	{
		Device.Plug(StandInDevice.Lockdown);
		WriteFile(Path.Combine(Local, "a.txt"), 1000);
		WriteFile(Path.Combine(Local, "sub/b.txt"), 70000);
		WriteFile(Path.Combine(Local, "sub/deeper/c.txt"), 5);

		Assert.True(Wrapper.PutDirectory(Local, "/Up"));

		AssertSameTree(Local, Path.Combine(Device.Media, "Up"));
		// 1000 + 70000 + 5 = 71005 bytes.
		Assert.Equal(71005u, Wrapper.GetDirectorySize("/Up"));
		using (FileStream video = File.Create(Path.Combine(Device.Media, "Up/sub/video.mov")))
		{
			// A 5 GB file made by SetLength alone raises the total to 5368709120 + 71005 =
			// 5368780125, which is beyond the uint range.
			video.SetLength(5368709120L);
		}
		Assert.Equal(5368780125uL, Wrapper.GetDirectorySize("/Up"));
	}

	[Fact]
	public void CancellingOrUnpluggingFromTheProgressHandlerStopsTheCopy()
	{
		Device.Plug(StandInDevice.Lockdown);
		WriteFile(Path.Combine(Device.Media, "big.bin"), 200000);
		WriteFile(Path.Combine(Local, "up.bin"), 200000);
		string destination = Path.Combine(Local, "big.bin");
		// The first two progress events cancel. One ends the first GetFile after its first chunk
		// and the other ends the PutFile; the third copy then runs to the end.
		int cancels = 2;
		Wrapper.OnCopyProgressEvent += (maximum, current, description) =>
		{
			if (cancels-- > 0)
			{
				Wrapper.CancelFileOperation();
			}
		};

		Assert.False(Wrapper.GetFile("/big.bin", destination));
		// A cancelled download leaves no partial local file behind.
		Assert.False(File.Exists(destination));
		Assert.False(Wrapper.PutFile(new FileCopyInfo(Path.Combine(Local, "up.bin"), "/", 0)));
		Assert.True(Wrapper.GetFile("/big.bin", destination));
		Assert.Equal(200000, new FileInfo(destination).Length);
		// From here on, every progress event unplugs the device, so the copy fails mid-transfer.
		Wrapper.OnCopyProgressEvent += (maximum, current, description) => Device.Unplug();
		Assert.False(Wrapper.GetFile("/big.bin", destination));
		Assert.False(File.Exists(destination));
		Device.Plug(StandInDevice.Lockdown);
		// After the device is plugged in again, the handler unplugs it once more after the first
		// uploaded chunk.
		Assert.False(Wrapper.PutFile(new FileCopyInfo(Path.Combine(Local, "up.bin"), "/", 0)));
	}

	[Fact]
	public void AJailbrokenDeviceServesItsRootBehindTheBang()
	{
		Device.Plug(StandInDevice.Lockdown + "Jailbroken=true\n");
		byte[] bytes = WriteFile(Path.Combine(Device.Root, "private/etc/hosts"), 50);
		WriteFile(Path.Combine(Local, "a.txt"), 10);

		Assert.True(Wrapper.IsDeviceJailBreaked());
		Assert.True(Wrapper.PutDirectory(Local, "/Up"));
		// Without '!', the upload lands under the media partition, even on a jailbroken device.
		Assert.True(File.Exists(Device.Root + Wrapper.GetMediaPartitionPath() + "/Up/a.txt"));
		Assert.True(Wrapper.GetFile("!/private/etc/hosts", Path.Combine(Local, "hosts")));
		Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Local, "hosts")));
	}

	[Fact]
	public void AMissingSourceIsReportedAndFails()
	{
		Device.Plug(StandInDevice.Lockdown);
		List<Exception> reported = new List<Exception>();
		CITMDWrapper.MobileDeviceWrapperExceptionEventHandler handler = reported.Add;
		CITMDWrapper.OnMobileDeviceWrapperExceptionEvent += handler;
		try
		{
			Assert.False(Wrapper.GetFile("/missing.txt", Path.Combine(Local, "missing.txt")));
			Assert.Single(reported);
			// The device file fails to open before File.Create runs, so no empty local file
			// appears.
			Assert.False(File.Exists(Path.Combine(Local, "missing.txt")));
			Assert.Null(Wrapper.GetDirectoryListing("/missing", EDirectoryFileTypes.AllFiles));
		}
		finally
		{
			CITMDWrapper.OnMobileDeviceWrapperExceptionEvent -= handler;
		}
	}
}
