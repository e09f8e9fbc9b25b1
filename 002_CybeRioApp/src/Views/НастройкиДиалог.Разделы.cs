using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using CybeRio.App.ViewModels;
using CybeRio.Data.Спутник;

namespace CybeRio.App.Views;

/// <summary>
/// Разделы «Лента» и «Спутник» и поля, которые заполняют разделы «Мессенджер», «Копии» и «Картинка».
/// </summary>
public sealed partial class НастройкиДиалог
{
    private List<ToggleButton> кнопкиМессенджеров = new();
    private TextBlock код = new();
    private StackPanel люди = new();
    private SelectableTextBlock путьКопий = new();
    private TextBlock факты = new();
    private ComboBox хранить = new();
    private TextBox приставка = new();
    private Button снять = new();
    private Border превью = new();
    /// <summary>Больше нуля, пока поля раздела заполняются из настроек: их события тогда ничего не пишут.</summary>
    private int ловушка;

    /// <summary>Пояснение или ошибка записи настройки — в плашку под разделом; null — всё записалось.</summary>
    private void Деталь(string? текст)
    {
        if (текст != null)
            _пояснение.Text = текст;
    }

    private Раздел Лента(ГлавнаяМодель модель) => new("Лента", "эта база",
        "Лента записей и число «Капитал» над ней: какие части капитала в него входят.",
        Столбик(КапиталВЛенте(модель)));

    private Раздел Спутник(ГлавнаяМодель модель) => new("Спутник", "эта база",
        "Спутник — приложение на телефоне: записи с телефона по домашней сети, сводка и база с собой.",
        Столбик(
            Галка("Принимать записи со Спутника",
                "Записи, присланные Спутником, ложатся во «Входящие» программы и ждут разбора.",
                () => модель.ПриёмСпутникаВключён, в => модель.ПриёмСпутникаВключён = в),
            Галка("Отдавать Спутнику сводку",
                "Остатки счетов и бюджет месяца — на телефоне, без самой базы.",
                () => { using var к = модель.СоздатьКонтекст(); return СлужбаСпутника.СводкаВключена(к); },
                в => { using var к = модель.СоздатьКонтекст(); СлужбаСпутника.ВключитьСводку(к, в); }),
            Галка("Отдавать Спутнику всю базу",
                "Спутник получает пакет со всей базой и показывает записи без связи с компьютером.",
                () => { using var к = модель.СоздатьКонтекст(); return СлужбаСпутника.ПакетВключён(к); },
                в => { using var к = модель.СоздатьКонтекст(); СлужбаСпутника.ВключитьПакет(к, в); })));

    /// <summary>Поле ввода с подсказкой внутри.</summary>
    private static TextBox Ввод(string подсказка) => new() { Watermark = подсказка, MinWidth = 260, HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left };

    /// <summary>Имя бота, как его показывать в тексте: в кавычках; пустое — пусто.</summary>
    private static string ИмяБотаДляПоказа(string? имя) => string.IsNullOrWhiteSpace(имя) ? string.Empty : $"«{имя}»";
}
