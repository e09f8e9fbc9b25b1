using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.ИмпортВыписок;
using CybeRio.Data.Отмена;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Окно сверки с выпиской банка: кучки несходившегося, сводка
/// сумма за суммой, где разошлось, и записанная сверка, когда всё сошлось.
/// Каждая кучка решается здесь, без перехода в ленту: у строки есть
/// кнопка-действие и кнопка «В ленте», которая
/// открывает запись для правки.
/// </summary>
public sealed class СверкаПоВыпискеМодель : ObservableObject
{
    private readonly КонтекстБазы _база;
    private readonly РазобраннаяВыписка _выписка;
    /// <summary>
    /// These are (bank line fingerprint, record id) pairs the user said are not one operation. They
    /// live only while this window is open and are passed to every rebuild. Adding the same pair
    /// twice changes nothing.
    /// </summary>
    private readonly HashSet<(string, Guid)> _разведённые = [];
    private КартинаСверкиВыписки _картина = null!;
    private bool _толькоПослеСверки;
    private string? _беда;

    public СверкаПоВыпискеМодель(
        КонтекстБазы база, Guid счётИд, string название, РазобраннаяВыписка выписка,
        string имяФайла, int знаков, string символ,
        string? пояснениеЧисел = null, bool можноПоГалкам = false)
    {
        _база = база;
        // The statement is brought to the account currency's decimal places once, so every rebuild
        // compares the same amounts.
        _выписка = СверкаПоВыписке.ПодЗнаки(выписка, знаков);
        СчётИд = счётИд;
        Название = название;
        ИмяФайла = имяФайла;
        Знаков = знаков;
        Символ = символ;
        ПояснениеЧисел = пояснениеЧисел ?? string.Empty;
        МожноПоГалкам = можноПоГалкам;
        // The picture is built in the constructor, so _картина is set before any property reads
        // it.
        Перечитать();
    }

    public Guid СчётИд { get; }
    public string Название { get; }
    public string ИмяФайла { get; }
    /// <summary>Знаков у валюты счёта выписки — так же и суммы строк.</summary>
    public int Знаков { get; }
    public string Символ { get; }
    /// <summary>Пояснение к цифрам выписки; пусто — пояснения нет.</summary>
    public string ПояснениеЧисел { get; }
    public bool ЕстьПояснениеЧисел => ПояснениеЧисел.Length > 0;

    public bool МожноПоГалкам { get; }

    public КартинаСверкиВыписки Картина => _картина;

    public ObservableCollection<КучкаСверки> Кучки { get; } = new();
    public ObservableCollection<СтрокаСверкиМодель> Совпало { get; } = new();
    public string СовпалоЗаголовок =>
        $"Совпало — {Записей(Совпало.Count)}: снимите галку, если программа свела не то";
    public bool ЕстьСовпало => Совпало.Count > 0;

    /// <summary>Изменилось ли что-то в базе из сверки, — чтобы список не
    /// перечитывали, когда ушли без правок.</summary>
    public bool Изменено { get; private set; }
    public bool Записано { get; private set; }
    /// <summary>Если нажата «В ленте» у строки — id записи, к которой
    /// перейти.</summary>
    public Guid? ПоказатьВЛенте { get; private set; }
    /// <summary>Строка выписки, у которой нажали «Записать»: её запишут
    /// после закрытия окна.</summary>
    public ОперацияВыписки? ЗаписатьСтроку { get; set; }
    /// <summary>Нажата «Назад к списку выписок» — заново пройти по выпискам банка.</summary>
    public bool ПоГалкам { get; private set; }
    /// <summary>
    /// The view sets this. If it is null, the outcome fields are still set but nothing closes.
    /// </summary>
    public Action? Закрыть { get; set; }

    /// <summary>Сумма в валюте счёта — со знаком или по модулю.</summary>
    public string Сумма(long с, bool сЗнаком = false) =>
        Деньги.Показать(сЗнаком ? с : Math.Abs(с), Знаков, сЗнаком)
        + (Символ.Length > 0 ? " " + Символ : string.Empty);

