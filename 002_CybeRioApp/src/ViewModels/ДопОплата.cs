using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace CybeRio.App.ViewModels;

/// <summary>Дополнительная оплата: ещё один счёт, откуда списывают, и сумма с него.</summary>
public sealed class ДопОплата : ObservableObject
{
    private readonly Action _изменилось;
    private int _номер;

    /// <summary>
    /// Only a change of the chosen account triggers the callback, and the handler is never
    /// detached.
    /// </summary>
    public ДопОплата(ВыборСчёта счёт, int номер, Action изменилось)
    {
        Счёт = счёт;
        _номер = номер;
        _изменилось = изменилось;
        // Другой счёт — пересчитать.
        счёт.PropertyChanged += (_, е) =>
        {
            if (е.PropertyName == nameof(ВыборСчёта.Счёт)) изменилось();
        };
    }

    /// <summary>Счёт, откуда списывают. Свой выбор у каждой оплаты.</summary>
    public ВыборСчёта Счёт { get; }

    /// <summary>Номер дополнительной оплаты.</summary>
    public int Номер
    {
        get => _номер;
        set
        {
            // Подпись is derived from Номер, so its change is announced only when Номер really
            // changed.
            if (SetProperty(ref _номер, value)) OnPropertyChanged(nameof(Подпись));
        }
    }

    /// <summary>Подпись поля: «Третий счёт», «Пятый счёт», «Десятый счёт».</summary>
    public string Подпись
    {
        get
        {
            var слово = Порядковый(Номер);
            // Порядковый never returns an empty word, so the first letter always exists: 3 gives
            // «Третий счёт» and 12 gives «12-й счёт».
            return char.ToUpperInvariant(слово[0]) + слово[1..] + " счёт";
        }
    }

    /// <summary>Порядковые числительные мужского рода — под слово «счёт».</summary>
    private static readonly string[] Порядковые =
        ["", "первый", "второй", "третий", "четвёртый", "пятый",
         "шестой", "седьмой", "восьмой", "девятый", "десятый"];

    /// <summary>Слово: «первый», «второй», «третий». После десятого — цифра.</summary>
    public static string Порядковый(int номер)
        => номер is > 0 and < 11 ? Порядковые[номер] : $"{номер}-й";

    private string _сумма = string.Empty;

    /// <summary>Сумма, как её ввели; изменение пересчитывает.</summary>
    public string Сумма
    {
        get => _сумма;
        // Setting the same text again does not trigger recalculation.
        set { if (SetProperty(ref _сумма, value)) _изменилось(); }
    }
}
