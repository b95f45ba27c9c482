/*
 * Pairs a presentation theme value with the label shown for choosing it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation;

namespace SukuyoPro.Presentation.ViewModels;

public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);