    /// <summary>Шапка: период выписки, откуда взято начало, и что база
    /// не меняется, пока не нажата кнопка у строки.</summary>
    public string ПериодТекст
    {
        get
        {
            var к = _картина;
            var начало = к.Откуда switch
            {
                НачалоСверки.Банк => $"Начало — остаток выписки на {к.С:dd.MM}: {Сумма(к.БанкНаНачало, сЗнаком: true)}."
                    + (к.УчтёнЛимит is { } лимит
                        ? " В выписке остаток — доступно вместе с кредитным лимитом "
                          + Сумма(лимит) + "; сверяется долг."
                        : string.Empty),
                НачалоСверки.Сверка =>
                    $"Начало — сверка {к.С.AddDays(-1):dd.MM.yyyy}: {Сумма(к.БанкНаНачало, сЗнаком: true)}.",
                _ => $"Остатка на начало в выписке нет — начало взято по записям на {к.С.AddDays(-1):dd.MM}: "
                     + $"{Сумма(к.БанкНаНачало, сЗнаком: true)}, так, будто до выписки всё сходилось.",
            };
            return $"Выписка с {к.С:dd.MM.yyyy} по {к.По:dd.MM.yyyy}: {Операций(к.Строк)}. {начало} "
                   + "В базе ничего не меняется, пока вы не нажмёте кнопку у строки.";
        }
    }

    /// <summary>Предупреждение, когда остаток выписки на начало и её операции
    /// не дают её же остатка на конец.</summary>
    public string Предупреждение =>
        _картина.НеСходитсяСама is { } разность
            ? $"Выписка не сходится сама с собой: её остаток на начало и операции дают на "
              + $"{Сумма(разность)} {(разность > 0 ? "меньше" : "больше")} её остатка на конец. "
              + "Сверка идёт от остатка на конец — он такой же, как в приложении банка. "
              + "Обычно это операция, которой банк не включил в список, — например, пополнение баллами "
              + "(у ПСБ так): её не хватит и здесь, в кучке «в банке есть» её не будет — запишите её сами. "
              + "Реже часть строк файла не прочиталась."
            : string.Empty;

    public bool ЕстьПредупреждение => Предупреждение.Length > 0;

    /// <summary>
    /// This stays true while the box is ticked, so a ticked box can always be unticked.
    /// </summary>
    public bool ЕстьСверкаВнутри => _картина.СверкаВнутри is not null || _толькоПослеСверки;
    /// <summary>Подпись галки «только записи после прошлой сверки».</summary>
    public string ПодписьГалки =>
        _картина.СверкаВнутри is { } с
            ? $"Только после сверки {с.Дата:dd.MM.yyyy} — до неё всё сходилось"
            : "Только после прошлой сверки";

    public bool ТолькоПослеСверки
    {
        get => _толькоПослеСверки;
        set
        {
            // The picture is rebuilt only when the value actually changes.
            if (SetProperty(ref _толькоПослеСверки, value))
                Перечитать();
        }
    }

    /// <summary>Число и подпись «на такой-то день» — раздельно, чтобы подпись
    /// не тянулась под сумму более широкой подписи рядом.</summary>
    public string ПоДеньТекст => $"В банке на {_картина.По:dd.MM}";
    public string БанкТекст => Сумма(_картина.БанкНаКонец, сЗнаком: true);
    public string ПоЗаписямТекст => Сумма(_картина.ПоЗаписямНаКонец, сЗнаком: true);
    public string СовпалоЧисло => _картина.Совпало.Count.ToString();
    public string ОсталосьТекст => Сумма(_картина.Осталось, сЗнаком: true);
    public bool ОсталосьНоль => _картина.Осталось == 0;
    /// <summary>Сверку можно записать, когда остаток сошёлся и у выписки
    /// есть остаток банка.</summary>
    public bool МожноЗаписатьСверку =>
        _картина.Осталось == 0 && _картина.Откуда != НачалоСверки.НетВыписки;

