namespace CybeRio.App.Views;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CybeRio.App.Services;

public partial class НастройкиОкно : Window
{
    public НастройкиОкно()
    {
        InitializeComponent();
        #if DEBUG
        this.AttachDevTools();
        #endif
        ПринятьТему(ТемаЭкрана.Текущая);
        ТемаЭкрана.Изменилась += (темное, акцент) => Dispatcher.UIThread.Post(() => ПринятьТему(темное, акцент));
    }
    protected override void OnOpened(EventArgs e)
    {
        var h = GetHandle();
        if (h != 0)
        {
            var темное = ТемаЭкрана.Текущая.Темная;
            var режим = темное ? 1 : 0;
            НастройкиОкно.ТемнаяГлавноеОкноWin32(h, режим);
            НастройкиОкно.ТемнаяНаследникиWin32(h, режим);
        }
        base.OnOpened(e);
    }
}
