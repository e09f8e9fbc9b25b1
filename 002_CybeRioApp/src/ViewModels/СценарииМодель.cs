/*
 * Backs the scenario screen. It holds a list of scenarios, the account, item and project lists,
 * and an editor for the open scenario (name, note, questions and lines), plus a preview and the
 * runs. Each operation opens its own database context from the session, hands it to a
 * СлужбаСценариев and disposes it when the method ends. Choosing a scenario calls Загрузить, which
 * fills the editor and records a fingerprint; ЕстьНесохранённое compares the current fingerprint
 * with it, and Перечитать uses that to choose between a full reload and a careful reread that
 * keeps the edits. The flags _подкрашиваем and _бережём make the Выбранный setter ignore changes
 * while the list is being rebuilt.
 */
using System.Collections.ObjectModel;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Повторения;
using CybeRio.Data.Сценарии;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.App.ViewModels;

// <summary>
// Вид Сценарии: список и правка — что спросить, какие строки записать и как
// нарисовать сумму. Функции — в <see cref="СлужбаСценариев"/>, здесь показ под строки.
// </summary>
public sealed class СценарииМодель : ObservableObject
{
    /// <summary>
    /// A new context is created from this session in each method and disposed at its end, so no
    /// entity outlives one call.
    /// </summary>
    private readonly СессияБазы _сессия;

    public ObservableCollection<СценарийПоказ> Список { get; } = [];
    public ObservableCollection<ПунктСправочника> Счета { get; } = [];
    public ObservableCollection<ПунктСправочника> Статьи { get; } = [];
    /// <summary>
    /// The first element is the "— без проекта —" placeholder with a null id, put there by
    /// НаполнитьСписки; the fallbacks Проекты[0] in this class rely on it being present.
    /// </summary>
    public ObservableCollection<ПунктСправочника> Проекты { get; } = [];
    public ObservableCollection<ВопросРед> Вопросы { get; } = [];
    public ObservableCollection<СтрокаРед> Строки { get; } = [];
    public ObservableCollection<ПредпросмотрПоказ> Предпросмотр { get; } = [];
    public ObservableCollection<ЗапускП> Запуски { get; } = [];

    public bool СписокПуст => Список.Count == 0;

    private СценарийПоказ? _выбранный;
    public СценарийПоказ? Выбранный
    {
        get => _выбранный;
        set
        {
            // Пока список пересобирается под подкраску или бережно перечитывается,
            // выбор не трогаем, иначе Загрузить забрало бы открытую правку.
            if (_подкрашиваем || _бережём)
            {
                return;
            }

            // The editor is reloaded only when SetProperty reports a real change; Загрузить clears
            // the questions and lines, so any edits in the editor are replaced by the stored
            // scenario.
            if (SetProperty(ref _выбранный, value))
            {
                OnPropertyChanged(nameof(ЕстьВыбор));
                Загрузить(value?.Ид);
            }
        }
    }

    public bool ЕстьВыбор => _выбранный is not null;
    public Guid? РедактируемыйИд => _редактируемый;

    private string _название = string.Empty;
    public string Название { get => _название; set => SetProperty(ref _название, value); }

    private string _примечание = string.Empty;
    public string Примечание { get => _примечание; set => SetProperty(ref _примечание, value); }

    private string _беда = string.Empty;
    public string Беда { get => _беда; private set { SetProperty(ref _беда, value); OnPropertyChanged(nameof(ЕстьБеда)); } }
    public bool ЕстьБеда => _беда.Length > 0;
    /// <summary>
    /// The collections do not raise these flags by themselves, so each method that refills Запуски
    /// or Предпросмотр raises ЕстьЗапуски or ЕстьПредпросмотр by hand.
    /// </summary>
    public bool ЕстьЗапуски => Запуски.Count > 0;
    public bool ЕстьПредпросмотр => Предпросмотр.Count > 0;

    /// <summary>
    /// Id of the scenario in the editor, or null when none is open; Сохранить, Удалить and
    /// Повторять act on it.
    /// </summary>
    private Guid? _редактируемый;
    /// <summary>
    /// Taken at the very end of a successful Загрузить. It is null while loading, when the scenario
    /// was not found and right after a save, and in all those cases ЕстьНесохранённое is false.
    /// </summary>
    private string? _отпечатокЗагрузки;

    /// <summary>Есть несохранённые правки: открыт сценарий, и что-то в нём изменилось.</summary>
    public bool ЕстьНесохранённое =>
        _редактируемый is not null && _отпечатокЗагрузки is not null && Отпечаток() != _отпечатокЗагрузки;