    /// <summary>Где разошлось: первый день разницы и дни, в которые она
    /// менялась дальше.</summary>
    public string ГдеРазошлось
    {
        get
        {
            var к = _картина;
            if (к.Ход.Count == 0)
                return string.Empty;
            var (день, разница) = к.Ход[0];
            string первая;
            // If the first change in the difference falls on the statement's start date and equals
            // the starting difference, it lies before the statement, not inside it.
            if (к.РазницаНаНачало != 0 && день == к.С && разница == к.РазницаНаНачало)
                первая = $"Разница есть уже на начало выписки ({к.С:dd.MM}): "
                         + Сумма(к.РазницаНаНачало, сЗнаком: true)
                         + " — она лежит раньше выписки, "
                         + "в записях до неё" + (к.Откуда == НачалоСверки.Сверка
                             ? " или в самой сверке."
                             : ".");
            else
                первая = (день > к.С
                             ? $"До {день.AddDays(-1):dd.MM} включительно выписка и записи сходятся. "
                             : string.Empty)
                         + $"Первая разница — {день:dd.MM}: {Сумма(разница, сЗнаком: true)}"
                         + (к.Расхождения
                            .Where(р => р.Дата == день && р.Влияние != 0 && р.Имя.Length > 0)
                            .Select(р => р.Имя).Distinct().Take(2).ToList() is [_, ..] имена
                             ? $" ({string.Join(", ", имена)})." : ".");
            var дальше = к.Ход.Skip(1)
                .Select(х => х.День.ToString("dd.MM")).ToList();
            return первая + (дальше.Count > 0
                ? $" Дальше разница меняется ещё " + string.Join(", ", дальше.Take(6))
                  + (дальше.Count > 6 ? $" и ещё {дальше.Count - 6} дн." : ".")
                : string.Empty);
        }
    }

    public bool ЕстьГдеРазошлось => ГдеРазошлось.Length > 0;

    public string Состояние
    {
        get
        {
            var к = _картина;
            // With no statement balance, matching lines alone cannot be saved as a reconciliation
            // here. That is why the message differs by НетВыписки.
            if (к.Осталось == 0 && к.Расхождения.Count == 0)
                return к.Откуда != НачалоСверки.НетВыписки
                    ? $"Сошлось: всё в выписке есть в записях и наоборот. Сверку можно записать на {к.По:dd.MM}."
                    : "Всё в выписке есть в записях и наоборот. Остатка в выписке нет — сверку записывает "
                      + "«Сверить с банком…» с остатком из приложения банка.";
            // Here the balance agrees but mismatch lines remain. Saving is still allowed when
            // there is a statement balance.
            if (к.Осталось == 0)
                return "Остаток сошёлся, но строки выше стоит посмотреть: у записей не те даты или "
                       + "пары, которые друг друга гасят."
                       + (к.Откуда == НачалоСверки.НетВыписки ? string.Empty : $" Сверку на {к.По:dd.MM} записать уже можно.");
            return "Разберите строки выше: у каждой — кнопка, которая её закрывает. "
                   + "«В ленте» закроет окно и встанет на запись, чтобы изменить её там. "
                   + "Осталось найти " + Сумма(к.Осталось, сЗнаком: true) + ".";
        }
    }

    public bool Сошлось => _картина.Осталось == 0;

    public void Перечитать()
    {
        // Each rebuild assembles the whole picture again from the database, passing the separated
        // pairs and the filter flag. Groups and the matched list are then cleared and refilled.
        _картина = new СверкаПоВыписке(_база)
            .Собрать(СчётИд, _выписка, _толькоПослеСверки, _разведённые, Знаков);
        Кучки.Clear();
        var строки = _картина.Расхождения;
        Добавить("В банке есть, у вас нет", "не записано или записано на другом счёте",
            строки.Where(с => с.Род == РодРасхождения.ВБанкеНетУВас));
        Добавить("У вас есть, в банке нет", "двойник или запись не с этой карты",
            строки.Where(с => с.Род == РодРасхождения.ВБанкеНет));
        Добавить("Похоже, но не совпало", "та же операция, но сумма, дата или вид другие",
            строки.Where(с => с.Род is РодРасхождения.СуммаНеВерна or РодРасхождения.ДатаНеВерна
                                 or РодРасхождения.ВидНеВерен));
        Совпало.Clear();
        foreach (var с in _картина.Совпало)
            Совпало.Add(new СтрокаСверкиМодель(this, с));
        // Every computed property that reads _картина must be listed here. One left out would keep
        // showing the previous picture after a rebuild.
        foreach (string имя in new[]
                 {
                     nameof(ПериодТекст), nameof(Предупреждение), nameof(ЕстьПредупреждение),
                     nameof(ЕстьСверкаВнутри), nameof(ПодписьГалки), nameof(ПоДеньТекст), nameof(БанкТекст),
                     nameof(ПоЗаписямТекст), nameof(СовпалоЧисло), nameof(ОсталосьТекст),
                     nameof(ОсталосьНоль), nameof(МожноЗаписатьСверку), nameof(ГдеРазошлось),
                     nameof(ЕстьГдеРазошлось), nameof(Состояние), nameof(Сошлось),
                     nameof(СовпалоЗаголовок), nameof(ЕстьСовпало), nameof(Картина),
                 })
            OnPropertyChanged(имя);

        void Добавить(string заголовок, string пояснение, IEnumerable<СтрокаСверкиВыписки> строки)
        {
            var модели = строки.Select(с => new СтрокаСверкиМодель(this, с)).ToList();
            // Empty groups are not added, so only groups with lines appear.
            if (модели.Count > 0)
                Кучки.Add(new КучкаСверки(заголовок, пояснение, модели));
        }
    }

