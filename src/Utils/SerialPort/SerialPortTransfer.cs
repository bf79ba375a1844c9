using System;
using System.Runtime.InteropServices;
using System.Threading;
using Utils.AsynchronousIO;

namespace Utils.SerialPort
{
	/// <summary>
	/// One asynchronous read or write of a <see cref="SerialPort"/>: the pinned buffer, the
	/// OVERLAPPED and its completion event. Returned by BeginRead/BeginWrite as the
	/// <see cref="IAsyncResult"/>; EndRead/EndWrite dispose it.
	/// </summary>
	public class SerialPortTransfer : IAsyncResult, IDisposable
	{
		private SerialPort serialPort;
		private bool isRead;
		private object asyncState;
		private OVERLAPPED overlapped = new OVERLAPPED();
		private ManualResetEvent completionEvent = new ManualResetEvent(false);
		private GCHandle bufferHandle;
		private RegisteredWaitHandle waitHandle;
		private bool isCompleted;
		private bool completedSynchronously;
		private int bytesTransferred;
		private int isEndReadWriteCalled;
		private int isDisposed;

		public SerialPortTransfer(SerialPort serialPort, bool isRead, object state)
		{
			this.serialPort = serialPort;
			this.isRead = isRead;
			this.asyncState = state;
			overlapped.Initialize(completionEvent);
		}

		/// <summary>
		/// Pins the buffer until the transfer is disposed and returns the address of buffer[offset].
		/// </summary>
		public IntPtr LockAndGetPointer(byte[] buffer, int offset)
		{
			bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			return Marshal.UnsafeAddrOfPinnedArrayElement(buffer, offset);
		}

		/// <summary>
		/// The unmanaged OVERLAPPED of the transfer.
		/// </summary>
		public IntPtr Overlapped
		{
			get { return overlapped.UnmanagedPointer; }
		}

		public SerialPort SerialPort
		{
			get { return serialPort; }
		}

		public bool IsRead
		{
			get { return isRead; }
		}

		/// <summary>
		/// The registered wait of a pending transfer.
		/// </summary>
		public RegisteredWaitHandle WaitHandle
		{
			get { return waitHandle; }
			set { waitHandle = value; }
		}

		public int BytesTransferred
		{
			get { return bytesTransferred; }
			set { bytesTransferred = value; }
		}

		/// <summary>
		/// True from the second call on: EndRead/EndWrite may end a transfer once.
		/// </summary>
		public bool IsEndReadWriteCalled()
		{
			return (Interlocked.Exchange(ref isEndReadWriteCalled, 1) != 0);
		}

		#region IAsyncResult
		public object AsyncState
		{
			get { return asyncState; }
		}

		/// <summary>
		/// The completion event of the OVERLAPPED.
		/// </summary>
		public WaitHandle AsyncWaitHandle
		{
			get { return completionEvent; }
		}

		public bool CompletedSynchronously
		{
			get { return completedSynchronously; }
			set { completedSynchronously = value; }
		}

		public bool IsCompleted
		{
			get { return isCompleted; }
			set { isCompleted = value; }
		}
		#endregion

		/// <summary>
		/// Unpins the buffer and frees the OVERLAPPED and the event; safe to call more than once.
		/// </summary>
		public void Dispose()
		{
			if (Interlocked.Exchange(ref isDisposed, 1) != 0)
			{
				return;
			}
			if (bufferHandle.IsAllocated)
			{
				bufferHandle.Free();
			}
			overlapped.Dispose();
			completionEvent.Close();
		}
	}
}