    // Состав редактора целиком: по нему видно несохранённые правки.
    private string Отпечаток()
    {
        // Fields are joined with the ASCII unit separator, each question and each line starts with
        // the record separator, and the group separator divides questions from lines. A null id
        // therefore adds nothing but keeps its place. Order is part of the fingerprint, so moving
        // a line up counts as a change.
        StringBuilder о = new();
        о.Append(Название).Append('\u001f').Append(Примечание);
        foreach (ВопросРед вопрос in Вопросы)
        {
            о.Append('\u001e').Append(вопрос.Ключ).Append('\u001f').Append(вопрос.Подпись).Append('\u001f').Append(вопрос.Умолчание);
        }

        о.Append('\u001d');
        foreach (СтрокаРед строка in Строки)
        {
            о.Append('\u001e').Append((int)строка.Вид.Вид).Append('\u001f').Append(строка.Счёт?.Ид)
             .Append('\u001f').Append(строка.Куда?.Ид).Append('\u001f').Append(строка.Статья?.Ид)
             .Append('\u001f').Append(строка.Проект?.Ид).Append('\u001f').Append(строка.Формула)
             .Append('\u001f').Append(строка.Примечание);
        }

        return о.ToString();
    }

    /// <summary>
    /// The constructor reads the lists straight away; with no earlier selection the first scenario
    /// in the list is selected and loaded.
    /// </summary>
    public СценарииМодель(СессияБазы сессия)
    {
        _сессия = сессия;
        Перечитать();
    }

    /// <summary>
    /// Перечитать список и встать на указанный сценарий (или на прежний выбор).
    /// Если в открытом сценарии есть несохранённые правки, а встать нужно на него
    /// же или ни на какой, правка остаётся на экране и перечитываются только списки.
    /// </summary>
    public void Перечитать(Guid? встатьНа = null)
    {
        // The careful path applies only when the edits would stay on screen anyway.
        // Перечитать(anotherId), as Новый does, goes the full way and replaces the unsaved edits.
        if (ЕстьНесохранённое && (встатьНа is null || встатьНа == _редактируемый))
        {
            ПеречитатьБережно();
            return;
        }

        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        СлужбаСценариев служба = new(база);
        // The explicit target wins; otherwise the previously selected id is looked for in the
        // fresh list.
        Guid? выбрать = встатьНа ?? _выбранный?.Ид;
        НаполнитьСписки(база, служба);
        // An id that is no longer in the list gives null and empties the editor; for example,
        // after Удалить the deleted id is not found. Only when no id is known is the first
        // scenario taken.
        СценарийПоказ? описание = выбрать is { } ид ? Список.FirstOrDefault(с => с.Ид == ид) : Список.FirstOrDefault();
        // Записи-показы сравниваются по значению: тот же сценарий без подкраски равен прежнему,
        // SetProperty вернёт ложь, и сеттер не загрузит его заново (а после проведения нужны свежие запуски).
        bool тотЖе = описание is not null && описание == _выбранный;
        Выбранный = описание;
        // With null the setter may see no change (it was already null), and with the same record
        // it returns false, so both cases call Загрузить directly.
        if (Выбранный is null || тотЖе)
        {
            Загрузить(Выбранный?.Ид);
        }
    }

