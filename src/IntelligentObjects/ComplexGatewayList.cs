using System;
using System.Collections.Generic;
using System.Linq;
using SimioAPI;

namespace TeltaLix.IntelligentObjects
{
	/// <summary>
	/// Class to provide complex gateway list.
	/// </summary>
	public class ComplexGatewayList : List<ComplexGateway>
	{
		/// <summary>
		/// The data.
		/// </summary>
		public readonly TravelSteeringBehaviors.GlobalDataBase data;

		/// <summary>
		/// The execution context.
		/// </summary>
		private readonly IExecutionContext executionContext;

		/// <summary>
		/// The complex gateway.
		/// </summary>
		private ComplexGateway _sinkComplexGateway;

		/// <summary>
		/// Initializes a new instance of the ComplexGatewayList class.
		/// </summary>
		/// <param name="data">  The data.</param>
		/// <param name="executionContext"> The execution context.</param>
		private ComplexGatewayList(TravelSteeringBehaviors.GlobalDataBase data, IExecutionContext executionContext)
		{
			this.data = data;
			this.executionContext = executionContext;
		}

		/// <summary>
		/// Reads the given by context.
		/// </summary>
		/// <param name="executionContext"> The execution context.</param>
		/// <param name="data">             The data.</param>
		/// <returns>
		/// A ComplexGatewayList.
		/// </returns>
		public static ComplexGatewayList Read(
			IExecutionContext executionContext,
			TravelSteeringBehaviors.GlobalDataBase data)
		{
			var complexGatewayList = new ComplexGatewayList(data, executionContext);
			foreach (var intelligentObject in AgentLibraryAddIn.Context.DesignContext.ActiveModel.Facility.IntelligentObjects
				         .Where(x => x.TypeName == Constants.SimioObjectTypeNames.ComplexGateway))
				complexGatewayList.Add(new ComplexGateway(executionContext, intelligentObject, data));

			// Parent links are resolved only after every zone has been read, so a parent may
			// appear after its child; a parent name that matches no zone is ignored.
			foreach (var complexGateway in complexGatewayList.Where(x=> !string.IsNullOrEmpty(x.ParentComplexGateway)))
				complexGatewayList.FirstOrDefault(x => x.Name == complexGateway.ParentComplexGateway)?.AddSubComplexGateway(complexGateway);

			return complexGatewayList;
		}

		/// <summary>
		/// Gets the current complex gateway.
		/// </summary>
		/// <param name="agent"> The agent.</param>
		/// <returns>
		/// The current complex gateway.
		/// </returns>
		public ComplexGateway GetCurrentComplexGateway(AgentBase agent)
		{
			// Zones in the list are checked first; the exit zone is consulted only when none of
			// them holds the agent.
			ComplexGateway complexGateway = this.FirstOrDefault(x => x.Contains(agent));

			if (complexGateway == null)
			{
				if (_sinkComplexGateway != null && _sinkComplexGateway.Contains(agent))
					return _sinkComplexGateway;
			}

			return complexGateway;
		}

		/// <summary>
		/// Clears the complex gateway.
		/// </summary>
		/// <param name="agent"> The agent.</param>
		public void ClearComplexGateway(AgentBase agent)
		{

			var complexGateway = GetCurrentComplexGateway(agent);

			complexGateway?.Remove(agent);
		}


		/// <summary>
		/// Query if 'agent' is is current complex gateway.
		/// </summary>
		/// <param name="agent"> The agent.</param>
		/// <param name="complexGateway">   The complex gateway.</param>
		/// <returns>
		/// True if current complex gateway, false if not.
		/// </returns>
		public bool IsCurrentComplexGateway(AgentBase agent, ComplexGateway complexGateway)
		{
			var agentComplexGateway = GetCurrentComplexGateway(agent);

			return complexGateway == agentComplexGateway;
		}

