/// <summary>
/// An exception whose message always comes from StringTable, optionally wrapping an inner
/// exception; both public constructors chain to the private one.
/// </summary>
internal sealed class ConcurrencyException : System.Exception
{
	/// <summary>
	/// The inner exception is null when none is given.
	/// </summary>
	public ConcurrencyException()
		: this((System.Exception)null)
	{
	}

	public ConcurrencyException(System.Exception innerException)
		: this(StringTable.ni(-456608475), innerException)
	{
	}

	private ConcurrencyException(string message, System.Exception innerException)
		: base(message, innerException)
	{
	}
}
