using SimioAPI.Extensions;
using SimioAPI;
using TeltaLix.IntelligentObjects.Agent;

namespace TeltaLix.Steps
{
    class FireSpreadingStep : IStep
    {
        IPropertyReaders _props;

        public FireSpreadingStep(IPropertyReaders properties)
        {
            _props = properties;
        }

        /// <summary>
        /// Always leaves through the step's only exit; the interface lookup on the host does not
        /// affect the result.
        /// </summary>
        public ExitType Execute(IStepExecutionContext context)      
        {
            IElementData host = context.AssociatedObject;
            var interfaces = host.GetType().GetInterfaces();

            return ExitType.FirstExit;
        }
    }
}
