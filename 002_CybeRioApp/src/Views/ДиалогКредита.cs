namespace CybeRio.App.Views;
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;
#nullable disable

public partial class ДиалогКредита: Avalonia.Controls.UserControl
{
  public ДиалогКредита() => InitializeComponent();
  private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
  public static async Task<ОткрытыйКредит>
  Показать(Func<КонтекстБазы> создатьКонтекст, Action<КредитМодель> настроить = null)
  {
    using КонтекстБазы база = создатьКонтекст();
    var мастер = new КредитМодель(база);
    настроить?.Invoke(мастер);
    var вид = new ДиалогКредита
    {
      DataContext = мастер,
    };
    var заведение = new ЗаведениеКредита { вид = вид, мастер = мастер };
    var диалог = new FAContentDialog
    {
      Title = "Кредит с графиком платежей",
      Content = вид,
      PrimaryButtonText = "Завести кредит",
      CloseButtonText = "Отмена",
      DefaultButton = FAContentDialogButton.Primary,
      Resources =
      {
        ["ContentDialogMaxWidth"] = (double)840,
      },
    };
#if ПОВТОР // другая версия (Проверить/Открыть); в сборке — ЗаведениеКредита (ДиалогКредита.ШаблонСтрокиПлатежа.cs)
    ОткрытыйКредит заведён = null;
    // Clicking the primary button when the form fails validation sets Cancel, so the dialog stays
    // open for correction; no loan is created.
    диалог.PrimaryButtonClick += (отправитель, аргументы) =>
    {
      if(!мастер.Проверить())
        аргументы.Cancel = true;
      else
      {
        // Decimal precision is limited to 15 only while the loan is created, and the finally block
        // always restores the previous setting, even if Открыть throws.
        var старые = DecimalArithmetic.ОграничитьТочность(15);
        ОткрытыйКредит открыт;
        try
        {
          открыт = мастер.Открыть();
        }
        finally
        {
          DecimalArithmetic.ВернутьТочность(старые);
        }
        // The result is stored here and returned only when the dialog ends with Primary; cancel or
        // close returns null.
        заведён = открыт;
      }
    };
    диалог.Closing += (_, _) => ВыборВДереве.ЗакрытьРаскрытый();
#endif
    диалог.PrimaryButtonClick += заведение.Нажалось_подтвердить;
    диалог.Closed += заведение.ПослеЗакрытия;
    диалог.Opened += async (_, _) =>
    {
      // Yielding lets the opened dialog finish its own focus handling first, so the amount field
      // keeps focus.
      await Task.Yield();
      вид.ЗабратьФокус();
    };
    var ответ = await диалог.ShowAsync();
    return ответ == FAContentDialogResult.Primary ? заведение.заведён : null;
  }

  public void ЗабратьФокус() => this.FindControl<TextBox>("ПолеСуммыКредита")?.Focus();
  private void ВExcel(object отправитель, RoutedEventArgs аргументы)
  {
    if(DataContext is not КредитМодель модель
      || модель.КнигаГрафика() is not { } книга) return;
    КнигаКредита.Сохранить(this, книга, модель.ИмяФайла, модель.ПроКнигуИтог);
  }
  private void ОткрытьКнигу(object отправитель, RoutedEventArgs аргументы)
  {
    if(DataContext is not КредитМодель модель
      || модель.ПутьКниги is not { } путь) return;
    // Opening failure does not undo the save; the message only tells the user to open the file by
    // hand.
    if(ГотоваяКнига.ОткрытьМолча(путь) is {} ошибка)
      модель.ПроКнигу =
        "Файл сохранён, но открыть его не вышло: "
        + ошибка + " Откройте его сами из папки.";
  }
}
