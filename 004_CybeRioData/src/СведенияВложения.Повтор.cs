using CybeRio.Core.Сущности;

namespace CybeRio.Data;

/// <summary>Сведения о вложении записи: файл, его размер и время добавления.</summary>
public sealed record СведенияВложения(Guid Ид, string ИмяФайла, long Размер, DateTime ДобавленоUtc);
