/*
 * Tunable circuit-breaker settings under the "CircuitBreaker" section, with defaults: enabled,
 * 5-second initial and 60-second maximum disconnected TTL with exponential backoff, 1000-entry
 * cache, 60-second cleanup, 500-millisecond first-failure TTL.
 */
namespace Brarotec.ProxyEntry.Infrastructure.Contracts.Options;

public class CircuitBreakerOptions
{
    public const string SectionName = "CircuitBreaker";
    public bool Enabled { get; set; } = true;
    public TimeSpan InitialDisconnectedTtl { get; set; } = TimeSpan.FromSeconds(5);
    public int MaxCacheSize { get; set; } = 1000;
    public TimeSpan CleanupInterval { get; set; } = TimeSpan.FromSeconds(60);
    public bool EnableExponentialBackoff { get; set; } = true;
    public TimeSpan MaxDisconnectedTtl { get; set; } = TimeSpan.FromSeconds(60);
    public int ExpensiveWorkLimit { get; set; } = 100;
    public TimeSpan FirstFailureMicroTtl { get; set; } = TimeSpan.FromMilliseconds(500);
}
