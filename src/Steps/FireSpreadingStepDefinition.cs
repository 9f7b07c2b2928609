/*
 * Describes a FireSpreading process step to the host: its name, description, fixed identifier and
 * one exit, with no icon and no properties. CreateStep passes the property readers to a new
 * FireSpreadingStep.
 */
using System;
using SimioAPI.Extensions;
using SimioAPI;
using TeltaLix.IntelligentObjects.Agent;
using System.Drawing;

namespace TeltaLix.Steps
{
    class FireSpreadingStepDefinition : IStepDefinition
    {
        public string Name
        {
            get
            {
                return "FireSpreading";
            }
        }

        public string Description
        {
            get
            {
                return "The FireSpreading step may be used to set the spreading of fire to agents.";
            }
        }

        public Image Icon
        {
            get { return null; }
        }

        /// <summary>
        /// Returned as UniqueID on every call; changing it makes this a different step type to the
        /// host.
        /// </summary>
        static readonly Guid MY_ID = new Guid("{16EF589E-7479-4194-94E0-E1C2291009DA}");

        public Guid UniqueID
        {
            get { return MY_ID; }
        }

        public int NumberOfExits
        {
            get { return 1; }
        }

        public void DefineSchema(IPropertyDefinitions schema)
        {
        }

        public IStep CreateStep(IPropertyReaders properties)
        {
            return new FireSpreadingStep(properties);
        }
    }
}
