using System;
using Renrelia.Hostpanel.Plugins.Scaleway.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The outcome of a request with a value when it works. Exactly one of
/// <see cref="Value"/> and <see cref="Failure"/> is set, so reading the
/// value of a refused answer cannot happen by accident and handing a
/// caller a half-read value cannot happen at all.
/// </summary>
public sealed class ScalewayResult<T>
    where T : class
{
    /// <summary>The value there is none of, for an answer that was refused.</summary>
    private readonly T? _value;

    /// <summary>
    /// The constructor is private, so only Accept and Fail create a result. Accept leaves Failure
    /// null and Fail leaves the value null, so Value throws on a failure and callers check Failure
    /// first.
    /// </summary>
    private ScalewayResult(T? value, ScalewayFailure? failure)
    {
        _value = value;
        Failure = failure;
    }

    /// <summary>The value, when the request worked.</summary>
    public T Value => _value
        ?? throw new InvalidOperationException("A refused answer has no value.");

    /// <summary>Why the request did not work, when it did not.</summary>
    public ScalewayFailure? Failure { get; }

    /// <summary>A request that worked.</summary>
    public static ScalewayResult<T> Accept(T value) => new(value, null);

    /// <summary>A request that did not work, and why.</summary>
    public static ScalewayResult<T> Fail(ScalewayFailure failure) => new(null, failure);
}
