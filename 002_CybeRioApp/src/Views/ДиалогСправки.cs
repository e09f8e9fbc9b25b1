/*
 * Shows a section's help map in a dialog. Depending on the button chosen, it then opens the full
 * help book in the browser at that section's anchor or shows the offline videos dialog. Содержимое
 * also builds the text panel on its own.
 */
using Avalonia.Controls;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>«Что здесь делать»: карта раздела из путеводителя — зачем он, что в нём сделать, слова и вопросы.</summary>
public static class ДиалогСправки
{
    public static async Task Показать(КартаРаздела карта, Раздел раздел)
    {
        // Closing with «Понятно» leads to no further action.
        var ответ = await new FAContentDialog
        {
            Title = карта.Название,
            Content = new ScrollViewer { MaxHeight = 560, Content = Содержимое(карта) },
            PrimaryButtonText = "Справка целиком",
            SecondaryButtonText = "Ролики без интернета",
            CloseButtonText = "Понятно",
            Resources = { ["ContentDialogMaxWidth"] = 640d },
        }.ShowAsync();
        // Книга справки (со скачанными роликами, если они есть) — в браузере, на месте раздела.
        if (ответ == FAContentDialogResult.Primary)
        {
            // The book path is built from the program's Номер.
            var книга = Обновления.РоликиБезИнтернета.ПутьКниги(CybeRio.Core.ОПрограмме.Номер);
            // A non-null result is taken to mean the browser did not open, and the path is then
            // shown in selectable text so it can be copied.
            if (ГотоваяКнига.ОткрытьМолча(new Uri(книга).AbsoluteUri + "#" + КнигаСправки.Порядок.FirstOrDefault(п => п.Раздел == раздел).Якорь) is not null)
                await new FAContentDialog { Title = "Справка целиком", CloseButtonText = "Понятно",
                    Content = new SelectableTextBlock { Text = "Браузер не открылся. Книга справки — откройте её сами: " + книга, TextWrapping = TextWrapping.Wrap, MaxWidth = 460 } }.ShowAsync();
        }
        else if (ответ == FAContentDialogResult.Secondary)
            await ДиалогРоликов.Показать();
    }

    /// <summary>Карта раздела текстом: по абзацу на часть, пустые части не показываются.</summary>
    public static StackPanel Содержимое(КартаРаздела карта)
    {
        var панель = new StackPanel { Spacing = 8 };
        // Local helper that appends a selectable, wrapped paragraph; headings are larger and
        // semibold.
        void Абзац(string текст, bool заголовок = false) => панель.Children.Add(new SelectableTextBlock
        {
            Text = текст, TextWrapping = TextWrapping.Wrap, FontSize = заголовок ? 13.5 : 12.5,
            FontWeight = заголовок ? FontWeight.SemiBold : FontWeight.Normal,
        });
        Абзац(карта.Зачем);
        Абзац(карта.Просто);
        Абзац("Что можно сделать", true);
        Абзац(string.Join(Environment.NewLine, карта.ЧтоДелать.Select(п => "• " + п)));
        // The words heading appears only when there are words; each question is rendered as a
        // heading followed by its answer.
        if (карта.Слова.Length > 0)
        {
            Абзац("Слова раздела", true);
            Абзац(string.Join(Environment.NewLine, карта.СловаСписок.Select(с => $"{с.Первое} — {с.Второе}")));
        }
        foreach (var в in карта.ВопросыСписок)
        {
            Абзац(в.Первое, true);
            Абзац(в.Второе);
        }
        Абзац("С чего начать: " + карта.СЧегоНачать);
        Абзац(карта.НеЗдесь);
        return панель;
    }
}
