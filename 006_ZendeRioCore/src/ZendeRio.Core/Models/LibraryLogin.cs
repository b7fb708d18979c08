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

/// <summary>Par de credenciais do usuário na biblioteca.</summary>
public sealed record LibraryCredentials(string Identifier, string Password);

public sealed record LoginResult(LoginOutcome Outcome, string? Error = null);
