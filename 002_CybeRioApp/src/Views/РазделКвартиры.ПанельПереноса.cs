/*
 * Declares the class as a UserControl, keeps a shared template that lays items out in a horizontal
 * WrapPanel, and removes a single reading once the user confirms.
 */
using System;
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;
using Path = Avalonia.Controls.Shapes.Path;

namespace CybeRio.App.Views;

public partial class РазделКвартиры : UserControl
{
    private static readonly FuncTemplate<Panel?> ПанельПереноса =
        new(() => new WrapPanel { Orientation = Orientation.Horizontal });

    private async void УбратьПоказание(object? отправитель, RoutedEventArgs _)
    {
        // The reading comes from the button's Tag, which ВидПоказания binds to the whole row; a
        // declined question changes nothing.
        if (отправитель is Button { Tag: СтрокаПоказания строка } &&
            Модель is { } модель &&
            await РазделСроков.Спросить("Убрать показание?",
                $"Показание {строка.Значение} на {строка.Дата} уйдёт; расход месяцев пересчитается.",
                "Убрать"))
        {
            // The context is disposed before Перечитать, and a failed removal shows its ИтогЗаписи
            // without rereading.
            using (var контекст = модель.СоздатьКонтекст())
            {
                var итог = new СлужбаСчётчиков(контекст).УдалитьПоказание(строка.Ид, беречьЦепочку: true);
                if (!итог.Удалось)
                {
                    await РазделСроков.Сказать("", итог);
                    return;
                }
            }
            модель.Перечитать();
        }
    }
}
