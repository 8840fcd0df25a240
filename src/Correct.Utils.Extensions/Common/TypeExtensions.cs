/*
 * Checks whether a type implements an interface, returning false for null input and also matching
 * open generic interface definitions.
 */
using System;
using System.Linq;

namespace Correct.Utils.Extensions.Common;

public static class TypeExtensions
{
    public static bool Implements(this Type type, Type @interface)
    {
        if (type == null || @interface == null)
        {
            return false;
        }
        
        // The second branch lets an open definition match, so List<int> implements IEnumerable<>
        // through IEnumerable<int>.
        return type.GetInterfaces().Any(implementedInterface =>
            implementedInterface == @interface || 
            (implementedInterface.IsGenericType && 
                implementedInterface.GetGenericTypeDefinition() == @interface));
    }
}