    /// <summary>
    /// Перечитать списки, не трогая правку: строки редактора заново связываются
    /// с пунктами свежих справочников по их идентификаторам.
    /// </summary>
    private void ПеречитатьБережно()
    {
        // Precondition: this is reached only when ЕстьНесохранённое is true, which requires
        // _редактируемый to be set.
        Guid открытый = _редактируемый!.Value;
        // The ids are captured before the lists are refilled, because the old items are thrown
        // away and each line must be rebound to the new items by id.
        List<(СтрокаРед Место, Guid? Счёт, Guid? Куда, Guid? Статья, Guid? Проект)> состояния =
            [.. Строки.Select(с => (с, с.Счёт?.Ид, с.Куда?.Ид, с.Статья?.Ид, с.Проект?.Ид))];
        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        СлужбаСценариев служба = new(база);
        // While the lists are cleared and refilled, bindings may push a new Выбранный; the flag
        // makes the setter drop it so the open edit is not reloaded.
        _бережём = true;
        try
        {
            НаполнитьСписки(база, служба);
            foreach ((СтрокаРед Место, Guid? Счёт, Guid? Куда, Guid? Статья, Guid? Проект) состояние in состояния)
            {
                СтрокаРед с = состояние.Место;
                // An account or item that has since been archived or removed is no longer in the
                // list and becomes null; a missing project falls back to the placeholder.
                с.Счёт = состояние.Счёт is { } сч ? Счета.FirstOrDefault(x => x.Ид == сч) : null;
                с.Куда = состояние.Куда is { } ку ? Счета.FirstOrDefault(x => x.Ид == ку) : null;
                с.Статья = состояние.Статья is { } ст ? Статьи.FirstOrDefault(x => x.Ид == ст) : null;
                с.Проект = Проекты.FirstOrDefault(x => x.Ид == состояние.Проект) ?? Проекты[0];
            }
        }
        finally
        {
            _бережём = false;
        }

        // The backing field is set directly to avoid Загрузить, and the notifications are raised
        // by hand. If the open scenario is gone from the list, the selection becomes null while
        // the edit stays.
        _выбранный = Список.FirstOrDefault(с => с.Ид == открытый);
        OnPropertyChanged(nameof(Выбранный));
        OnPropertyChanged(nameof(ЕстьВыбор));

        // Предпросмотр и запуски — по записанному сценарию.
        Сценарий? прочитанный = служба.Прочитать(открытый);
        if (прочитанный is not null)
        {
            ПоказатьПредпросмотр(служба, прочитанный);
        }

        Запуски.Clear();
        foreach (ЗапускП з in служба.Запуски(открытый))
        {
            Запуски.Add(з);
        }

        OnPropertyChanged(nameof(ЕстьЗапуски));
    }

    /// <summary>
    /// The colour maps are refreshed first, because Цвет uses them for the list fills here and
    /// later for the editor lines. With highlighting off both maps are null.
    /// </summary>
    private void НаполнитьСписки(КонтекстБазы база, СлужбаСценариев служба)
    {
        Список.Clear();
        bool подкраска = Настройки.ПодкраскаСтрок.Включена(база);
        _цветаСтатей = подкраска ? Настройки.ПодкраскаСтрок.ЦветаСтатей(база.Статьи.AsNoTracking().ToList()) : null;
        _цветаСчетов = подкраска ? Настройки.ПодкраскаСтрок.ЦветаСчетов(база.Счета.AsNoTracking().ToList()) : null;
        foreach (Сценарий с in служба.Список(false))
        {
            // A list item is filled with the colour of its first line by Порядок; a scenario
            // without lines gets no fill.
            СтрокаСценария? первая = с.Строки.OrderBy(x => x.Порядок).FirstOrDefault();
            Список.Add(
                new СценарийПоказ(
                    с.Ид,
                    с.Название,
                    Пояснение(с),
                    с.Избранное,
                    первая is null ? null : Цвет(первая.СтатьяИд, первая.СчётИд, 64)));
        }

        OnPropertyChanged(nameof(СписокПуст));

        Счета.Clear();
        // Only leaf accounts that are not archived are offered, ordered by Путь.
        foreach (Счёт способ in база.Счета.AsNoTracking()
                                       .Where(с => !с.ЭтоГруппа && !с.Архивный)
                                       .OrderBy(с => с.Путь)
                                       .ToList())
        {
            Счета.Add(new ПунктСправочника(способ.Ид, способ.Название, null, 0));
        }

        Статьи.Clear();
        // Items are ordered by type and then by path; income items get a " · доход" suffix so they
        // can be told apart from expenses.
        foreach (Статья статья in база.Статьи.AsNoTracking().Where(с => !с.Архивная).OrderBy(с => с.Тип).ThenBy(с => с.Путь).ToList())
        {
            Статьи.Add(new ПунктСправочника(статья.Ид, статья.Название + (статья.Тип == ТипСтатьи.Доход ? " · доход" : string.Empty), null, 0));
        }

        Проекты.Clear();
        Проекты.Add(new ПунктСправочника(null, "— без проекта —", null, 0));
        foreach (Проект проект in база.Проекты.AsNoTracking().Where(п => п.Открыт).OrderBy(п => п.Путь).ToList())
        {
            Проекты.Add(new ПунктСправочника(проект.Ид, проект.Название, null, 0));
        }
    }

