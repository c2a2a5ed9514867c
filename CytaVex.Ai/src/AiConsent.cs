using System;

namespace CytaVex.Ai;

/// <summary>
/// The user's recorded consent to send their data to a third-party
/// AI provider: who gave it, when, and on which text version.
/// </summary>
/// <param name="UserName">The connected user's login name.</param>
/// <param name="GivenAtUtc">When consent was recorded (UTC).</param>
/// <param name="TextVersion">Version of the consent text the user accepted.</param>
public sealed record AiConsent(string UserName, DateTime GivenAtUtc, int TextVersion);
