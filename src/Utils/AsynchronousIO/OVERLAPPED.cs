/*
 * Owns a zeroed unmanaged memory block laid out as a Win32 OVERLAPPED structure and exposes its
 * fields as properties that read and write at fixed byte offsets. The layout is three
 * pointer-sized slots plus two 32-bit fields, so the offsets differ between 32-bit and 64-bit
 * processes. Callers pass UnmanagedPointer to native code and call Initialize before each request.
 * After Dispose or finalization, every accessor except Event throws ObjectDisposedException.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Permissions;
using System.Net.Sockets;

namespace Utils.AsynchronousIO
{
	public class OVERLAPPED : IDisposable
	{
		private IntPtr ptr;
		/// <summary>
		/// Starts at 0 and is set to 1 once the block is freed; accessors check it before touching
		/// ptr.
		/// </summary>
		private int isDisposed;
		private EventWaitHandle completedEvent;
		public IntPtr Internal
		{
			get
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				return Marshal.ReadIntPtr(ptr, 0 * Marshal.SizeOf(typeof(IntPtr)));
			}
			set
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				Marshal.WriteIntPtr(ptr, 0 * Marshal.SizeOf(typeof(IntPtr)), value);
			}
		}
		public IntPtr InternalHigh
		{
			get
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				return Marshal.ReadIntPtr(ptr, 1 * Marshal.SizeOf(typeof(IntPtr)));
			}
			set
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				Marshal.WriteIntPtr(ptr, 1 * Marshal.SizeOf(typeof(IntPtr)), value);
			}
		}
		public uint Offset
		{
			get
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				return (uint)Marshal.ReadInt32(ptr, 2 * Marshal.SizeOf(typeof(IntPtr)));
			}
			set
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				Marshal.WriteInt32(ptr, 2 * Marshal.SizeOf(typeof(IntPtr)), (int)value);
			}
		}
		public uint OffsetHigh
		{
			get
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				// OffsetHigh sits 4 bytes after Offset, for example at byte 20 with 8-byte
				// pointers.
				return (uint)Marshal.ReadInt32(ptr, 2 * Marshal.SizeOf(typeof(IntPtr)) + 4);
			}
			set
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				Marshal.WriteInt32(ptr, 2 * Marshal.SizeOf(typeof(IntPtr)) + 4, (int)value);
			}
		}
		public IntPtr hEvent
		{
			set
			{
				if (isDisposed != 0) throw new ObjectDisposedException(ToString());
				// Write-only and set by Initialize; the handle follows both 32-bit fields, so it
				// sits at byte 24 with 8-byte pointers or byte 16 with 4-byte pointers.
				Marshal.WriteIntPtr(ptr, 2 * Marshal.SizeOf(typeof(IntPtr)) + 2 * 4, value);
			}
		}
		/// <summary>
		/// Gives 32 bytes with 8-byte pointers (24 + 8) and 20 with 4-byte pointers.
		/// </summary>
		public static int Size { get { return 3 * Marshal.SizeOf(typeof(IntPtr)) + 2 * 4; } }

#region Construction / Destruction
		public IntPtr UnmanagedPointer { get { if (isDisposed != 0) throw new ObjectDisposedException(ToString()); return ptr; } }

		public OVERLAPPED()
		{
			int len = 2 * 4 + 3 * Marshal.SizeOf(typeof(IntPtr));
			ptr = Marshal.AllocHGlobal(len);
			// Clear to 0
			for (int i = 0; i < len; i++)
			{
				Marshal.WriteByte(ptr, i, 0);
			}
		}

		~OVERLAPPED()
		{
			// Exchange returns the previous flag, so only the first of the finalizer or Dispose
			// frees the block and a repeated Dispose does nothing.
			if (Interlocked.Exchange(ref isDisposed, 1) == 0)
			{
				Marshal.FreeHGlobal(ptr);
			}
		}
		public void Dispose()
		{
			if (Interlocked.Exchange(ref isDisposed, 1) == 0)
			{
				Marshal.FreeHGlobal(ptr);
			}
			GC.SuppressFinalize(this);
		}
#endregion

		/// <summary>
		/// Clears the structure and sets its event (reset) before the structure is used for a request.
		/// </summary>
		public void Initialize(EventWaitHandle e)
		{
			if (isDisposed != 0) throw new ObjectDisposedException(ToString());
			for (int i = 0; i < Size; i++)
			{
				Marshal.WriteByte(ptr, i, 0);
			}
			// The event is reset before its handle is stored, so it does not start out signalled.
			e.Reset();
			completedEvent = e;
			hEvent = e.SafeWaitHandle.DangerousGetHandle();
		}

		/// <summary>The event given to <see cref="Initialize"/>; null before it.</summary>
		public EventWaitHandle Event { get { return completedEvent; } }
	}
}
