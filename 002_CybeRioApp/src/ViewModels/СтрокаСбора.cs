using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Core.Сущности;

namespace CybeRio.App.ViewModels;

/// <summary>Строка начинки сбора: плитка — значок, цвет и название.</summary>
public sealed record СтрокаСбора(
    Guid Ид,
    string Название,
    string Подпись,
    string Срок,
    double Доля,
    bool Закрыт,
    bool Долг,
    Значок Значок,
    string Цвет)
{
    /// <summary>
    /// Срок is treated as always non-null; an empty string means no deadline, so a null Срок would
    /// throw here rather than hide the deadline.
    /// </summary>
    public bool ЕстьСрок => Срок.Length > 0;
}

/// <summary>Строка семьи в сборе: сдала ли и сколько.</summary>
public sealed class СтрокаСемьиСбора: ObservableObject
{
    public СтрокаСемьиСбора(Guid ид, string название, string родитель, bool сдал, string сколько, string цвет)
    {
        Ид = ид;
        Цвет = цвет;
        Название = название;
        Родитель = родитель;
        Сдал = сдал;
        Сколько = сколько;
    }

    public Guid Ид { get; }

    public string Цвет { get; }
    public string Название { get; }
    public string Родитель { get; }
    /// <summary>
    /// An empty Родитель hides the parent line; the constructor stores whatever it gets, so null
    /// would throw on Length.
    /// </summary>
    public bool ЕстьРодитель => Родитель.Length > 0;
    public bool Сдал { get; }

    public string Сколько { get; }
}

/// <summary>Трата сбора строкой: дата, скрепка и всё по чеку, на который нажать можно.</summary>
public sealed record СтрокаТратыСбора(Guid ОперацияИд, string Дата, string Что, string Сумма, bool ЕстьЧек = false)
{
	/// <summary>Где чека нет — «+ чек», где есть — пусто.</summary>
	public string Скрепка => ЕстьЧек
		? string.Empty
		: "+ чек";

	/// <summary>
	/// The tooltip must match Скрепка: with a receipt the clip text is empty and the hint offers to
	/// open it, without one it explains attaching.
	/// </summary>
	public string ПодсказкаСкрепки => ЕстьЧек
		? "Открыть чек"
		: "Приложить чек — фото или файл: хранится при трате, для отчёта";

	/// <summary>
	/// A row without a receipt draws at 0.6 opacity so its "+ чек" link reads as secondary; a row
	/// with a receipt draws at full opacity.
	/// </summary>
	public double Яркость => ЕстьЧек
		? 1
		: 0.6;
}

/// <summary>Справка о сборе — собрал, потратил, открытый или закрытый.</summary>
public sealed record СправкаСбора
{
    public required Guid Ид { get; init; }
    public required string Заголовок { get; init; }
    public required Значок Значок { get; init; }
    public required string Цвет { get; init; }
    public required string Подзаголовок { get; init; }

    /// <summary>Одна строка денег: собрано, потрачено, осталось.</summary>
    public required string Собрано { get; init; }

    /// <summary>Доля 0–1 под строкой собрано: заполненная к цели, или сколько ушло.</summary>
    public required double Доля { get; init; }

    public required string Итоги { get; init; }
    public required IReadOnlyList<СтрокаСемьиСбора> Семьи { get; init; }
    public required IReadOnlyList<СтрокаТратыСбора> Траты { get; init; }
    public required IReadOnlyList<СтрокаТратМашины> ПоСтатьям { get; init; }
    /// <summary>
    /// The screen uses these flags to show or hide the spending and family sections, so the lists
    /// must be non-empty collections, never null.
    /// </summary>
    public bool ЕстьТраты => Траты.Count > 0;
    public bool ЕстьСемьи => Семьи.Count > 0;

    public required bool Закрыт { get; init; }
}

/// <summary>Пункт выбора кассы в редакторе сбора.</summary>
public sealed record ПунктКассы(КассаКласса Касса, Значок Значок, string Цвет, Avalonia.Media.Imaging.Bitmap? Фото, bool Выбрана)
{
    /// <summary>
    /// The name is read through to Касса on each access rather than copied into the record.
    /// </summary>
    public string Название => Касса.Название;
}
