/*
 * Carries the model that changed; a null model marks the first load.
 */
using System;
using SimioAPI;

namespace TeltaLix
{
    public class ModelChangedEventArgs : EventArgs
    {
        public ModelChangedEventArgs(IModel model)
        {
            Model = model;
        }

        public IModel Model { get; }
    }
}
