using Avalonia.Media;

namespace CybeRio.App.ViewModels;

/// <summary>Вид плашки глубины: статья, ветка, счёт-сосуд; в ветке — обычная статья или лист без потомков.</summary>
public enum ВидПлашкиГлубины
{
    Статья,
    Ветка,
    Счёт,
    Норма,
    Лист,
}

/// <summary>Эпоха в списке климата: когда и сколько в месяц, своим цветом.</summary>
public sealed record СтрокаЭпохи(Guid Ид, string Название, DateOnly Начало, string Когда, string Поток, IBrush Кисть);

/// <summary>Перелом состава трат: месяц, заголовок, что переехало и почему это перелом.</summary>
public sealed record СтрокаПерелома(DateOnly Месяц, string Заголовок, string Перемены, string Что);

/// <summary>Начало эпохи на спирали климата и её цвет.</summary>
public sealed record ЭпохаСпирали(DateOnly Начало, Color Цвет);

/// <summary>Год на лестницах лет: ступени смыслов (доля и цвет) и неразнесённая доля.</summary>
public sealed record ЛестницаГода(int Год, bool Неполный, IReadOnlyList<(double Высота, Color Цвет)> Ступени, double Неразнесено);

/// <summary>Плитка «Меры»: что, число, в чём, подпись и подробное пояснение (шаблон <c>РазделГлубины.ШаблонМеры</c>).</summary>
public sealed record ПлиткаМеры(string Заголовок, string Число, string Единица, string Подпись, string Пояснение)
{
    public bool ЕстьЕдиница => Единица.Length > 0;
}
