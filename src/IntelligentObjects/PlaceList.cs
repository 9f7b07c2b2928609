/*
 * Holds every facility object whose type name is Place as a Place, links child places to their
 * parents by name, and tracks which place each agent is in. Read builds the list once;
 * GetDesiredPlace then either keeps an agent where it is or draws a new place weighted by each
 * place's distribution at the current time. When no place is drawn, it falls back to a sink place
 * built on first need. GetCurrentPlace checks the listed places before the sink place, and
 * ClearPlace and IsCurrentPlace rely on it.
 */
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.Utils;
using SimioAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeltaLix.IntelligentObjects
{
    public class PlaceList : List<Place>
    {
        public readonly GlobalDataBase data;
        private readonly IExecutionContext executionContext;
        /// <summary>
        /// Built lazily from data.AgentSink and reused; it is not a member of the list, so it is
        /// searched separately.
        /// </summary>
        private Place _sinkPlace;

        private PlaceList(GlobalDataBase data, IExecutionContext executionContext)
        {
            this.data = data;
            this.executionContext = executionContext;
        }


        public static PlaceList Read(IExecutionContext executionContext, GlobalDataBase data)
        {

            var result = new PlaceList(data, executionContext);
            var list = AgentLibraryAddIn.Context.DesignContext.ActiveModel.Facility.IntelligentObjects.Where(x => x.TypeName == "Place");
            foreach (var place in list)
            {
                result.Add(new Place(executionContext, place, data));
            }

            // Parents are linked only after all places exist, so a child may come before its
            // parent; a parent name matching no place is ignored, and with duplicate names the
            // first match wins.
            foreach (var place in result.Where(x => !string.IsNullOrEmpty(x.ParentPlace)))
            {
                var parent = result.Where(x => x.Name == place.ParentPlace).FirstOrDefault();
                parent?.AddSubPlace(place);
            }

            return result;
        }

        public Place GetCurrentPlace(AgentBase agent)
        {

            // The first list entry containing the agent wins, and the sink place is checked only
            // when no listed place does.
            var place = this.FirstOrDefault(x => x.Contains(agent));
            if (place == null)
            {
                if (_sinkPlace != null && _sinkPlace.Contains(agent))
                {
                    return _sinkPlace;
                }
            }
            return place;
        }

        public void ClearPlace(AgentBase agent)
        {
            var place = GetCurrentPlace(agent);
            if (place != null)
                place.Remove(agent);
        }

        public bool IsCurrentPlace(AgentBase agent, Place place)
        {
            var curPlace = GetCurrentPlace(agent);
            return place == curPlace;
        }

        /// <summary>
        /// Keeps the current place unless health is decreasing outside a sink place; then, or with
        /// no current place, it chooses a new place and adds the agent to it. With no places and no
        /// agent sink it returns null.
        /// </summary>
        public Place GetDesiredPlace(AgentBase agent, DateTime currentDateTime, bool decreasingHealth)
        {
            Place result = null;
            var curPlace = GetCurrentPlace(agent);

            if (curPlace != null)
            {
                if (!decreasingHealth || curPlace.IsSinkPlace)
                {
                    // No decreasing health or no Fire nearby -> Stay in current Place
                    result = curPlace;
                }
                else
                {
                    // Decreasing health and Fire is nearby, in current Place -> Clear current Place and select other Place
                    ClearPlace(agent);
                    curPlace = null;
                }
            }

            // Checked after clearing, so an agent that must leave is removed from its place even
            // when there is nowhere to send it.
            if (Count == 0 && data.AgentSink == null)
            {
                return null;
            }

            if (curPlace == null)
            {
                // No Place/no valid Place
                if (!decreasingHealth)
                {
                    // No decreasing health (this means directing Agents to their desired Place)
                    var leavingRate = data.AgentSink?.GetLeaveRate(currentDateTime) ?? 0.0d;
                    var allDistribution = this.Sum(place => place.GetDistribution(currentDateTime)) + leavingRate;
                    // The draw spans the sum plus one, truncated. For example, weights 2 and 3
                    // with a leave rate of 1 give (int)7.0 = 7; a draw above 5 goes to the sink.
                    var rand = Util.GetRandomInt((int)(allDistribution + 1.0d));
                    var act = 0.0d;
                    foreach (var place in this)
                    {
                        act += place.GetDistribution(currentDateTime);
                        // A draw beyond the running total of all place weights picks no place,
                        // which sends the agent to the sink below.
                        if (rand <= act)
                        {
                            curPlace = place;
                            break;
                        }
                    }
                }
                // Also reached whenever health is decreasing, since no draw is made in that case.
                if (curPlace == null)
                {
                    // Agent goes offline
                    if (_sinkPlace == null && data.AgentSink != null)
                    {
                        _sinkPlace = new Place(executionContext, data.AgentSink, data);
                    }
                    if (_sinkPlace != null)
                    {
                        curPlace = _sinkPlace;
                    }
                    else
                    {
                        // With neither a chosen place nor an agent sink, the call fails instead of
                        // returning null.
                        throw new ArgumentNullException("this.data.AgentSink", "No AgentSink available.");
                    }
                }
                // The agent is registered here, so later GetCurrentPlace calls find it in its new
                // place.
                curPlace.Add(agent);
                result = curPlace;
            }

            return result;
        }

        public Place GetPlace(IIntelligentObject intelligentObject)
        {
            return this.FirstOrDefault(x => x.Equals(intelligentObject));
        }
        public Place GetPlace(IIntelligentObjectRuntimeData intelligentObject)
        {
            return this.FirstOrDefault(x => x.Equals(intelligentObject));
        }
    }
}
