using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Devart.Shell.Data
{
	#region ICacheable
	/// <summary>
	/// A service that keeps the data it builds at setup (commands, bars, ...) in the UI cache file
	/// and reads it back at the next start.
	/// </summary>
	public interface ICacheable
	{
		void SaveToCache(Stream stream);
		void LoadFromCache(Stream stream);
		/// <summary>
		/// Forgets data read from a cache that turned out to be broken.
		/// </summary>
		void DiscardLoadedData();
	}
	#endregion

	#region Cache file records
	/// <summary>
	/// The start of the UI cache file.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ServiceCacheFileHeader
	{
		public int Magic;
		public int Version;

		public ServiceCacheFileHeader(int magic, int version)
		{
			Magic = magic;
			Version = version;
		}
	}

	/// <summary>
	/// The header of one service's record: whose data follows and how many bytes it has.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct ServiceCacheInfo
	{
		public Guid ServiceId;
		public int Length;

		public ServiceCacheInfo(Guid serviceId, int length)
		{
			ServiceId = serviceId;
			Length = length;
		}
	}
	#endregion

	#region StreamHelper
	/// <summary>
	/// Reads and writes blittable structures, integers and length-prefixed streams.
	/// </summary>
	public static class StreamHelper
	{
		public static void WriteStructure(Stream stream, object structure)
		{
			int size = Marshal.SizeOf(structure);
			byte[] bytes = new byte[size];
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.StructureToPtr(structure, buffer, false);
				Marshal.Copy(buffer, bytes, 0, size);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
			stream.Write(bytes, 0, size);
		}

		/// <summary>
		/// Throws EndOfStreamException when the stream ends before the structure.
		/// </summary>
		public static object ReadStructure(Stream stream, Type type)
		{
			int size = Marshal.SizeOf(type);
			byte[] bytes = ReadBytes(stream, size);
			IntPtr buffer = Marshal.AllocHGlobal(size);
			try
			{
				Marshal.Copy(bytes, 0, buffer, size);
				return Marshal.PtrToStructure(buffer, type);
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
		}

		public static void WriteInt(Stream stream, int value)
		{
			stream.Write(BitConverter.GetBytes(value), 0, 4);
		}

		public static int ReadInt(Stream stream)
		{
			return BitConverter.ToInt32(ReadBytes(stream, 4), 0);
		}

		/// <summary>
		/// Writes the length and then the whole content of data.
		/// </summary>
		public static void WriteStream(Stream stream, MemoryStream data)
		{
			byte[] bytes = data.ToArray();
			WriteInt(stream, bytes.Length);
			stream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Reads what WriteStream wrote into a new stream positioned at its start.
		/// </summary>
		public static MemoryStream ReadStream(Stream stream)
		{
			int length = ReadInt(stream);
			if (length < 0)
				throw new InvalidDataException("Negative stream length.");
			return new MemoryStream(ReadBytes(stream, length), false);
		}

		/// <summary>
		/// Writes the length (-1 for null) and the UTF-8 bytes of the text.
		/// </summary>
		public static void WriteString(Stream stream, string value)
		{
			if (value == null)
			{
				WriteInt(stream, -1);
				return;
			}
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
			WriteInt(stream, bytes.Length);
			stream.Write(bytes, 0, bytes.Length);
		}

		public static string ReadString(Stream stream)
		{
			int length = ReadInt(stream);
			return length < 0 ? null : System.Text.Encoding.UTF8.GetString(ReadBytes(stream, length));
		}

		private static byte[] ReadBytes(Stream stream, int count)
		{
			byte[] bytes = new byte[count];
			int offset = 0;
			while (offset < count)
			{
				int read = stream.Read(bytes, offset, count - offset);
				if (read <= 0)
					throw new EndOfStreamException();
				offset += read;
			}
			return bytes;
		}
	}
	#endregion
}
