namespace SukuyoPro.Presentation.ViewModels;

/// <summary>読みの 1 節（見出し+本文）。</summary>
public sealed record CockpitReadingSection(string Heading, string Body);
