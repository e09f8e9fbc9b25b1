using CybeRio.Core.Сущности;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Пункт перечисления <see cref="ПолПитомца"/> для ComboBox.
/// </summary>
public sealed record ПунктПола(ПолПитомца Пол, string Название);
