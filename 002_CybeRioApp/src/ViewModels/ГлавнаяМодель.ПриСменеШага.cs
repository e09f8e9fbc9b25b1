/*
 * Navigation between sections and reports, relaying of changes from nested models, and static
 * helpers for formatting and threading for ГлавнаяМодель. Navigation methods set Открыт and, for
 * reports, either a report number or one of the ЭтоОтчёт… flags. Two PropertyChanged handlers
 * raise notifications for dependent captions when the step changes, and copy the report's period
 * and unit choice into the other report models. Static helpers move work onto the Avalonia UI
 * thread, turn image bytes into brushes, and build sorted summaries and captions with counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Главная модель файла.</summary>
public sealed partial class ГлавнаяМодель : ObservableObject
{
    private void ПриСменеШага(object? отправитель, System.ComponentModel.PropertyChangedEventArgs е)
    {
        // The property name is compared as a literal string, so renaming Шаг silently stops both
        // caption notifications.
        if (е.PropertyName == "Шаг")
        {
            OnPropertyChanged("ИмяОтчёта");
            OnPropertyChanged("ПодписьРаздела");
        }
    }

    private void ПоказатьСтатьюЗаСрок(Guid статья, DateOnly с, DateOnly по)
        => ПоказатьВРеестре(статья, default, new Отрезок(с, по, ВидОтрезка.Свой));

    private void ПерейтиВРаздел(Раздел раздел)
    {
        Открыт = раздел;
    }

    private void ПерейтиКОтчёту(int номер)
    {
        // Outside the all-reports mode, the ВкладкаВкладов report is shown through the Счета
        // section, provided that section exists, so _отчёт is left unchanged.
        if (номер == ВкладкаВкладов && !ВсеОтчёты && РазделЕсть(Раздел.Счета))
        {
            Открыт = Раздел.Счета;
            return;
        }

        Открыт = Раздел.Отчёты;
        _отчёт = номер;
        ОповеститьОтчёты();
    }

    private void ПерейтиКОстаткам()
    {
        Открыт = Раздел.Отчёты;
        ЭтоОтчётОстатков = true;
    }

    private void ПерейтиКПрочности()
    {
        Открыт = Раздел.Отчёты;
        ЭтоОтчётПрочности = true;
    }

    /// <summary>
    /// Gives 0 when Спутник is null instead of throwing.
    /// </summary>
    private int ЧислоЖдущих() => Спутник?.Очередь.Ждущие().Count ?? 0;

    private void ПерейтиКРитму()
    {
        Открыт = Раздел.Отчёты;
        ЭтоОтчётРитма = true;
    }

    private void ПерейтиКВходящему() => Открыт = Раздел.Дело;

    private void ПеречитатьПослеОпераций()
    {
        ПеречитатьЕслиВидна();
        Справочник.Перечитать();
    }

    private void ПриСменеОтчёта(object? отправитель, System.ComponentModel.PropertyChangedEventArgs е)
    {
        if (е.PropertyName == "Отрезок")
        {
            // Each listed model gets the same period, so the reports stay aligned. Поток and Рядом
            // receive only the unit, not the period.
            Прогноз.Отрезок = Отчёт.Отрезок;
            Остатки.Отрезок = Отчёт.Отрезок;
            Инфляция.Отрезок = Отчёт.Отрезок;
            Ритм.Отрезок = Отчёт.Отрезок;
            ДвижениеСчетов.Отрезок = Отчёт.Отрезок;
            Покупки.Отрезок = Отчёт.Отрезок;
        }
        else if (е.PropertyName == "ВЧём")
        {
            // A null ВЧём passes a null id to each ВыбратьЕдиницуПоИд.
            Прогноз.ВыбратьЕдиницуПоИд(Отчёт.ВЧём?.Ид);
            Остатки.ВыбратьЕдиницуПоИд(Отчёт.ВЧём?.Ид);
            Ритм.ВыбратьЕдиницуПоИд(Отчёт.ВЧём?.Ид);
            Поток.ВыбратьЕдиницуПоИд(Отчёт.ВЧём?.Ид);
            Рядом.ВыбратьЕдиницуПоИд(Отчёт.ВЧём?.Ид);
        }
    }

    private void ПеречитатьДляДела()
    {
        ПеречитатьЕслиВидна();
        Справочник.Перечитать();
    }

    internal static IBrush? КистьИзБайтов(byte[] байты)
    {
        if (байты is null)
            return null;

        try
        {
            using var поток = new MemoryStream(байты);
            // The image is decoded at a width of 96 pixels and fills the brush area while keeping
            // its aspect ratio. Any decoding failure yields null, as null input does.
            return new ImageBrush(Bitmap.DecodeToWidth(поток, 96, BitmapInterpolationMode.HighQuality)) { Stretch = Stretch.UniformToFill };
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Can be raised off the UI thread, so the refresh is posted to it.
    /// </summary>
    private void ПриСчитывании()
        => Dispatcher.UIThread.Post(() => ОбновитьВходящие(true));

    /// <summary>
    /// For example, a deadline titled "ТО" with Машина "A" gives «ТО · A»; without Машина it gives
    /// «ТО».
    /// </summary>
    internal static string ПодписьСрока(CybeRio.Data.ПоложениеСрока с)
        => с.Машина is { } м ? $"«{с.Срок.Название} · {м}»" : $"«{с.Срок.Название}»";

    internal static void ВыполнитьВОкне(Action дело)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            дело();
            return;
        }

        // When called off the UI thread, дело runs later and the caller does not wait for it.
        Dispatcher.UIThread.Post(дело);
    }

    /// <summary>
    /// Groups by the second Guid of each pair and counts the group. The null group comes first, and
    /// the rest are sorted by display name, ignoring case.
    /// </summary>
    internal static List<(object, string, int)> СводкаПоПарам(IEnumerable<(Guid, Guid?)> пары, Func<Guid?, string> имя)
        => пары
            .GroupBy(п => п.Item2)
            .Select(г => ((object)г.Key, имя(г.Key), г.Count()))
            .OrderBy(х => х.Item1 is null ? 0 : 1)
            .ThenBy(х => х.Item2, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    internal static List<(object, string, int)> СводкаПоПримечаниям(IEnumerable<string> тексты)
        => тексты
            .GroupBy(КлючПримечания, StringComparer.Ordinal)
            .Select(г => ((object)г.Key, г.Key ?? "— без примечания —", г.Count()))
            .OrderBy(х => х.Item1 is null ? 0 : 1)
            .ThenBy(х => х.Item2, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    internal static string ЧислоСловом(int n, string одна, string две, string пять)
    {
        var число = n.ToString();
        // For example, 21 takes одна, but 11 does not because its last two digits are 11.
        if (n % 10 == 1 && n % 100 != 11)
            return $"{число} {одна}";

        // The middle form applies to last digits 2–4, unless the last two digits lie between the
        // bounds СекундПлашки and ВкладкаТегов.
        if (n % 10 is >= 2 and <= 4 && n % 100 is < СекундПлашки or > ВкладкаТегов)
            return $"{число} {две}";

        return $"{число} {пять}";
    }

    /// <summary>Пара дошедшего движения — ушло сколько и пришло сколько. Когда дошло только одно —
    /// числом, как и было.</summary>
    internal static string УшлоИПришло(long ушло, long пришло, Func<long, string> показ)
        => ушло > 0 && пришло > 0 ? $"ушло {показ(ушло)}, пришло {показ(пришло)}" : показ(ушло > 0 ? ушло : пришло);

    /// <summary>Первая буква прописью да остаток строчными.</summary>
    internal static string СПрописной(string т)
        => т.Length == 0 ? т : char.ToUpper(т[0]) + т[1..].ToLowerInvariant();

    private sealed record ДанныеПоиска(long Версия, List<(Guid Ид, string Примечание, Guid? МагазинИд, Guid? ПроектИд)> Записи, List<(Guid ОперацияИд, Guid СтатьяИд, Guid? ПроектИд, string Примечание, long Сумма)> Строки, List<(Guid ОперацияИд, Guid СчётИд, long Сумма)> Движения, int[] Знаков);
}