    /// <summary>
    /// For example, 3 lines and 2 questions give "3 строки · 2 вопроса"; with no questions only the
    /// part about lines is shown.
    /// </summary>
    private static string Пояснение(Сценарий с) =>
        Строк(с.Строки.Count) + (с.Вопросы.Count > 0 ? " · " + Вопросов(с.Вопросы.Count) : string.Empty);

    private void Загрузить(Guid? ид)
    {
        // Everything is cleared before reading, so a missing or null id leaves an empty editor.
        Беда = string.Empty;
        Вопросы.Clear();
        Строки.Clear();
        Предпросмотр.Clear();
        Запуски.Clear();
        _редактируемый = ид;
        // The fingerprint stays null while the collections are filled, and is set only after they
        // are complete.
        _отпечатокЗагрузки = null;
        if (ид is null)
        {
            Название = string.Empty;
            Примечание = string.Empty;
            OnPropertyChanged(nameof(ЕстьЗапуски));
            OnPropertyChanged(nameof(ЕстьПредпросмотр));
            return;
        }

        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        СлужбаСценариев служба = new(база);
        Сценарий? с = служба.Прочитать(ид.Value);
        if (с is null)
        {
            return;
        }

        Название = с.Название;
        Примечание = с.Примечание ?? string.Empty;
        foreach (ВопросСценария вопрос in с.Вопросы.OrderBy(x => x.Порядок))
        {
            Вопросы.Add(new ВопросРед(вопрос.Ключ, вопрос.Подпись, вопрос.Умолчание));
        }

        foreach (СтрокаСценария стр in с.Строки.OrderBy(x => x.Порядок))
        {
            // A stored kind must be one of the three in Виды, otherwise First throws.
            Строки.Add(new СтрокаРед(Виды.First(в => в.Вид == стр.Вид))
            {
                Раскраска = РаскраскаСтроки,
                Счёт = Счета.FirstOrDefault(x => x.Ид == стр.СчётИд),
                Куда = Счета.FirstOrDefault(x => x.Ид == стр.СчётКудаИд),
                Статья = Статьи.FirstOrDefault(x => x.Ид == стр.СтатьяИд),
                Проект = Проекты.FirstOrDefault(x => x.Ид == стр.ПроектИд) ?? Проекты[0],
                Формула = стр.СуммаФормула,
                Примечание = стр.Примечание ?? string.Empty
            });
        }

        ПоказатьПредпросмотр(служба, с);
        foreach (ЗапускП з in служба.Запуски(ид.Value))
        {
            Запуски.Add(з);
        }

        OnPropertyChanged(nameof(ЕстьЗапуски));
        _отпечатокЗагрузки = Отпечаток();
    }

    // Показ того, что ляжет в журнал по умолчанию.
    private void ПоказатьПредпросмотр(СлужбаСценариев служба, Сценарий с)
    {
        // A scenario without lines gets an empty preview; otherwise the service computes default
        // answers and the preview rows from them.
        Предпросмотр.Clear();
        if (с.Строки.Count > 0)
        {
            Dictionary<string, decimal> умолчания = служба.Умолчания(с);
            foreach (СтрокаПредпросмотра п in служба.Предпросмотр(с, умолчания))
            {
                Предпросмотр.Add(Показ(п));
            }
        }

        OnPropertyChanged(nameof(ЕстьПредпросмотр));
    }

    /// <summary>Строка предпросмотра на экран — общая правке и просмотру предложенного.</summary>
    public static ПредпросмотрПоказ Показ(СтрокаПредпросмотра п) => new(
        п.Вид == ВидОперации.Доход ? "Доход" : п.Вид == ВидОперации.Перевод ? "Перевод" : "Расход",
        п.Вид == ВидОперации.Перевод ? п.Счёт + " → " + п.Куда : п.Статья + (п.Проект is null ? string.Empty : " · " + п.Проект) + " · " + п.Счёт,
        п.Ладно ? Деньги.Показать(п.Сумма, п.Знаков) + " " + п.Единица : "—",
        п.Примечание,
        п.Беда);

    public void Новый()
    {
        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        // On failure nothing changes; on success the list jumps to the new scenario through a full
        // reload.
        ИтогЗаписи итог = new СлужбаСценариев(база).Создать("Новый сценарий");
        if (итог.Удалось)
        {
            Перечитать(итог.Запись);
        }
    }

    public void Удалить()
    {
        if (_редактируемый is not { } ид)
        {
            return;
        }

        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        new СлужбаСценариев(база).Удалить(ид);
        // Cleared first so ЕстьНесохранённое is false and Перечитать does a full reload instead of
        // keeping the deleted scenario's edit.
        _редактируемый = null;
        Перечитать();
    }

