using System;

namespace SolbeDex.NativeCollections
{
	/// <summary>
	/// <para>
	///		Debug view for SharedDisposable. This provides nested properties in the debugger to view
	///		the target of the shared pointer
	/// </para>
	/// </summary>
	internal sealed class SharedDisposableDebugView<TDisposable> where TDisposable : IDisposable
	{
		/// <summary>
		/// Shared pointer being observed
		/// </summary>
		private SharedDisposable<TDisposable>	m_Ptr;
		
		/// <summary>
		/// <para>
		///		Construct the debug view from the observed pointer
		/// </para>
		/// </summary>
		/// <param name="ptr">Observed pointer</param>
		public SharedDisposableDebugView(SharedDisposable<TDisposable> ptr)
		{
			this.m_Ptr = ptr;
		}
		
		/// <summary>
		/// <para>
		/// 		Shared target instance, presented via debug view
		/// </para>
		/// </summary>
		public TDisposable Disposable
		{
			get
			{
				// Read each time the debugger expands the view; the view never disposes the
				// target.
				return this.m_Ptr.Value;
			}
		}
	}
}
