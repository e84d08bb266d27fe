/*
 * Error payload for access calls; ErrorCode falls back to ACCESS_UNAVAILABLE unless set.
 */
namespace Brarotec.Contracts.Access;

public sealed class AccessError
{
    public string ErrorCode { get; set; } = "ACCESS_UNAVAILABLE";
    public string? Message { get; set; }
}
