/*
 * Pairs a presentation theme value with the label shown for choosing it.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SukuyoPro.Presentation.ViewModels;

public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);
