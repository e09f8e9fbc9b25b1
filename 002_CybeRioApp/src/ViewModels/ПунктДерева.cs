/*
 * Builds items for a searchable drop-down over nested records. Список lets
 * ДеревоСправочника.Упорядочить order the records and keeps each one's name, depth and path.
 * Фильтр matches typed text anywhere in the path, ignoring case, and lets every item through when
 * the text is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using CybeRio.Core.Сущности;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Пункт древовидного справочника для выпадающего списка с поиском по пути.</summary>
public sealed record ПунктДерева(string Название, int Уровень, string Путь)
{
    public Thickness Отступ => new(Уровень * 14, 0, 0, 0);

    /// <summary>
    /// The control displays the bare name, while searching still runs over the full path.
    /// </summary>
    public override string ToString() => Название;

    public static List<ПунктДерева> Список<T>(IEnumerable<T> все) where T : IВложенный =>
        ДеревоСправочника.Упорядочить(все)
            .Select(у => new ПунктДерева(у.Запись.Название, у.Уровень, у.Путь))
            .ToList();

    public static readonly AutoCompleteFilterPredicate<object> Фильтр = (текст, пункт) =>
        пункт is ПунктДерева п
        && (string.IsNullOrEmpty(текст) || п.Путь.Contains(текст, StringComparison.CurrentCultureIgnoreCase));
}
