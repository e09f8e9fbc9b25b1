using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Строка на главной: счётчик, последнее его показание, его расход и то,
/// с чем стоит присмотреться. <see cref="Тревога"/> выделяет строку как тревожную.
/// <para>
/// У счётчика с зонами (день, ночь, пик) табло — стопка зон вместо одного окошка
/// (<see cref="Зоны"/>, <see cref="МногоЗон"/>). У простых счётчиков одно табло.
/// </para>
/// <para>
/// Второй строкой — номер, когда снято показание, и месяцы: двенадцать чисел,
/// по одному на месяц. <see cref="КистьВида"/> — цвет строки; по умолчанию
/// <see cref="Avalonia.Media.Brushes.Gray"/>.
/// </para>
/// </summary>
public sealed record СтрокаСчётчика(
    // Идентификатор счётчика.
    Guid Ид,
    string Название,
    Значок Значок,
    string Последнее,
    string Расход,
    string Внимание,
    bool Тревога,
    bool Архивный)
{
    /// <summary>Есть ли внимание — есть ли что выделить знаком.</summary>
    public bool ЕстьВнимание => Внимание.Length > 0;

    /// <summary>
    /// Значение последнего показания в десятичной форме.
    /// </summary>
    public decimal? Значение { get; init; }

    /// <summary>Знаков после запятой, с которыми выводится <see cref="Значение"/>.</summary>
    public int Знаков { get; init; } = 3;

    /// <summary>
    /// Номер счётчика для второй строки.
    /// </summary>
    public string Номер { get; init; } = string.Empty;

    /// <summary>Когда и чем снято последнее показание — вторая строка.</summary>
    public string КогдаИМера { get; init; } = string.Empty;

    /// <summary>
    /// Цвет, которым выведен этот счётчик. <see cref="Месяцы"/> —
    /// числа по месяцам, с января по декабрь.
    /// </summary>
    public IBrush КистьВида { get; init; } = Brushes.Gray;
    /// <summary>
    /// Defaults to an empty list rather than null, so ЕстьМесяцы can call Any directly. A row built
    /// without months, or one whose months are all zero or negative, reports no months. Twelve
    /// values are not enforced here, so code reading by month index must not assume the count.
    /// </summary>
    public IReadOnlyList<double> Месяцы { get; init; } = [];

    /// <summary>Есть ли у счётчика номер.</summary>
    public bool ЕстьНомер => Номер.Length > 0;

    /// <summary>
    /// Есть ли хоть один месяц с числом больше нуля. <see cref="ЕстьРасход"/> — есть ли
    /// что показать в <see cref="Расход"/>.
    /// </summary>
    public bool ЕстьМесяцы => Месяцы.Any(м => м > 0);
    /// <summary>
    /// Like ЕстьВнимание, this checks only the length. An empty string hides the consumption, but a
    /// string of spaces still counts as something to show.
    /// </summary>
    public bool ЕстьРасход => Расход.Length > 0;

    /// <summary>Зоны счётчика — по строке на зону. Пусто у счётчика без зон.</summary>
    public IReadOnlyList<ЗонаТабло> Зоны { get; init; } = [];

    /// <summary>Многозонный ли счётчик: зон больше одной.</summary>
    public bool МногоЗон => Зоны.Count > 1;

    /// <summary>Одно окошко вместо стопки зон.</summary>
    public bool ОдноТабло => !МногоЗон;
}

/// <summary>
/// Зона многозонного счётчика (день, ночь, пик) на табло: подпись, показание
/// и число знаков после запятой. Зоны счётчика — <see cref="СтрокаСчётчика.Зоны"/>.
/// </summary>
public sealed record ЗонаТабло(string Подпись, decimal? Значение, int Знаков);

/// <summary>
/// Строка истории показаний счётчика: дата, значение, расход и примечание.
/// </summary>
public sealed record СтрокаПоказания(Guid Ид, string Дата, string Значение, string Расход, string Примечание)
{
    /// <summary>Есть ли у показания примечание.</summary>
    public bool ЕстьПримечание => Примечание.Length > 0;
}

/// <summary>
/// Строка сверки за месяц: сумма по счётчику, сумма в квитанции, их разница и тариф.
/// <see cref="Расхождение"/> — суммы расходятся: выделяется цветом.
/// </summary>
public sealed record СтрокаСверки(
    string Месяц,
    string ПоСчётчику,
    string ВКвитанции,
    string Разница,
    bool Расхождение,
    string Тариф);