    /// <summary>
    /// Keys are numbered from the current count; with 2 questions the new key is "вопрос3", with a
    /// default answer of "0".
    /// </summary>
    public void ДобавитьВопрос() => Вопросы.Add(new ВопросРед($"вопрос{Вопросы.Count + 1}", "Сколько?", "0"));
    public void УбратьВопрос(ВопросРед в) => Вопросы.Remove(в);

    /// <summary>
    /// Включили или выключили подкраску в настройках: заливки строк перечитать.
    /// Элементы списка — записи, поэтому заменяются копиями через <c>with</c>
    /// с новой заливкой; строки редактора обновляют заливку сами.
    /// </summary>
    public void ОбновитьПодкраску()
    {
        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        // Same colour refresh as in НаполнитьСписки, so list and editor fills follow the new
        // setting.
        bool подкраска = Настройки.ПодкраскаСтрок.Включена(база);
        _цветаСтатей = подкраска ? Настройки.ПодкраскаСтрок.ЦветаСтатей(база.Статьи.AsNoTracking().ToList()) : null;
        _цветаСчетов = подкраска ? Настройки.ПодкраскаСтрок.ЦветаСчетов(база.Счета.AsNoTracking().ToList()) : null;
        foreach (СтрокаРед строка in Строки)
        {
            строка.ОбновитьЗаливку();
        }

        // The first line of each scenario is read from the database; an id missing from this map
        // gets null and no fill.
        Dictionary<Guid, СтрокаСценария?> первые = new СлужбаСценариев(база).Список(false)
            .ToDictionary(с => с.Ид, с => с.Строки.OrderBy(x => x.Порядок).FirstOrDefault());
        Guid? выбранныйИд = _выбранный?.Ид;
        // Replacing items raises Replace notifications that bindings may answer by pushing
        // Выбранный; the flag makes the setter ignore them.
        _подкрашиваем = true;
        try
        {
            for (int i = 0; i < Список.Count; i++)
            {
                СтрокаСценария? первая = первые.GetValueOrDefault(Список[i].Ид);
                Список[i] = Список[i] with
                {
                    ЗаливкаСтроки = первая is null ? null : Цвет(первая.СтатьяИд, первая.СчётИд, 64),
                };
            }
        }
        finally
        {
            _подкрашиваем = false;
        }

        // The replaced items are new record copies, so the selection is found again by id and set
        // without reloading the editor.
        _выбранный = Список.FirstOrDefault(с => с.Ид == выбранныйИд);
        OnPropertyChanged(nameof(Выбранный));
    }

    /// <summary>
    /// The item's colour is preferred and the account's colour is the fallback; both lookups give
    /// null when highlighting is off or the id has no colour.
    /// </summary>
    private Avalonia.Media.IBrush? Цвет(Guid? статья, Guid? счёт, byte прозрачность) => Подкраска.Кисть(
        (статья is { } с && _цветаСтатей is not null ? _цветаСтатей.GetValueOrDefault(с) : null) ??
        (счёт is { } сч && _цветаСчетов is not null ? _цветаСчетов.GetValueOrDefault(сч) : null), прозрачность);

    private Dictionary<Guid, string>? _цветаСтатей;
    private Dictionary<Guid, string>? _цветаСчетов;
    private bool _подкрашиваем;
    private bool _бережём;

    /// <summary>
    /// Handed to each editor line so it can work out its own fill from its current item and
    /// account.
    /// </summary>
    private Avalonia.Media.IBrush? РаскраскаСтроки(СтрокаРед с) => Цвет(с.Статья?.Ид, с.Счёт?.Ид, 64);

    /// <summary>
    /// A new line is an expense (Виды[0]) on the first account with no project, and its formula is
    /// the first question's key, or empty when there are no questions.
    /// </summary>
    public void ДобавитьСтроку() => Строки.Add(new СтрокаРед(Виды[0])
    {
        Раскраска = РаскраскаСтроки,
        Счёт = Счета.FirstOrDefault(),
        Проект = Проекты.FirstOrDefault(),
        Формула = Вопросы.FirstOrDefault()?.Ключ ?? string.Empty,
    });

    public void УбратьСтроку(СтрокаРед с) => Строки.Remove(с);

    /// <summary>
    /// The first line cannot go higher; a line not in the collection has index -1 and is ignored.
    /// </summary>
    public void СтрокуВыше(СтрокаРед с)
    {
        int место = Строки.IndexOf(с);
        if (место > 0)
        {
            Строки.Move(место, место - 1);
        }
    }

