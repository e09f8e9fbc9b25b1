/*
 * Builds per-meter rows for entering readings, then wires each zone's input field to its date
 * picker and replacement checkbox. СтрокаИзСчётчика turns a meter and lookup dictionaries into a
 * row tuple. ПодключитьЗону takes a zone's slice of that row's history, pre-fills the field and
 * shows a live consumption hint. It returns the zone history, which the small static helpers below
 * read by zone index to compare new values with earlier ones on save. Throughout, a tuple whose
 * Дата equals default stands for "no reading found".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Media;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using РазрядыТабло = CybeRio.Data.Счётчики.РазрядыТабло;
using СтрокаСчётчика = (System.Guid Ид, string Название, int Знаков, string Мера, int Зон, System.Collections.Generic.List<(System.DateOnly Дата, decimal[] Числа, bool Замена)> История, int? Разрядов);
using ПолеЗоны = (System.Guid Ид, string Название, int Зона, int Зон, Avalonia.Controls.TextBox Поле, Avalonia.Controls.CheckBox Замена, System.Collections.Generic.List<(System.DateOnly Дата, decimal Значение, bool Замена)> История);

namespace CybeRio.App.Views;

public partial class РазделКвартиры
{
    /// <summary>Строка счётчика для ввода показаний: сокращение единицы измерения, история по зонам и разрядность табло, если она известна.</summary>
    private static СтрокаСчётчика СтрокаИзСчётчика(
        Счётчик с,
        Dictionary<Guid, string> меры,
        Dictionary<Guid, List<ПоказаниеСчётчика>> показания,
        Dictionary<Guid, int> разряды)
    {
        // A meter without a unit, or with a unit missing from the dictionary, gets an empty
        // measure, so hint texts append no unit.
        string мера = с.ЕдиницаИзмеренияИд is Guid ид && меры.TryGetValue(ид, out var сокращение) ? сокращение : string.Empty;
        // Each stored reading is expanded into one number per zone, sized by the meter's zone
        // count; a meter with no readings gets an empty list, never null.
        List<(DateOnly Дата, decimal[] Числа, bool Замена)> история = показания.TryGetValue(с.Ид, out var список)
            ? список.Select(x => (Дата: x.Дата, Числа: СлужбаСчётчиков.Числа(x, с.Зон), Замена: x.Замена)).ToList()
            : new List<(DateOnly Дата, decimal[] Числа, bool Замена)>();
        // Null means the display's digit count is unknown; rollover checks then infer it from the
        // previous value.
        int? разрядов = разряды.TryGetValue(с.Ид, out var р) ? р : null;
        return (с.Ид, с.Название, с.Знаков, мера, с.Зон, история, разрядов);
    }

    /// <summary>Подключает поле ввода одной зоны счётчика: подстановку прошлого показания (когда вводится один счётчик)
    /// и подсказку о расходе под полем.</summary>
    private static List<(DateOnly Дата, decimal Значение, bool Замена)> ПодключитьЗону(
        СтрокаСчётчика с, int з, CalendarDatePicker дата, Guid? одного,
        TextBox поле, CheckBox замена, TextBlock прошлое, TextBlock расход)
    {
        // Projects the history onto zone з, so з must be below the length of every Числа array.
        var история = с.История.Select(п => (Дата: п.Дата, Значение: п.Числа[з], Замена: п.Замена)).ToList();
        // Remembers the text last auto-filled, so a value typed by the user is never overwritten
        // by a later substitution.
        string подставлено = string.Empty;

        // прошлое показание на выбранную дату: для замены — записанная в этот день замена
        string ПрошлоеЗначение()
        {
            // With no date chosen, today is used.
            var день = DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today);
            var п = замена.IsChecked == true
                ? история.LastOrDefault(x => x.Дата == день && x.Замена)
                : история.LastOrDefault(x => x.Дата < день || x.Дата == день && !x.Замена);
            // LastOrDefault returns a default tuple when nothing matches, so a default date means
            // there is no earlier reading to show.
            return п.Дата != default ? ПодсказкаПоказания.Число(п.Значение, с.Знаков) : string.Empty;
        }

        void Подставить()
        {
            // Pre-filling happens only when a single meter is being entered.
            if (одного is null) return;
            var значение = ПрошлоеЗначение();
            // The field is replaced only if it still holds the previous substitution; initially
            // that is the empty string, so an empty field is filled too.
            if ((поле.Text ?? string.Empty) == подставлено)
                поле.Text = значение;
            подставлено = значение;
        }

        замена.IsCheckedChanged += (_, _) =>
        {
            if (одного is null) return;
            // Unlike Подставить, a blank or whitespace-only field is also refilled when the
            // replacement flag is toggled.
            if ((поле.Text ?? string.Empty) == подставлено || string.IsNullOrWhiteSpace(поле.Text))
            {
                подставлено = ПрошлоеЗначение();
                поле.Text = подставлено;
            }
        };
        // Subscribed before Обновить, so the hint is recomputed against the freshly substituted
        // text.
        дата.SelectedDateChanged += (_, _) => Подставить();

        // ввод до «сохранить»: прикинуть разность с прошлым показанием и предупредить о переходе табло через ноль
        void Обновить()
        {
            var день = DateOnly.FromDateTime(дата.SelectedDate ?? DateTime.Today);
            bool новый = замена.IsChecked == true;
            // When entering a replacement, an ordinary reading on the same day counts as the
            // previous one; otherwise only strictly earlier readings do.
            var после = история.LastOrDefault(п => п.Дата < день || (п.Дата == день && !п.Замена) & новый);
            var до = история.FirstOrDefault(п => п.Дата > день || п.Дата == день && п.Замена && !новый);
            // A record of the same kind on this day will be overwritten on save, which the hint
            // announces.
            var был = история.FirstOrDefault(п => п.Дата == день && п.Замена == новый);   // на эту дату уже записано своё, запись его поправит
            ПодсказкаПоказания.Отсчёт? прошл = после.Дата != default ? new ПодсказкаПоказания.Отсчёт(после.Значение, после.Дата) : null;
            // A later replacement is not used as an upper bound, since the count restarts there.
            ПодсказкаПоказания.Отсчёт? буд = до.Дата != default && !до.Замена ? new ПодсказкаПоказания.Отсчёт(до.Значение, до.Дата) : null;
            прошлое.Text = ПодсказкаПоказания.Прошлое(прошл, с.Знаков, с.Мера, false, true)
                + (был.Дата == default ? string.Empty : $" · на эту дату записано {ПодсказкаПоказания.Число(был.Значение, с.Знаков)} — поправится");
            bool введён = ПодсказкаПоказания.Разобрать(поле.Text, out var значение) && значение >= 0;
            // Rounds to the meter's decimal places; a negative count is treated as zero.
            if (введён) значение = Math.Round(значение, Math.Max(0, с.Знаков));
            // An entered value above the next reading is allowed if the display could have rolled
            // over from it to that reading, so the bound is dropped.
            if (введён && буд is { } б && значение > б.Значение && РазрядыТабло.ЧерезНоль(значение, б.Значение, с.Разрядов) is not null)
                буд = null;
            var ответ = ПодсказкаПоказания.Расход(поле.Text, прошл, буд, замена.IsChecked == true, с.Знаков, с.Мера, false);
            // показание меньше прошлого: возможно, табло перешло через ноль
            if (ответ is { Беда: true } && введён && !новый && прошл is { } пр && значение < пр.Значение
                && (буд is not { } сл || значение <= сл.Значение))
            {
                // Without a known digit count, it is inferred from the previous value.
                int разр = с.Разрядов ?? РазрядыТабло.Цифр(пр.Значение);
                if (РазрядыТабло.ЧерезНоль(пр.Значение, значение, разр) is { } прирост)
                {
                    string начало = с.Разрядов is null ? "табло перешло через ноль? " : "через ноль: ";
                    string текст = $"расход +{ПодсказкаПоказания.Число(прирост, с.Знаков)}{(с.Мера.Length > 0 ? " " + с.Мера : string.Empty)} с {пр.Дата:dd.MM}";
                    // The rollover message replaces the warning and is not marked as trouble; when
                    // digits were only guessed, it notes that saving will ask again.
                    ответ = new ПодсказкаПоказания.Итог(начало + текст + (с.Разрядов is null ? " — «Записать» переспросит" : string.Empty), false);
                }
            }
            расход.IsVisible = ответ is not null;
            расход.Text = ответ?.Текст ?? string.Empty;
            if (ответ is { Беда: true })
            {
                расход.Foreground = Brushes.Firebrick;
                расход.Opacity = 1;
                return;
            }
            // Clearing the local value restores the styled colour instead of leaving the red.
            расход.ClearValue(TextBlock.ForegroundProperty);
            расход.Opacity = .8;
        }

        поле.TextChanged += (_, _) => Обновить();
        дата.SelectedDateChanged += (_, _) => Обновить();
        замена.IsCheckedChanged += (_, _) => Обновить();
        return история;
    }

    /// <summary>Строка принадлежит счётчику с указанным идентификатором.</summary>
    private static bool СвояСтрока(СтрокаСчётчика х, Guid ид) => х.Ид == ид;

    /// <summary>Последнее показание зоны до указанного дня.</summary>
    private static (DateOnly Дата, decimal Значение, bool Замена) ПрежнееПоказание(ПолеЗоны п, DateOnly день) =>
        п.История.LastOrDefault(x => x.Дата < день);

    /// <summary>Введённое значение совпадает с прежним показанием (и это не замена счётчика).</summary>
    private static bool БезИзменений(ПолеЗоны п, DateOnly день, decimal[] значения)
    {
        var прежнее = ПрежнееПоказание(п, день);
        // A replacement, or a zone with no reading strictly before the day, is never treated as
        // unchanged.
        if (!(п.Замена.IsChecked ?? false) && прежнее.Дата != default)
            return прежнее.Значение == значения[п.Зона];
        return false;
    }

    /// <summary>Введённое значение меньше прежнего показания.</summary>
    private static bool МеньшеПрежнего(ПолеЗоны п, List<(DateOnly Дата, decimal Значение, bool Замена)> прежние, decimal[] значения) =>
        прежние[п.Зона].Дата != default && значения[п.Зона] < прежние[п.Зона].Значение;

    /// <summary>Число разрядов табло по прежнему показанию.</summary>
    private static int РазрядовПрежнего(ПолеЗоны п, List<(DateOnly Дата, decimal Значение, bool Замена)> прежние) =>
        РазрядыТабло.Цифр(прежние[п.Зона].Значение);

    /// <summary>Табло могло перейти через ноль от прежнего показания к введённому при этом числе разрядов.</summary>
    private static bool ПереходЧерезНоль(ПолеЗоны п, List<(DateOnly Дата, decimal Значение, bool Замена)> прежние, decimal[] значения, int разрядов) =>
        РазрядыТабло.ЧерезНоль(прежние[п.Зона].Значение, значения[п.Зона], разрядов) is not null;

    /// <summary>Прежнее и новое показание одной строкой: «прежнее → новое».</summary>
    private static string ПрежнееИНовое(ПолеЗоны п, List<(DateOnly Дата, decimal Значение, bool Замена)> прежние, decimal[] значения, int знаков) =>
        string.Concat(ПодсказкаПоказания.Число(прежние[п.Зона].Значение, знаков), " → ", ПодсказкаПоказания.Число(значения[п.Зона], знаков));
}
