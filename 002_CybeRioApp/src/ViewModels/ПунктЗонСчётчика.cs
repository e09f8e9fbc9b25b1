namespace CybeRio.App.ViewModels;

/// <summary>Пункт выбора числа зон учётного счётчика (приборная панель, таблица справочника, диалог).</summary>
public sealed record ПунктЗонСчётчика(int Зон, string Название);
