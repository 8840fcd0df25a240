/*
 * Declares an empty marker attribute; lacking AttributeUsage, it can mark any target.
 */
using System;

namespace Correct.Medium.Domain
{
    public class HandlerModuleAttribute : Attribute
    {
        public HandlerModuleAttribute()
        {
        }
    }
}
