/*
 * ПерейтиКПравилу passes the target to СпроситьИПерейти, which settles unsaved card edits before
 * moving.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;

namespace CybeRio.App.Views;

public partial class РазделКалендаря : UserControl
{
    private Task ПерейтиКПравилу(ПравилоПоказ куда)
    {
        return СпроситьИПерейти(куда);
    }
}
