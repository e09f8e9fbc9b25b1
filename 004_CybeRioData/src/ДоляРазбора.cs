namespace CybeRio.Data;

/// <summary>Доля одной статьи в расходном промежутке.</summary>
public sealed record ДоляРазбора(Guid? Ид, string Название, long Сумма, int Записей);

/// <summary>Крупная запись расходов.</summary>
public sealed record КрупнаяЗапись(
    Guid ОперацияИд, DateOnly Дата, long Сумма, string Статья, string Где, string Примечание);

/// <summary>Расход за месяц и за тот же месяц годом раньше.</summary>
public sealed record МесяцРазбора(DateOnly Начало, long Сумма, int Записей, long ГодНазад);
