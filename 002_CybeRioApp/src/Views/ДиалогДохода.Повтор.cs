using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using CybeRio.Data;

namespace CybeRio.App.Views;

/// <summary>
/// Диалог мастера прихода: статья, сумма, подробности строки и комментарий к ней.
/// </summary>
public partial class ДиалогДохода : UserControl
{
}
