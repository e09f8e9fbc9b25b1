namespace CybeRio.Data;

/// <summary>Год климата.</summary>
public sealed record ГодКлимата(int Год, bool Неполный, ДолиСмыслов Доли);

/// <summary>Семидневный баланс.</summary>
public sealed record НеделяКлимата(
    int Год, int Неделя, DateOnly С, DateOnly По,
    long Сумма, long Ожидание, double Отклонение, ВидПогоды Вид);

/// <summary>Перемена ветки на переломе состава.</summary>
public sealed record ПеременаВетки(string Ветка, double Было, double Стало)
{
    /// <summary>
    /// Signed change from Было to Стало: positive when the branch grew, negative when it shrank.
    /// For example, Было 0.20 and Стало 0.35 give 0.15; swapping them gives -0.15.
    /// </summary>
    public double Сдвиг => Стало - Было;
}

/// <summary>Перелом состава режима на месяц.</summary>
public sealed record ПереломСостава(
    DateOnly Месяц, double Сила, IReadOnlyList<ПеременаВетки> Перемены);

/// <summary>Климат - что было и как менялось.</summary>
public sealed record КартинаКлимата(
    double ЛетЗаписей,
    IReadOnlyList<ГодКлимата> Годы,
    IReadOnlyList<НеделяКлимата> Недели,
    IReadOnlyList<ПереломСостава> Переломы,
    IReadOnlyList<Core.Сущности.Эпоха> Эпохи,
    long Крупное)
{
    /// <summary>Мало истории для уверенного вывода.</summary>
    public bool МалоИстории => ЛетЗаписей < 3.0;
}
