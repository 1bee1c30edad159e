using System;

namespace myIP
{
	/// <summary>
	/// Reply buffer for IcmpSendEcho, in the layout of the platform's ICMP echo reply: address,
	/// status, round-trip time, data size, reserved, data pointer, then the IP options (TTL first).
	/// </summary>
	public class ICMP_ECHO_REPLY
	{
		public byte[] _Data;

		public ICMP_ECHO_REPLY(short size)
		{
			_Data = new byte[size];
		}

		public int RoundTripTime
		{
			get { return BitConverter.ToInt32(_Data, 8); }
		}

		public short DataSize
		{
			get { return BitConverter.ToInt16(_Data, 12); }
			set { BitConverter.GetBytes(value).CopyTo(_Data, 12); }
		}

		public IntPtr Data
		{
			get { return new IntPtr(IntPtr.Size == 8 ? BitConverter.ToInt64(_Data, 16) : BitConverter.ToInt32(_Data, 16)); }
			set
			{
				byte[] bPointer = IntPtr.Size == 8 ? BitConverter.GetBytes(value.ToInt64()) : BitConverter.GetBytes(value.ToInt32());
				bPointer.CopyTo(_Data, 16);
			}
		}

		public byte Ttl
		{
			get { return _Data[16 + IntPtr.Size]; }
		}
	}
}
