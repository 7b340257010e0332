using System;

namespace SoltaVex.GenericStore
{
	/// <summary>
	/// Flags, so Both (Local | Remote) selects every service kind.
	/// </summary>
	[Flags]
	public enum StoreServiceType
	{
		Local = 1,
		Remote = 2,
		Both = Local | Remote
	}
}