    /// <summary>Почему последнее действие не удалось; null — всё удалось.</summary>
    public string? Беда
    {
        get => _беда;
        private set
        {
            SetProperty(ref _беда, value);
            // ЕстьБеда is derived from _беда, so it is raised together with it.
            OnPropertyChanged(nameof(ЕстьБеда));
        }
    }
    public bool ЕстьБеда => _беда is not null;

    /// <summary>
    /// Every edit made from a row goes through here. The error is cleared first, and the action
    /// runs inside an undo-journal scope named by что, so it can be undone as one step. On failure
    /// the objections are shown joined by spaces, and nothing is rebuilt or marked changed.
    /// </summary>
    private void Сделать(string что, Func<ИтогЗаписи> дело)
    {
        Беда = null;
        ИтогЗаписи исход;
        // The journal scope closes before the rebuild, so only the action's own work falls inside
        // it.
        using (ЖурналОтмены.Начать(что))
            исход = дело();
        if (!исход.Удалось)
        {
            Беда = string.Join(" ", исход.Возражения.Select(в => в.Текст));
            return;
        }
        Изменено = true;
        Перечитать();
    }

    /// <summary>«Записать» — запомнить строку выписки и закрыть окно,
    /// чтобы записать её в ленте.</summary>
    public void Записать(СтрокаСверкиМодель строка)
    {
        // Only lines that have a bank side can be recorded. For others the window stays open.
        if (строка.С.Банк is not { } банк)
            return;
        ЗаписатьСтроку = банк;
        Закрыть?.Invoke();
    }

    /// <summary>«В ленте» — перейти к записи, чтобы править её там, а окно
    /// сверки закрыть.</summary>
    public void ВЛенту(СтрокаСверкиМодель строка)
    {
        ПоказатьВЛенте = строка.С.ОперацияИд;
        Закрыть?.Invoke();
    }

    /// <summary>Назад к списку выписок: окно закрывается с пометкой
    /// <see cref="ПоГалкам"/>.</summary>
    public void ВернутьсяКГалкам()
    {
        ПоГалкам = true;
        Закрыть?.Invoke();
    }

    /// <summary>Не считать строку выписки и запись одной операцией — развести
    /// их и пересобрать сверку.</summary>
    public void Развести(СтрокаСверкиМодель строка)
    {
        if (строка.С.Банк is not { } банк || строка.С.ОперацияИд is not { } ид)
            return;
        // This only changes the in-memory pairs; the database is untouched, so Изменено stays as
        // it was.
        _разведённые.Add((банк.Отпечаток, ид));
        Перечитать();
    }

