/*
 * Exception the service locator throws when a service or team is missing, already registered, or
 * of the wrong kind. All three constructors pass straight through to AiException.
 */
using System;

namespace LORROTEC.FendeTia.Ai.Services
{
    /// <summary>
    /// Service locator exception.
    /// </summary>
    public class ServiceLocatorException : AiException
    {
        public ServiceLocatorException()
        {
        }

        public ServiceLocatorException(string message) : base(message)
        {
        }

        public ServiceLocatorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
