namespace ZalteFen
{
	/// <summary>Direction of an endpoint, as bit 7 of its address.</summary>
	public enum USBEndpointDirection
	{
		OUT = 0x00,
		IN = 0x80,
		Out = OUT,
		In = IN
	}

	/// <summary>Transfer type of an endpoint (bmAttributes bits 0..1).</summary>
	public enum USBEndpointType
	{
		Control = 0,
		Isochronous = 1,
		Bulk = 2,
		Interrupt = 3
	}

	/// <summary>Data direction of a control transfer (bmRequestType bit 7).</summary>
	public enum USBTransferDirection
	{
		HostToDevice = 0,
		DeviceToHost = 1,
		Out = HostToDevice,
		In = DeviceToHost
	}

	/// <summary>Request type of a control transfer (bmRequestType bits 5..6).</summary>
	public enum USBRequestType
	{
		Standard = 0,
		Class = 1,
		Vendor = 2
	}

	/// <summary>Recipient of a control transfer (bmRequestType bits 0..1).</summary>
	public enum Recipient
	{
		Device = 0,
		Interface = 1,
		Endpoint = 2,
		Other = 3
	}

	/// <summary>State of a <see cref="ZalteFenTransfer"/>.</summary>
	public enum USBTransferState
	{
		NotStarted,
		Pending,
		Completed,
		Error,
		TransferCompleted = Completed
	}

	/// <summary>USB descriptor types.</summary>
	public enum USBDescriptorType
	{
		Device = 1,
		Configuration = 2,
		String = 3,
		Interface = 4,
		Endpoint = 5
	}

	/// <summary>USB standard device requests.</summary>
	public enum USBDeviceRequests
	{
		GET_DESCRIPTOR = 6
	}

	/// <summary>Sizes of the USB descriptors, in bytes.</summary>
	public static class USBDescriptorSize
	{
		public const int USB_CONFIGURATION_DESCRIPTOR = 9;
		public const int USB_INTERFACE_DESCRIPTOR = 9;
		public const int USB_ENDPOINT_DESCRIPTOR = 7;
	}
}
