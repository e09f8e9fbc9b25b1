namespace CybeRio.App.ViewModels;

/// <summary>Пункт выбора вида учётного счётчика (приборная панель, таблица справочника, диалог).</summary>
public sealed record ПунктВидаСчётчика(Core.Сущности.ВидСчётчика Вид, string Название);
