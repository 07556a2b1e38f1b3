/*
 * Attaches one integer priority to a class, at most once per class, fixed when the attribute is
 * constructed.
 */
using System;

namespace Thorlabs.PMGUI.SharedResources
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class PriorityAttribute : Attribute
    {
        public PriorityAttribute(int priority)
        {
            Priority = priority;
        }
    
        public int Priority { get; private set; }
    }
}
