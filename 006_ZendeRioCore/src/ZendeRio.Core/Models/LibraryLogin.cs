namespace ZendeRio.Core.Models;

/// <summary>
/// Resultado de uma tentativa de login da biblioteca digital.
/// </summary>
public enum LoginOutcome
{
    Success,
    InvalidCredentials,
    NetworkError,
    ServerError,
}
