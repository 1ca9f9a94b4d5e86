/*
 * Event data carrying a single flag, IsMultiProfileSIM, set in the constructor and kept fixed
 * afterwards by its private setter.
 */
using System;

namespace Galrinor.Shared.MultiProfileSim
{
    public class SimChangedEventArgs:EventArgs
    {
        public bool IsMultiProfileSIM { get; private set; }
        public SimChangedEventArgs(bool isMultiProfileSIM)
        {
            IsMultiProfileSIM = isMultiProfileSIM;
        }
    }
}
