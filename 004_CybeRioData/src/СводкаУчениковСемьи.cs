namespace CybeRio.Data;

/// <summary>Сводка учеников семьи (вкладка «Члены семьи»).</summary>
public sealed record СводкаУчениковСемьи(int Учеников, long ЗаМесяц, long За12, int Должников, long Долг)
{
    /// <summary>Кто не заплатил за текущий месяц.</summary>
    public int НеОплатилиМесяц { get; init; }

    /// <summary>Из них — в архиве.</summary>
    public int Ушли { get; init; }
}
