/*
 * The outcome of a library login attempt: success or one of three failure kinds, with an optional
 * message.
 */
namespace ZendeRio.Core.Models;

public sealed class LoginResult
{
    public LoginOutcome Outcome { get; private init; }
    public string? ErrorMessage { get; private init; }

    /// <summary>
    /// Because the constructor is private, a result can only come from the factory methods, so each
    /// result carries exactly one defined outcome.
    /// </summary>
    private LoginResult() { }

    public bool IsSuccess => Outcome == LoginOutcome.Success;

    public static LoginResult Success() => new() { Outcome = LoginOutcome.Success };
    /// <summary>
    /// The message is optional and stays null when none is given.
    /// </summary>
    public static LoginResult InvalidCredentials(string? message = null)
        => new() { Outcome = LoginOutcome.InvalidCredentials, ErrorMessage = message };
    public static LoginResult NetworkError(string? message = null)
        => new() { Outcome = LoginOutcome.NetworkError, ErrorMessage = message };
    public static LoginResult ServerError(string? message = null)
        => new() { Outcome = LoginOutcome.ServerError, ErrorMessage = message };
}
