/*
 * A filter funnel for one column. Its buttons pass the clear, show-all and search-only actions to
 * the ВоронкаОтбора in DataContext, and its per-tag buttons rename, delete, open or mark a tag.
 * The tag comes from the clicked control's Tag as a СтрокаВоронки whose Ключ is a string. Rename,
 * delete and open go through the ГлавнаяМодель in the top-level window's DataContext, while
 * marking goes to the enclosing РазделРеестра. Rename and delete first ask in a FAContentDialog
 * and then run the model call through Занятость.ВОкне.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace CybeRio.App.Views;

///<summary>Воронка колонки — кнопка с всплывающим окном отбора. Состояние — в
 ///ВоронкаОтбора колонки (отметки, строка поиска).</summary>
public partial class ВоронкаКолонки : UserControl
{
 public ВоронкаКолонки()
 {
  InitializeComponent();
 }

 /// «Снять галки».
 private void Очистить(object? отправитель, RoutedEventArgs аргументы) =>
  (DataContext as ВоронкаОтбора)?.Очистить();

 /// «Показать все».
 private void Снять(object? отправитель, RoutedEventArgs аргументы) =>
  (DataContext as ВоронкаОтбора)?.Снять();

 /// «Только найденные» — отбор по строке поиска.
 private void ТолькоНайденные(object? отправитель, RoutedEventArgs аргументы) =>
  (DataContext as ВоронкаОтбора)?.ТолькоНайденные();

 /// «✎» у тега — спрашивает новое имя.
 private void ПереименоватьТег(object? отправитель, RoutedEventArgs аргументы)
 {
  // Only a row whose Ключ is a string qualifies, so the later (string) cast cannot fail. The
  // returned task is discarded, so the click handler returns without waiting for the dialog.
  if (отправитель is Control { Tag: СтрокаВоронки { Ключ: string } строка })
   _ = СпроситьНовоеИмя(строка);
 }

 /// Прежнее имя — подпись без счётчика («Дом (12)» → «Дом»).
 private async Task СпроситьНовоеИмя(СтрокаВоронки строка)
 {
  // Without a ГлавнаяМодель on the window there is nothing to rename through, so no dialog is
  // shown.
  if (TopLevel.GetTopLevel(this)?.DataContext is not ГлавнаяМодель модель)
   return;
  // Only one trailing count is stripped, so "Дом (1) (2)" becomes "Дом (1)".
  var старое = Regex.Replace(строка.Подпись, @"\s\(\d+\)$", string.Empty);
  var поле = new TextBox { Text = старое, Width = 260, Height = 34 };
  var беда = new TextBlock
  {
   FontSize = 12,
   Foreground = Avalonia.Media.Brushes.IndianRed,
   TextWrapping = Avalonia.Media.TextWrapping.Wrap,
   IsVisible = false,
  };
  var диалог = new FAContentDialog
  {
   Title = "Переименовать тег",
   Content = new StackPanel
   {
    Spacing = 8,
    Children =
    {
     new TextBlock
     {
      Text = $"Тег «{старое}» будет переписан во всех записях, где он есть. " +
       "Регистр прежнего не важен, новое — как напишете.",
      TextWrapping = Avalonia.Media.TextWrapping.Wrap,
      FontSize = 12.5,
      Opacity = 0.8,
     },
     поле,
     беда,
    },
   },
   PrimaryButtonText = "Переименовать",
   CloseButtonText = "Отмена",
   DefaultButton = FAContentDialogButton.Primary,
  };
  диалог.PrimaryButtonClick += async (_, событие) =>
  {
   // The deferral holds the dialog open while the awaited rename runs, and completing it in
   // finally releases the dialog even if the call throws.
   var отсрочка = событие.GetDeferral();
   try
   {
    var итог = await Занятость.ВОкне(поле, "Переименовываю тег…",
     () => модель.ПереименоватьТег((string)строка.Ключ, поле.Text ?? string.Empty), сказать: true);
    // A failed call sets Cancel, so the dialog stays open for another try.
    if (!итог.Удалось)
    {
     событие.Cancel = true;
     return;
    }
    // Подсказка от модели — диалог остаётся открытым, текст под полем
    var (_, подсказка) = итог.Значение;
    // A non-null hint from the model is shown in red under the field and the dialog stays open,
    // while a null hint lets it close.
    if (подсказка is not null)
    {
     беда.Text = подсказка;
     беда.IsVisible = true;
     событие.Cancel = true;
    }
   }
   finally { отсрочка.Complete(); }
  };
  await диалог.ShowAsync();
 }

 /// «↗» у тега — закрывает всплывающие окна и открывает тег в отчётах.
 private void ОткрытьТег(object? отправитель, RoutedEventArgs аргументы)
 {
  // Both the string key and the ГлавнаяМодель are required, and if either is missing the click
  // does nothing.
  if (отправитель is not Control { Tag: СтрокаВоронки { Ключ: string ключ } } ||
   TopLevel.GetTopLevel(this)?.DataContext is not ГлавнаяМодель модель)
   return;
  // Hiding the flyout of every descendant button closes the funnel popup before модель.ОткрытьТег
  // runs.
  foreach (var кнопка in this.GetVisualDescendants().OfType<Button>())
   кнопка.Flyout?.Hide();
  модель.ОткрытьТег(ключ);
 }

 private void ОтметитьПоТегу(object? отправитель, RoutedEventArgs аргументы)
 {
  // Marking needs an enclosing РазделРеестра, and outside one the click is ignored.
  if (отправитель is not Control { Tag: СтрокаВоронки { Ключ: string ключ } } ||
   this.FindAncestorOfType<РазделРеестра>() is not { } раздел)
   return;
  // Записи с тегом только отмечаются; что с ними делать — «Изменить отмеченные…»
  раздел.ОтметитьПоТегу(ключ);
 }

 private void УдалитьТег(object? отправитель, RoutedEventArgs аргументы)
 {
  if (отправитель is Control { Tag: СтрокаВоронки { Ключ: string } строка })
   _ = СпроситьУдаление(строка);
 }

 /// Подтверждение перед тем, как убрать тег из всех записей.
 private async Task СпроситьУдаление(СтрокаВоронки строка)
 {
  if (TopLevel.GetTopLevel(this)?.DataContext is not ГлавнаяМодель модель)
   return;
  var имя = Regex.Replace(строка.Подпись, @"\s\(\d+\)$", string.Empty);
  // Close is the default button here, so the highlighted choice is to cancel rather than to remove
  // the tag.
  var диалог = new FAContentDialog
  {
   Title = "Убрать тег из всех записей",
   Content = new TextBlock
   {
    Text = $"Тег «{имя}» уйдёт из примечаний всех записей, где он есть; " +
     "остальной текст останется. Переименование в уже существующий тег " +
     "сливает два тега в один.",
    TextWrapping = Avalonia.Media.TextWrapping.Wrap,
    MaxWidth = 380,
   },
   PrimaryButtonText = "Убрать",
   CloseButtonText = "Отмена",
   DefaultButton = FAContentDialogButton.Close,
  };
  // The removal runs only after the primary button, and closing or cancelling the dialog leaves
  // the tag untouched.
  if (await диалог.ShowAsync() == FAContentDialogResult.Primary)
   await Занятость.ВОкне(this, "Убираю тег…",
    () => модель.УдалитьТег((string)строка.Ключ), сказать: true);
 }
}
