using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CybeRio;
using CybeRio.App.Views;

namespace CybeRio.App.ViewModels;

public sealed record СчётНаДоске(string Название, string Остаток, bool Минус);

public sealed class СвояПлитка : ЭлементДоски
{
    /// <summary>Плитка своего виджета по его итогу; ключ — «свой:» и ид.</summary>
    public СвояПлитка(Guid ид, string название, string значение, string подпись, bool минус, string дельта,
        bool дельтаХорошо, bool дельтаПлохо, List<ТочкаЛинии> искра, IBrush отметка, ВидПлитки вид, double доля,
        bool значениеРядом) : base("свой:" + ид)
    {
        (Ид, Название, Значение, Подпись, Минус, Дельта, ДельтаХорошо, ДельтаПлохо) = (ид, название, значение, подпись, минус, дельта, дельтаХорошо, дельтаПлохо);
        (Искра, Отметка, Вид, Доля, ЗначениеРядом) = (искра, отметка, вид, доля, значениеРядом);
    }

    public Guid Ид { get; }
    public string Название { get; }
    public string Значение { get; }
    public string Подпись { get; }
    public bool Минус { get; }

    /// <summary>
    /// Дельта к прошлому периоду — пустая строка, когда с чем сравнивать нет.
    /// </summary>
    public string Дельта { get; }
    public bool ДельтаХорошо { get; }
    public bool ДельтаПлохо { get; }

    public ВидПлитки Вид { get; }

    public double Доля { get; }
    /// <summary>
    /// Доля is a fraction, so 0.42 prints as "42%". Values above 1 print past 100%.
    /// </summary>
    public string ДоляТекстом => (Доля * 100).ToString("0") + "%";
    /// <summary>
    /// Дельта must never be null, or this throws. An empty string means there is nothing to compare
    /// with.
    /// </summary>
    public bool ЕстьДельта => Дельта.Length > 0;

    public bool ЭтоЧисло => Вид == ВидПлитки.Число;
    public bool ЭтоГрафик => Вид == ВидПлитки.График;
    public bool ЭтоКольцо => Вид == ВидПлитки.Кольцо;

    public bool ЗначениеРядом { get; }

    /// <summary>Искра к печати: две и больше точек — меньше совсем пусто бы вышло.</summary>
    public List<ТочкаЛинии> Искра { get; }
    /// <summary>
    /// A single point cannot form a line, so fewer than two points hide the sparkline.
    /// </summary>
    public bool ЕстьИскра => Искра.Count >= 2;

    /// <summary>Смысловые имена, не цвета: перекрасить без вести можно и тему, и плитку этим не задеть.</summary>
    public static readonly (string Имя, string Название, string Цвет)[] Отметки = {
        ("", "Без цвета", null),
        ("зелёный", "Зелёный", "#3E9C6B"),
        ("красный", "Красный", "#C4574A"),
        ("синий", "Синий", "#4A7FB5"),
        ("жёлтый", "Жёлтый", "#C9A227"),
        ("фиолетовый", "Фиолетовый", "#8A63B8"),
    };

    public static IBrush Кисть(string имя)
    {
        // Unknown names fall through to the default tuple, whose colour is null, as does the
        // no-colour entry. A null name is matched as the empty name, so all three cases give no
        // brush.
        var кисть = Отметки.FirstOrDefault(о => о.Имя == (имя ?? "")).Цвет;
        return кисть == null ? null : new SolidColorBrush(Color.Parse(кисть));
    }

    public IBrush Отметка { get; }
    public bool ЕстьОтметка => Отметка != null;
}

/// <summary>Нить к цели: к чему назван, что выплачено и когда — с её полки.</summary>
public sealed class ПлиткаЦели : ЭлементДоски
{
    /// <summary>Плитка цели по её расчёту; ключ — «цель:» и ид.</summary>
    public ПлиткаЦели(Guid ид, string название, string прогресс, double доля, string прогноз, bool достигнута,
        bool тревога, Bitmap картинка) : base("цель:" + ид)
    {
        (Ид, Название, Прогресс, Доля, Прогноз, Достигнута, Тревога, Картинка) = (ид, название, прогресс, доля, прогноз, достигнута, тревога, картинка);
        ЭтоЦель = true;
    }

    public Guid Ид { get; }
    public string Название { get; }
    public string Прогресс { get; }
    public double Доля { get; }
    public string Прогноз { get; }
    public bool Достигнута { get; }
    public bool Тревога { get; }
    public Bitmap Картинка { get; }
    public bool ЕстьКартинка => Картинка != null;
}

public sealed record СтрокаМожно(string Подпись, string Слово, string Сумма, double Доля,
    bool Перерасход);

public sealed record СтрокаПрочности(string Подпись, string Значение, double Доля, bool Минус);

/// <summary>Строка ленты — запись с даты или платёж по отсрочке.</summary>
public sealed record ЗаписьНапоминания(Guid Ид, string Текст, DateOnly Дата, string Что,
    bool Уточняется, bool Красное)
{
    /// <summary>Платёж по отсрочке или рассрочке: <c>Ид</c> — у него её платежа, а не записи,
    /// по ней и отличают, чего открывать и что потянет счёт. А в <c>Текст</c> ложится ярлык —
    /// одна строка рисуется везде, незачем знать «что это — платёж».</summary>
    public bool ЭтоПлатёж { get; init; }
    /// <summary>
    /// This is derived rather than stored, so a row is always exactly one of a payment or a note.
    /// </summary>
    public bool ЭтоЗапись => !ЭтоПлатёж;
}
