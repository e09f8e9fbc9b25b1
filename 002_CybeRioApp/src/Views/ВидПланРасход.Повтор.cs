/*
 * Code-behind for ВидПланРасход; the constructor only calls InitializeComponent to build the
 * control from markup.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace CybeRio.App.Views;

/// <summary>Экран плана-расхода: строки ДДС, график баланса и слайдер порога.</summary>
public partial class ВидПланРасход : UserControl
{
    public ВидПланРасход()
    {
        InitializeComponent();
    }
}
