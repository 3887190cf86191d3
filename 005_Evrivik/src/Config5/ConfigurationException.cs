using System;

namespace Evrivik.Config5
{
    /// <summary>Base of the errors of a configuration and its definition.</summary>
    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message) : base(message)
        {
        }

        public ConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A configuration binary that does not fit its definition.</summary>
    public class InvalidConfigurationException : ConfigurationException
    {
        public InvalidConfigurationException() : base("Invalid configuration")
        {
        }

        public InvalidConfigurationException(string message) : base(message)
        {
        }
    }

    /// <summary>An error of the program itself, not of its input.</summary>
    public class InternalErrorException : Exception
    {
        public InternalErrorException(string message) : base(message)
        {
        }
    }
}
