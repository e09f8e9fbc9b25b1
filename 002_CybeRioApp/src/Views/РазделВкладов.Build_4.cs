/*
 * Builds one row of the deposits list in code: a bordered card with a five-column grid showing the
 * account name with the period dates under it, then the amount paid in, the amount withdrawn, the
 * interest growth and the yield. Each text is bound by property name, so its value comes from the
 * ЭлементВкладаVM in the row's data context. The double-tap handler comes from the root object of
 * the context made from the provider.
 */
namespace CybeRio.App.Views;
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CybeRio.App.ViewModels;
public partial class РазделВкладов : UserControl
{
  private partial class XamlClosure_45
  {
    public static object Build_4(IServiceProvider provider)
    {
      // The context is needed for ctx.RootObject, whose ОткрытьВкладДоходности method is attached
      // below as the double-tap handler.
      var ctx = CreateContext(provider);

      var карточка = new Border();
      карточка.Classes.Add("строкаВклада");
      карточка.Classes.Add("строкаОтчёта");
      // DoubleTapped is a bubbling routed event, so a double tap on any text cell inside the card
      // also reaches this handler.
      карточка.AddHandler(InputElement.DoubleTappedEvent, ctx.RootObject.ОткрытьВкладДоходности);
      карточка.Cursor = new Cursor(StandardCursorType.Hand);
      ToolTip.SetTip(карточка, "Двойной щелчок — вклад в «Счетах»");

      // The first column takes all width left after the four fixed columns (150+130+105+110 = 495
      // pixels), so on narrow rows only the name and dates shrink and get trimmed.
      var сетка = new Grid
      {
        ColumnDefinitions = new ColumnDefinitions("*,150,130,105,110")
      };
      карточка.Child = сетка;

      var заголовки = new StackPanel
      {
        Spacing = 1,
        VerticalAlignment = VerticalAlignment.Center
      };
      // With no Grid.SetColumn call, the stack stays in column 0, the star column.
      сетка.Children.Add(заголовки);

      var текстЗаголовка = new TextBlock
      {
        FontSize = 13.5,
        TextTrimming = TextTrimming.CharacterEllipsis
      };
      // The binding source is the row's data context, not ctx; nameof keeps the path in step if
      // the property is renamed.
      текстЗаголовка.Bind(TextBlock.TextProperty, new Binding(nameof(ЭлементВкладаVM.ИмяСчёта)));
      заголовки.Children.Add(текстЗаголовка);

      var текстПодписи = new TextBlock
      {
        FontSize = 12,
        TextTrimming = TextTrimming.CharacterEllipsis
      };
      текстПодписи.Bind(TextBlock.TextProperty, new Binding(nameof(ЭлементВкладаVM.ДатыПериодаПодписью)));
      текстПодписи.Classes.Add("тускло");
      текстПодписи.Classes.Add("сумма");
      заголовки.Children.Add(текстПодписи);

      var текстПополнили = new TextBlock
      {
        FontSize = 13,
        VerticalAlignment = VerticalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Right
      };
      Grid.SetColumn(текстПополнили, 1);
      текстПополнили.Bind(TextBlock.TextProperty, new Binding(nameof(ЭлементВкладаVM.ПоступилоИзСчетовСтрокой)));
      текстПополнили.Classes.Add("сумма");
      сетка.Children.Add(текстПополнили);

      var текстСняли = new TextBlock
      {
        FontSize = 13,
        VerticalAlignment = VerticalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Right
      };
      Grid.SetColumn(текстСняли, 2);
      текстСняли.Bind(TextBlock.TextProperty, new Binding(nameof(ЭлементВкладаVM.СнятоВПериодСтрокой)));
      текстСняли.Classes.Add("сумма");
      сетка.Children.Add(текстСняли);

      var текстПрирост = new TextBlock
      {
        FontSize = 13,
        FontWeight = FontWeight.SemiBold,
        VerticalAlignment = VerticalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Right
      };
      Grid.SetColumn(текстПрирост, 3);
      текстПрирост.Bind(TextBlock.TextProperty, new Binding(nameof(ЭлементВкладаVM.ПриростПоПроцентамСтрокой)));
      сетка.Children.Add(текстПрирост);

      var текстДоходность = new TextBlock
      {
        FontSize = 12.5,
        VerticalAlignment = VerticalAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Right,
        TextWrapping = TextWrapping.Wrap,
        TextAlignment = TextAlignment.Right
      };
      Grid.SetColumn(текстДоходность, 4);
      текстДоходность.Bind(TextBlock.TextProperty, new Binding(nameof(ЭлементВкладаVM.ДоходностьСтрокой)));
      // The yield cell shows only while УказанИтог is true; column 4 keeps its fixed 110 pixels
      // even when the cell is hidden.
      текстДоходность.Bind(IsVisibleProperty, new Binding(nameof(ЭлементВкладаVM.УказанИтог)));
      сетка.Children.Add(текстДоходность);

      // The card is returned as object, with the grid and all its cells attached as its child.
      return карточка;
    }
  }
}
