/*
 * Code-behind for the ВидПланДеньги control, whose constructor does nothing but load its markup
 * via InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;

namespace CybeRio.App.Views;

/// <summary>Экран долгой цели: строки ДДС, график кармана, слайдер крюком на горизонте и просадки.</summary>
public partial class ВидПланДеньги : UserControl
{
    public ВидПланДеньги()
    {
        InitializeComponent();
    }
}
