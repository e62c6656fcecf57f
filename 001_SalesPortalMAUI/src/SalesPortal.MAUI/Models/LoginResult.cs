using SalesPortal.MAUI.Services;

namespace SalesPortal.MAUI.Models;

/// <summary>What <c>auth/login</c> answers: the token pair, and who signed in, kept as the session.</summary>
public record LoginResult(string AccessToken, string RefreshToken, UserSession User);
