using System;

namespace TeltaLix.IntelligentObjects
{
	/// <summary>
	/// Class to provide intelligent object base.
	/// </summary>
	public abstract class IntelligentObjectBase : IDisposable
	{
		/// <summary>
		/// Create instances of the <see cref="IntelligentObjectBase"/> class.
		/// </summary>
		protected IntelligentObjectBase()
		{
			// register this intelligent object so that it can be disposed when needed
			Context.ExecutionContext.RegisterIntelligentObject(this);
		}

		/// <summary>
		/// Gets the element type name.
		/// </summary>
		public abstract string ElementTypeName { get; }
		
		/// <summary>
		/// Gets the global data.
		/// </summary>
		protected TravelSteeringBehaviors.GlobalDataBase GlobalData => Context.ExecutionContext.GlobalData;

		/// <summary>
		/// Gets the context.
		/// </summary>
		protected AgentSimulationContext Context => AgentLibraryAddIn.Context;

		/// <inheritdoc/>
		public virtual void Dispose() { }
	}
}
