/*
 * Refits the search on every resize and exposes the model's rows as tree nodes.
 */
using System;
using System.CodeDom.Compiler;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделСтатей : UserControl
{
    /// <summary>
    /// Runs ПодогнатьПоиск again whenever the size changes.
    /// </summary>
    private void ПриИзмененииРазмера(object? sender, EventArgs e) => ПодогнатьПоиск();

    /// <summary>
    /// Returns an empty sequence when Модель or its Строки is null, so callers need no null check.
    /// </summary>
    private System.Collections.Generic.IEnumerable<IУзелДерева> ВсеУзлы() => Модель?.Строки ?? [];
}
