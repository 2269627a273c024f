/*
 * Opens an existing named memory-mapped file with read rights and exposes its first size bytes
 * through a read-only view stream. Every Stream member forwards to that view, and disposal
 * releases the view before the mapping it came from.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace RenlaVan.Utilities.FileAndDisk
{
	public sealed class ReadOnlyMemoryMappedStream : Stream
	{
		private MemoryMappedFile MMF { get; set; }
		private Stream Stream { get; set; }

		public ReadOnlyMemoryMappedStream(string memoryMappedFileName, long size)
		{
			if(size <= 0)
			{
				throw new ArgumentOutOfRangeException("size", "Size must be > 0");
			}

			// OpenExisting throws if no mapping with this name exists.
			MMF = MemoryMappedFile.OpenExisting(memoryMappedFileName, MemoryMappedFileRights.Read);
			try
			{
				Stream = MMF.CreateViewStream(0, size, MemoryMappedFileAccess.Read);
			}
			catch
			{
				// A throwing constructor leaves no object to dispose, so the mapping is closed
				// here before the exception is rethrown, e.g. when size exceeds the mapping.
				MMF.Dispose();
				throw;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (Stream != null)
				{
					// The view goes first, then the mapping; nulling both makes a repeat Dispose a
					// no-op.
					Stream.Dispose();
					Stream = null;
				}

				if (MMF != null)
				{
					MMF.Dispose();
					MMF = null;
				}
			}

			base.Dispose(disposing);
		}

		public override void Flush()
		{
			Stream.Flush();
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return Stream.Seek(offset, origin);
		}

		public override void SetLength(long value)
		{
			Stream.SetLength(value);
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return Stream.Read(buffer, offset, count);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			// Forwarded unchanged; the view was opened with read access only.
			Stream.Write(buffer, offset, count);
		}

		public override bool CanRead
		{
			get { return Stream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return Stream.CanSeek; }
		}

		public override bool CanWrite
		{
			// Reports the view's value, which is false for a read-only view.
			get { return Stream.CanWrite; }
		}

		public override long Length
		{
			get { return Stream.Length; }
		}

		public override long Position
		{
			get { return Stream.Position; }
			set { Stream.Position = value; }
		}
	}
}
