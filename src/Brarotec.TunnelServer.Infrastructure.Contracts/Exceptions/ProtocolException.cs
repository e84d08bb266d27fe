#pragma warning disable SA1402, SA1600

namespace Brarotec.TunnelServer.Infrastructure.Contracts.Exceptions;

/// <summary>
/// Base exception for v2 protocol errors.
/// Carries the corresponding <see cref="StreamErrorCode"/>.
/// </summary>
public class ProtocolException : Exception
{
    /// <summary>
    /// Defaults to ProtocolError; the init accessor lets callers attach a more specific code with
    /// an object initializer.
    /// </summary>
    public StreamErrorCode ErrorCode { get; init; } = StreamErrorCode.ProtocolError;

    public ProtocolException() { }

    public ProtocolException(string message) : base(message) { }

    public ProtocolException(string message, Exception innerException)
        : base(message, innerException) { }
}
