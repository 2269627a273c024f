/*
 * Tests the formatting, string, file, clock, network, server-model and memory-mapped-stream
 * helpers. The constructor switches to the invariant culture and Dispose restores the earlier one.
 * xUnit builds a new instance for each test and disposes it, so every test starts invariant, and a
 * test may change the culture safely.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using RenlaVan.Interfaces.MultiPC;
using RenlaVan.Utilities.DateTimeZone;
using RenlaVan.Utilities.Extensions;
using RenlaVan.Utilities.FileAndDisk;
using RenlaVan.Utilities.Formatters;
using RenlaVan.Utilities.MultiPC;
using RenlaVan.Utilities.Network;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	public class FormattersTests : IDisposable
	{
		/// <summary>
		/// Property initializers run before the constructor body, so this captures the culture in
		/// effect before the switch.
		/// </summary>
		private CultureInfo Culture { get; } = CultureInfo.CurrentCulture;

		public FormattersTests()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		}

		public void Dispose()
		{
			CultureInfo.CurrentCulture = Culture;
		}

		[Fact]
		public void SizesAreFormattedInTheLargestWholeUnit()
		{
			Assert.Equal("0 bytes", 0.Format());
			// 1536 / 1024 = 1.5, so kilobytes is the largest unit with a value of at least one.
			Assert.Equal("1.5 KB", 1536.Format());
			// Negative sizes are refused by both the int and the long overloads.
			Assert.Throws<ArgumentOutOfRangeException>(() => (-1).Format());
			Assert.Throws<ArgumentOutOfRangeException>(() => (-1L).Format());
		}

		[Fact]
		public void TimeSpansAreFormattedInTheLargestUnitOfAtLeastOne()
		{
			Assert.Equal("0 ms", TimeSpan.Zero.Format());
			// 15000 ticks are 1.5 ms. Milliseconds show four decimals and larger units two, while
			// zero is shown with none.
			Assert.Equal("1.5000 ms", TimeSpan.FromTicks(15000).Format());
			Assert.Equal("30.00 seconds", TimeSpan.FromSeconds(30).Format());
			// 90 seconds are 1.5 minutes, still under one hour, so minutes are the unit.
			Assert.Equal("1.50 minutes", TimeSpan.FromSeconds(90).Format());
			Assert.Equal("2.00 hours", TimeSpan.FromHours(2).Format());
			Assert.Equal("3.00 days", TimeSpan.FromDays(3).Format());
		}

		[Fact]
		public void StringAndAssemblyExtensions()
		{
			// Under de-DE, the text would read "1.234,5"; getting "1,234.5" proves that
			// FormatInvariant ignores the current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			Assert.Equal("1,234.5", "{0:N1}".FormatInvariant(1234.5));
			Assert.True(((string)null).IsNullOrEmpty());
			Assert.False("x".IsNullOrEmpty());
			Assert.True("Localhost".CompareIgnoreCase("LOCALHOST"));
			Assert.False("Localhost".CompareIgnoreCase("Local"));
			Assert.True("RenlaVan Service".ContainsIgnoreCase("van s"));
			Assert.False("RenlaVan".ContainsIgnoreCase("service"));
			// Null never contains anything, not even the empty string.
			Assert.False(((string)null).ContainsIgnoreCase(string.Empty));
			// The assembly that declares Constants reports version 1.0.0.0.
			Assert.Equal("1.0.0.0", typeof(Constants).Assembly.ToVersionString());
		}

		[Fact]
		public void MakeSureDirectoryExistsCreatesFoldersAndRefusesEmptyNames()
		{
			var folder = Path.Combine(Path.GetTempPath(), "RenlaVanTests" + Guid.NewGuid().ToString("N"), "a", "b");

			Assert.True(FileUtils.MakeSureDirectoryExists(folder));
			Assert.True(Directory.Exists(folder));
			// Calling again on a folder that already exists still returns true.
			Assert.True(FileUtils.MakeSureDirectoryExists(folder));
			// GetTempFileName creates a file, so no folder can be made beneath it; the method
			// reports false rather than throwing.
			Assert.False(FileUtils.MakeSureDirectoryExists(Path.Combine(Path.GetTempFileName(), "a")));
			Assert.Throws<ArgumentException>(() => FileUtils.MakeSureDirectoryExists(string.Empty));
			Assert.Throws<ArgumentNullException>(() => FileUtils.MakeSureDirectoryExists(null));
		}

		[Fact]
		public void HighResolutionStampsStrictlyIncrease()
		{
			var stamps = Enumerable.Range(0, 1000).Select(x => HighResolutionDateTime.NowInUTC).ToArray();

			// Every adjacent pair must be strictly increasing, even across 1000 back-to-back
			// reads.
			Assert.All(stamps.Zip(stamps.Skip(1), (earlier, later) => earlier < later), Assert.True);
			Assert.Equal(DateTimeKind.Utc, stamps[0].Kind);
			// The local-time reading, converted to UTC, comes after the last stamp.
			Assert.True(HighResolutionDateTime.Now.ToUniversalTime() > stamps.Last());
		}

		[Fact]
		public void NetworkHelpersGiveAnAddressOrTheirInput()
		{
			var address = NetworkUtils.GetLocalIPAddress();

			// The result is either the unknown-address constant or a parsable IPv4 address.
			Assert.True(address == Constants.UnknownIPAddress || IPAddress.Parse(address).AddressFamily == AddressFamily.InterNetwork);
			// A name that does not resolve comes back unchanged.
			Assert.Equal("no-such-host.invalid", NetworkUtils.ResolveHostNameViaDNS("no-such-host.invalid"));
		}

		[Fact]
		public void ServerModelForcesLocalhostWithoutMultiPC()
		{
			IServerModel local = new ServerModel(false, "server").ServerModelItf;
			IServerModel remote = new ServerModel(true, "server").ServerModelItf;

			// Without multi-PC, the given host name is replaced by Constants.Localhost.
			Assert.Equal(Constants.Localhost, local.HostName);
			Assert.Equal("server", remote.HostName);
			Assert.True(remote.Available);
			// An empty host name makes the server unavailable.
			Assert.False(new ServerModel(true, string.Empty).ServerModelItf.Available);
		}

		[Fact]
		public void ReadOnlyMemoryMappedStreamReadsAnExistingMapping()
		{
			var name = "RenlaVanTests" + Guid.NewGuid().ToString("N");
			using (var mapping = MemoryMappedFile.CreateNew(name, 16))
			{
				using (var writer = mapping.CreateViewStream())
				{
					writer.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);
				}

				using (var stream = new ReadOnlyMemoryMappedStream(name, 4))
				{
					var buffer = new byte[8];
					// The read asks for eight bytes, but the stream is four long. It returns four,
					// and the rest of the buffer keeps its zeros.
					Assert.Equal(4, stream.Read(buffer, 0, 8));
					Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0, 0, 0 }, buffer);
					Assert.False(stream.CanWrite);
					Assert.Throws<NotSupportedException>(() => stream.Write(buffer, 0, 1));
				}
			}

			// Once the mapping is closed, asking for a zero length makes the constructor throw
			// ArgumentOutOfRangeException.
			Assert.Throws<ArgumentOutOfRangeException>(() => new ReadOnlyMemoryMappedStream(name, 0));
		}
	}
}
