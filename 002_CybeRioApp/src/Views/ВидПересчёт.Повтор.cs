/*
 * Code-behind for the ВидПересчёт control; its constructor only loads the markup through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace CybeRio.App.Views;

/// <summary>Экран пересчёта: ДДС-таблица крупно, счёт переводится поиском.</summary>
public partial class ВидПересчёт : UserControl
{
    public ВидПересчёт()
    {
        InitializeComponent();
    }
}
