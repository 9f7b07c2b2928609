/*
 * Registers a design add-in with a name, description and resource icon; running it stores the
 * given design context in a static field and sets a static flag other code can read.
 */
using System.Drawing;
using SimioAPI;
using SimioAPI.Extensions;
using System.Xml.Serialization;

namespace TeltaLix
{
    class AddIn : IDesignAddIn
    {
        public static IDesignContext Context;
        public string Name
        {
            get
            {
                return @"Simio AgentLibrary";
            }
        }

        public string Description
        {
            get
            {
                return "Extension which adds agent modelling and simulation functionality to Simio";
            }
        }

        public System.Drawing.Image Icon
        {
            get
            {
                return Properties.Resource.AgentImg_32;
            }
        }
        public static bool Executing { get; private set; }

        /// <summary>
        /// Each run overwrites Context; Executing is only ever set to true here and never reset.
        /// </summary>
        public void Execute(IDesignContext context)
        {
            Context = context;
            Executing = true;
        }
    }
}