    public void СтрокуНиже(СтрокаРед с)
    {
        int место = Строки.IndexOf(с);
        // The last line cannot go lower, and a missing line is ignored.
        if (место >= 0 && место < Строки.Count - 1)
        {
            Строки.Move(место, место + 1);
        }
    }

    /// <summary>Сохранить; ложь — записать не вышло, правка осталась на экране. После записи сценарий перечитывается заново.</summary>
    public bool Сохранить()
    {
        if (_редактируемый is not { } ид)
        {
            return false;
        }

        Беда = string.Empty;
        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        ИтогЗаписи итог = new СлужбаСценариев(база).Сохранить(
            ид,
            Название,
            Примечание,
            Вопросы.Select(в => new ВопросП(null, в.Ключ, в.Подпись, в.Умолчание)).ToList(),
            Строки.Select(с => new СтрокаП(null, с.Вид.Вид, с.Счёт?.Ид ?? Guid.Empty, с.Куда?.Ид, с.Статья?.Ид, с.Проект?.Ид, с.Формула, с.Примечание)).ToList());
        if (!итог.Удалось)
        {
            // The objections' texts are joined with spaces into Беда, and the edit stays unsaved
            // on screen.
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
            return false;
        }

        // Правила на этом сценарии: непроведённые записи с сегодня заводятся заново — с новыми суммами.
        foreach (Guid правилоИд in база.Повторения.Where(п => п.СценарийИд == ид).Select(п => п.Ид).ToList())
        {
            new СлужбаПовторений(база).Перестроить(правилоИд, DateOnly.FromDateTime(DateTime.Today));
        }

        _отпечатокЗагрузки = null; // записанное уже не считается несохранённым, Перечитать загрузит его заново
        Перечитать(ид);
        return true;
    }

    public void ОтменитьЗапуск(ЗапускП з)
    {
        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        ИтогЗаписи итог = new СлужбаСценариев(база).ОтменитьЗапуск(з.Ид);
        if (!итог.Удалось)
        {
            Беда = string.Join(" ", итог.Возражения.Select(в => в.Текст));
        }

        // The editor is reloaded from the database whatever the result, so runs and preview
        // reflect the cancellation.
        Загрузить(_редактируемый);
        ПослеПроведения?.Invoke();
    }

    /// <summary>Вызывается после отмены запуска, чтобы остальные виды перечитали данные.</summary>
    public Action? ПослеПроведения { get; set; }

    /// <summary>Повтор сценария по расписанию: получает идентификатор открытого сценария.</summary>
    public Action<Guid>? ПовторятьПоРасписанию { get; set; }

    /// <summary>Поставить открытый в редакторе сценарий на повтор по расписанию.</summary>
    public void Повторять()
    {
        if (_редактируемый is { } ид)
        {
            ПовторятьПоРасписанию?.Invoke(ид);
        }
    }

    /// <summary>
    /// The order matters: Виды[0], the expense kind, is the default for new lines.
    /// </summary>
    public static IReadOnlyList<ПунктВидаСтроки> Виды { get; } =
    [
        new(ВидОперации.Расход, "Расход"), new(ВидОперации.Доход, "Доход"), new(ВидОперации.Перевод, "Перевод"),
    ];

    public ПроведениеСценария? НачатьПроведение(Guid? сценарийИд = null)
    {
        // An explicit id wins over the open one. The saved scenario is read, not the editor's
        // unsaved state, and the session, not the disposed context, is passed on.
        Guid? ид = сценарийИд ?? _редактируемый;
        if (ид is null)
        {
            return null;
        }

        using КонтекстБазы база = _сессия.СоздатьКонтекст();
        Сценарий? с = new СлужбаСценариев(база).Прочитать(ид.Value);
        return с is null ? null : new ПроведениеСценария(_сессия, с);
    }

    // Падежи после числа.
    private static string Строк(int n) => n switch { 1 => "1 строка", 2 or 3 or 4 => $"{n} строки", _ => $"{n} строк" };
    /// <summary>
    /// Same three noun forms as Строк: 1 → "1 вопрос", 3 → "3 вопроса", 5 → "5 вопросов".
    /// </summary>
    private static string Вопросов(int n) => n switch { 1 => "1 вопрос", 2 or 3 or 4 => $"{n} вопроса", _ => $"{n} вопросов" };
}
