namespace JallaLor
{
	/// <summary>
	/// Program-wide registers. RipMainForm creates the notifier before any view is built, as
	/// every view registers with it in its constructor.
	/// </summary>
	public static class RipMnpRegisters
	{
		public static NodeHandlerNotifier _nodeHandlerNotifier;
	}
}