    /// <summary>Записать сверку на конец выписки с остатком банка — только
    /// когда остаток сошёлся.</summary>
    public bool ЗаписатьСверку()
    {
        Беда = null;
        // The same condition as МожноЗаписатьСверку is checked again, since this method can be
        // called whatever the button state.
        if (!МожноЗаписатьСверку)
        {
            Беда = _картина.Откуда == НачалоСверки.НетВыписки
                ? "В выписке нет остатка банка — сверку по ней не записать. Впишите остаток в «Сверить с банком…»."
                : "Остаток по записям ещё не сходится с выпиской — сверку записать нельзя.";
            return false;
        }
        // The reconciliation is written on the statement's end date with the bank's closing
        // balance.
        var сверка = new СлужбаСверки(_база).Свериться(СчётИд, _картина.По, _картина.БанкНаКонец, false);
        if (!сверка.Удалось)
        {
            Беда = string.Join(" ", сверка.Возражения.Select(в => в.Текст));
            return false;
        }
        Записано = Изменено = true;
        return true;
    }

    /// <summary>Провести запланированную запись рядом со строкой и, если есть
    /// строка банка, перенести её на дату банка.</summary>
    public void Провести(СтрокаСверкиМодель строка)
    {
        if (строка.С.ЗаписьРядомИд is not { } ид)
            return;
        Сделать("проведение записи", () =>
        {
            var служба = new СлужбаОпераций(_база);
            // The date is moved only when the first step succeeded and the line has a bank side.
            // Otherwise the first result is returned unchanged.
            var исход = служба.Запланировать(ид, false);
            if (!исход.Удалось || строка.С.Банк is not { } банк)
                return исход;
            return служба.ПеренестиДату(ид, банк.Дата);
        });
    }

    /// <summary>Перенести запись рядом с другого счёта на этот.</summary>
    public void ПеренестиСюда(СтрокаСверкиМодель строка)
    {
        if (строка.С.ЗаписьРядомИд is not { } ид)
            return;
        Сделать("смена счёта записи",
            () => new СлужбаОпераций(_база).СменитьСчёт(ид, СчётИд, строка.С.ДругойСчётИд));
    }

    /// <summary>Перенести запись с этого счёта на другой.</summary>
    public void НаДругой(СтрокаСверкиМодель строка)
    {
        if (строка.С.ОперацияИд is not { } ид || строка.С.ДругойСчётИд is not { } другой)
            return;
        Сделать("смена счёта записи",
            () => new СлужбаОпераций(_база).СменитьСчёт(ид, другой, СчётИд));
    }

    /// <summary>Удалить запись и снять со строки вопрос «удалить?».</summary>
    public void Удалить(СтрокаСверкиМодель строка)
    {
        if (строка.С.ОперацияИд is not { } ид) return;
        Сделать("удаление записи", () => new СлужбаОпераций(_база).Удалить(ид));
        // The "delete?" question is cleared whatever the deletion's outcome.
        строка.СпрашиваемУдалить = false;
    }

    /// <summary>Вписать в запись сумму банка.</summary>
    public void ВзятьСумму(СтрокаСверкиМодель строка)
    {
        if (строка.С.ОперацияИд is not { } ид || строка.С.СуммаБанка is not { } сумма) return;
        Сделать("сумма записи по банку", () =>
            new СверкаПоВыписке(_база).ВзятьСуммуБанка(ид, СчётИд, сумма));
    }

    /// <summary>Перенести запись на дату банка.</summary>
    public void ВзятьДату(СтрокаСверкиМодель строка)
    {
        if (строка.С.ОперацияИд is not { } ид || строка.С.Банк is not { } банк) return;
        Сделать("дата записи по банку", () => new СлужбаОпераций(_база).ПеренестиДату(ид, банк.Дата));
    }

    /// <summary>
    /// Russian plural forms: 11–14 always take "операций", otherwise the last digit decides. For
    /// example, 21 gives "операция", 23 gives "операции", 112 gives "операций".
    /// </summary>
    private static string Операций(int н) =>
        н % 100 is >= 11 and <= 14
            ? $"{н} операций"
            : (н % 10) switch
            {
                1 => $"{н} операция",
                2 or 3 or 4 => $"{н} операции",
                _ => $"{н} операций",
            };

    /// <summary>
    /// The same plural rule as Операций, for "запись".
    /// </summary>
    private static string Записей(int н) =>
        н % 100 is >= 11 and <= 14
            ? $"{н} записей"
            : (н % 10) switch
            {
                1 => $"{н} запись",
                2 or 3 or 4 => $"{н} записи",
                _ => $"{н} записей",
            };
}