		/// <summary>
		/// Gets the desired complex gateway.
		/// </summary>
		/// <param name="agent">           The agent.</param>
		/// <param name="currentDateTime">      The current date time.</param>
		/// <param name="decreasingHealth"> True to decreasing health.</param>
		/// <returns>
		/// The desired complex gateway.
		/// </returns>
		public ComplexGateway GetDesiredComplexGateway(AgentBase agent, DateTime currentDateTime, bool decreasingHealth)
		{
			var complexGateway = GetCurrentComplexGateway(agent);

			if (complexGateway != null)
			{
				// An agent keeps its current zone unless its health is decreasing and that zone is
				// not the exit zone; in that case it is released and sent on to the exit zone.
				if (!(decreasingHealth && !complexGateway.IsSinkComplexGateway))
					return complexGateway;

				ClearComplexGateway(agent);
				complexGateway = null;
			}

			// With no zones and no exit zone there is nothing to choose, so null is returned
			// without recording the agent.
			if (Count == 0 && data.AgentSink == null)
				return null;


			// With decreasing health no weighted draw is made, so the agent always lands in the
			// exit zone.
			if (!decreasingHealth)
			{
				var leaveRate = data.AgentSink?.GetLeaveRate(currentDateTime) ?? 0d;

				// Weights are summed at the given time; the exit zone's leave rate joins the total
				// but has no slot in the loop, so draws above the zone sum fall through to the
				// exit zone.
				var total = this.Sum(x => x.GetDistribution(currentDateTime)) + leaveRate;


				// Example: zone weights 3 and 2 with leave rate 4 give total 9 and a bound of 10;
				// a draw up to 3 picks the first zone, up to 5 the second, and higher falls to the
				// exit zone. The bound is truncated, so no draw exceeds the total.
				int randomInt = Utils.Util.GetRandomInt((int)(total + 1));
				double value = 0;

				foreach (var candidate in this)
				{
					value += candidate.GetDistribution(currentDateTime);

					if (!(randomInt <= value))
						continue;

					complexGateway = candidate;
					break;
				}
			}

			if (complexGateway == null)
			{

				// The exit zone is built lazily on first need and then reused, and it is never
				// added to the list itself, so list lookups and the weighted draw do not see it.
				if (_sinkComplexGateway == null && data.AgentSink != null)
				{
					_sinkComplexGateway = new ComplexGateway(executionContext, data.AgentSink, data);
				}

				if (_sinkComplexGateway != null)
				{
					complexGateway = _sinkComplexGateway;
				}
				else
				{
					// Reached only when no zone was drawn and the data has no AgentSink.
					throw new ArgumentNullException("this._sinkComplexGateway", "No AgentSink available.");
				}
			}

			// The agent is recorded as held by the chosen zone, and later calls return that zone
			// until it is cleared.
			complexGateway.Add(agent);

			return complexGateway;
		}

		/// <summary>
		/// Gets the complex gateway.
		/// </summary>
		/// <param name="intelligentObject"> The intelligent object.</param>
		/// <returns>
		/// The complex gateway.
		/// </returns>
		public ComplexGateway GetComplexGateway(IIntelligentObject intelligentObject)
		{
			return this.FirstOrDefault(x => x.Equals(intelligentObject));
		}

		/// <summary>
		/// Gets the complex gateway.
		/// </summary>
		/// <param name="intelligentObject"> The intelligent object.</param>
		/// <returns>
		/// The complex gateway.
		/// </returns>
		public ComplexGateway GetComplexGateway(IIntelligentObjectRuntimeData intelligentObject)
		{
			return this.FirstOrDefault(x => x.Equals(intelligentObject));
		}

		/// <summary>
		/// Gets the complex gateway.
		/// </summary>
		/// <param name="name">  The name.</param>
		/// <returns>
		/// The complex gateway.
		/// </returns>
		public ComplexGateway GetComplexGateway(string name)
		{
			return this.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.InvariantCultureIgnoreCase));
		}


		/// <summary>
		/// Gets the nearest complex gateway.
		/// </summary>
		/// <param name="vector">        The vector.</param>
		/// <returns>
		/// The nearest complex gateway.
		/// </returns>
		public ComplexGateway GetNearestComplexGateway(Types.Vector2 vector)
		{
			var distance = double.MaxValue;

			ComplexGateway nearestComplexGateway = null;

			foreach (var complexGateway in this)
			{
				var newDistance = complexGateway.Bounds.GetShortestDistance(vector);
				// The strict comparison means that on equal distances the earlier zone in the list
				// is kept.
				if (!(newDistance < distance)) continue;

				distance = newDistance;
				nearestComplexGateway = complexGateway;
			}

			return nearestComplexGateway;
		}

		/// <summary>
		/// Gets the complex gateway.
		/// </summary>
		/// <param name="vector">        The vector.</param>
		/// <returns>
		/// The complex gateway.
		/// </returns>
		public ComplexGateway GetComplexGateway(Types.Vector2 vector)
		{
			// The first zone whose bounds contain the point wins, so with overlapping zones the
			// list order decides.
			foreach (var complexGateway in this)
			{
				if (complexGateway.Bounds.Contains(vector))
					return complexGateway;
			}

			return null;
		}
	}
}
