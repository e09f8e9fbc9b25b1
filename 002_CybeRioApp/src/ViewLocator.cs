/*
 * Resolves a view for a view model by naming convention. Match accepts any ViewModelBase, and
 * Build creates the matching view by reflection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using CybeRio.App.ViewModels;

namespace CybeRio.App;

[RequiresUnreferencedCode("Default implementation of ViewLocator involves reflection which may be trimmed away.", Url = "https://docs.avaloniaui.net/docs/concepts/view-locator")]
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        // Every occurrence is replaced, including in the namespace. For example,
        // CybeRio.App.ViewModels.MainViewModel becomes CybeRio.App.Views.MainView.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            // The found type needs a public parameterless constructor and must derive from
            // Control, or this line throws.
            return (Control)Activator.CreateInstance(type)!;
        }

        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
