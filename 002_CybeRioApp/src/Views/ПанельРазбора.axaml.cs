using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CybeRio.App.ViewModels;
using CybeRio.Core;

namespace CybeRio.App.Views;

/// <summary>Разбор статьи, места или участника (<see cref="РазборСтатьиПоказ"/>) — один на «Статьи», «Справочники» и «Что дальше».</summary>
public partial class ПанельРазбора : UserControl
{
    public ПанельРазбора() => AvaloniaXamlLoader.Load(this);

    private РазборСтатьиПоказ? Разбор => DataContext as РазборСтатьиПоказ;

    private void ВРеестр(object? отправитель, RoutedEventArgs аргументы) => Разбор?.ПоказатьВРеестре();

    private void ВОтчёт(object? отправитель, RoutedEventArgs аргументы) => Разбор?.ПоказатьВОтчёте();

    private void Провалиться(object? отправитель, RoutedEventArgs аргументы)
    {
        if (отправитель is Control { Tag: ДоляПоказ доля }) Разбор?.Провалиться(доля);
    }

    /// <summary>Карточка записи по этой статье, как у ленты: записанная встаёт выбранной в ленте.</summary>
    private async void Записать(object? отправитель, RoutedEventArgs аргументы)
    {
        if (Разбор is not { } р || TopLevel.GetTopLevel(this)?.DataContext is not ГлавнаяМодель модель) return;
        var ввод = await БыстраяЗапись.Открыть(this, р.Тип == ТипСтатьи.Доход ? ВидОперации.Доход : ВидОперации.Расход, null, р.СтатьяИд);
        if (ввод?.Записана is Guid записана) модель.ПеречитатьИВыбрать(записана);
        else модель.ПеречитатьЕслиВидна();
    }
}
