/*
 * A stand-in for WPF-UI written for this project: the window class the main window derives from.
 * It is a plain WPF window; the fluent chrome of the real library is not reproduced.
 */
using System.Windows;

namespace Wpf.Ui.Controls;

public class FluentWindow : Window
{
}
