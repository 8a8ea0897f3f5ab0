/*
 * A public exception type with only internal constructors, so other assemblies can catch it but
 * only this assembly can construct it.
 */
using System;

namespace lordetra.deploy.exceptions
{
    public class DeployException : Exception
    {
        internal DeployException()
        {
        }

        internal DeployException(string message)
            : base(message)
        {
        }

        internal DeployException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
