namespace Utils.Exclusion
{
	using System;

	/// <summary>
	/// Specifies exclusion namespace.
	/// </summary>
	[FlagsAttribute()]
	public enum ExclusionKind 
	{
		/// <summary>
		/// Unique to the system.
		/// </summary>
		UniqueToSystem		= 0x0,

		/// <summary>
		/// Unique to the desktop. Use this option if you want to synchronize applications in a desktop.
		/// </summary>
		UniqueToDesktop		= 0x0001,

		/// <summary>
		/// Unique to the session. Use this option if you want to synchronize applications in a session.
		/// </summary>
		UniqueToSession		= 0x0002,

		/// <summary>
		/// Unique to the trustee.
		/// </summary>
		UniqueToTrustee		= 0x0004
	}
}
