/*
 * Exception type for an event change status that is not valid. It offers the standard exception
 * constructors, including a protected one that rebuilds the exception from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s.Events
{
  [Serializable]
  public class InvalidChangeEventStatusException : Exception
  {
    public InvalidChangeEventStatusException() { }
    public InvalidChangeEventStatusException(string message) : base(message) { }
    public InvalidChangeEventStatusException(string message, Exception inner) : base(message, inner) { }
    /// <summary>
    /// The runtime uses this constructor when it deserializes the exception; it hands the stored
    /// info and context to Exception.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    protected InvalidChangeEventStatusException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}
