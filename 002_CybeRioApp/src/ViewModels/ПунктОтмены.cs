/*
 * Relays the undo and redo state of the main model to a menu. Its properties read straight through
 * and raise nothing on their own. Обновить must be called after that state changes so bindings
 * re-read all seven values.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CybeRio.App.ViewModels;

/// <summary>Состояние отмены и повтора для меню, взятое из главной модели.</summary>
public sealed class ПунктОтмены : ObservableObject
{
    private readonly ГлавнаяМодель _главная;

    public ПунктОтмены(ГлавнаяМодель главная) => _главная = главная;

    public bool Можно => _главная.МожноОтменить;
    public string Подпись => _главная.ПодписьОтмены;
    public string Что => _главная.ЧтоОтменится;
    public bool МожноПовторить => _главная.МожноПовторить;
    public string ПодписьПовтора => _главная.ПодписьПовтора;
    public string ЧтоПовторится => _главная.ЧтоПовторится;
    public bool ЕстьЧто => _главная.ЕстьОтменаИлиПовтор;

    internal void Обновить()
    {
        OnPropertyChanged(nameof(Можно));
        OnPropertyChanged(nameof(Подпись));
        OnPropertyChanged(nameof(Что));
        OnPropertyChanged(nameof(МожноПовторить));
        OnPropertyChanged(nameof(ПодписьПовтора));
        OnPropertyChanged(nameof(ЧтоПовторится));
        OnPropertyChanged(nameof(ЕстьЧто));
    }
}

/// <summary>Вопрос перед отменой: что, где и сколько.</summary>
public sealed record ВопросОтмены(string Что, string Где, string Сколько);
