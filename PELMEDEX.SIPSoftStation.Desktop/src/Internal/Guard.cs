/*
 * Throws ArgumentNullException, named after the given parameter, when the argument is null.
 */
using System;

namespace PELMEDEX.SIPSoftStation.Internal
{
    public static class Guard
    {
        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
                throw new ArgumentNullException(argumentName);
        }
    }
}
