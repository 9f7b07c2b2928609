using System;
using System.Collections.Generic;
using System.Linq;
using SimioAPI;
using TeltaLix.Extensions;
using TeltaLix.TravelSteeringBehaviors;
using TeltaLix.Types;

namespace TeltaLix.IntelligentObjects
{
    /// <summary>
    /// The model's fires: facility objects of type "Fire".
    /// </summary>
    public class FireList : List<Fire>
    {
        public static FireList Read(IExecutionContext executionContext, GlobalDataBase data)
        {
            var result = new FireList();
            result.AddRange(AgentLibraryAddIn.Context.DesignContext.ActiveModel.Facility.IntelligentObjects
                .Where(x => x.TypeName == "Fire")
                .Select(x => new Fire(executionContext, x)));
            return result;
        }

        /// <summary>
        /// Rereads every fire's values and returns the list.
        /// </summary>
        public FireList Refresh()
        {
            ForEach(x => x.Refresh());
            return this;
        }
    }

    /// <summary>
    /// A fire: it starts "Occurring" hours after the run's start and spreads at "Spreading"
    /// (0: not spreading).
    /// </summary>
    public class Fire
    {
        private readonly IExecutionContext executionContext;
        private readonly IIntelligentObject intelligentObject;

        public Fire(IExecutionContext executionContext, IIntelligentObject intelligentObject)
        {
            this.executionContext = executionContext;
            this.intelligentObject = intelligentObject;
            Refresh();
        }

        public DateTime Occurring { get; private set; }

        public double Spreading { get; private set; }

        public FacilityLocation Location => intelligentObject.Location;

        public void Refresh()
        {
            Occurring = executionContext.ExecutionInformation.RunStartTime.AddHours(intelligentObject.Properties.ReadDouble("Occurring", 0));
            Spreading = intelligentObject.Properties.ReadDouble("Spreading", 0);
        }

        public double Distance(Vector2 point) => Location.ToVector2().Distance(point);
    }
}
