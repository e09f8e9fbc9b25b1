/*
 * Builds two row layouts for РазделПитомцев. Build_12 returns a three-column grid of text blocks
 * bound to properties of the current data item. Build_13 returns a grid with a full-width open
 * button and a small remove button for a document item. Both methods create a context from the
 * service provider whose root object is the РазделПитомцев control, and pass every compiled
 * binding through Привязать. Click handlers are methods on that root control.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CompiledAvaloniaXaml;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

public partial class РазделПитомцев : UserControl
{
  private partial class XamlClosure_57
  {
    public static object Build_12(global::System.IServiceProvider prov)
    {
      XamlIlContext.Context<РазделПитомцев> context = CreateContext(prov);
      // The first column takes the remaining width, the second sizes to its text, and the third is
      // fixed at 44 units, so the right-hand text lines up across rows whatever the other values'
      // lengths.
      var grid = new Grid
      {
        ColumnDefinitions = new ColumnDefinitions("*,Auto,44"),
        Margin = new Thickness(0.0, 1.0, 0.0, 1.0),
      };

      var textBlock1 = new TextBlock
      {
        FontSize = 12.5,
        TextTrimming = TextTrimming.CharacterEllipsis,
      };
      grid.Children.Add(textBlock1);
      // Long text is cut with an ellipsis rather than pushing into the Auto and fixed columns
      // beside it.
      textBlock1.Bind(TextBlock.TextProperty, Привязать(context, new CompiledBindingExtension(Путь(XamlIlHelpers.agpt())), TextBlock.TextProperty));

      var textBlock2 = new TextBlock();
      grid.Children.Add(textBlock2);
      Grid.SetColumn(textBlock2, 1);
      textBlock2.Bind(TextBlock.TextProperty, Привязать(context, new CompiledBindingExtension(Путь(XamlIlHelpers.agpw())), TextBlock.TextProperty));
      textBlock2.Classes.Add("число");

      var textBlock3 = new TextBlock
      {
        FontSize = 11.0,
        HorizontalAlignment = HorizontalAlignment.Right,
        VerticalAlignment = VerticalAlignment.Center,
      };
      grid.Children.Add(textBlock3);
      Grid.SetColumn(textBlock3, 2);
      textBlock3.Bind(TextBlock.TextProperty, Привязать(context, new CompiledBindingExtension(Путь(XamlIlHelpers.agpz())), TextBlock.TextProperty));
      // Column 2 is right-aligned so short values sit against the row's right edge inside the
      // fixed 44-unit cell.
      textBlock3.Classes.Add("тускло");

      return grid;
    }

    public static object Build_13(global::System.IServiceProvider prov)
    {
      XamlIlContext.Context<РазделПитомцев> context = CreateContext(prov);
      // Column 0 holds the stretched open button; column 1 is 26 units wide and holds the 22×22
      // remove button, leaving a small gap beside it.
      var grid = new Grid
      {
        ColumnDefinitions = new ColumnDefinitions("*,26"),
        Margin = new Thickness(0.0, 1.0, 0.0, 1.0),
      };

      var button1 = new Button
      {
        Padding = new Thickness(0.0, 3.0, 0.0, 3.0),
        Cursor = new Cursor(StandardCursorType.Hand),
        Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
        BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0),
        HorizontalAlignment = HorizontalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
      };
      grid.Children.Add(button1);
      Grid.SetColumn(button1, 0);
      button1.Click += context.RootObject.ОткрытьДокумент;
      // A compiled binding with no path targets the data context itself, so the button's Tag holds
      // the whole row item rather than one of its properties.
      button1.Bind(Control.TagProperty, Привязать(context, new CompiledBindingExtension(), Control.TagProperty));
      ToolTip.SetTip(button1, "Открыть");

      var содержимое = new Grid
      {
        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
      };
      button1.Content = содержимое;

      var значок = new Значок
      {
        Размер = 13.0,
        Что = Значки.Скрепка,
        Opacity = 0.7,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(0.0, 0.0, 7.0, 0.0),
      };
      содержимое.Children.Add(значок);
      Grid.SetColumn(значок, 0);
      // The target property is set only around ProvideValue so the dynamic resource knows which
      // property it serves, then cleared so no later lookup sees a stale target.
      context.ProvideTargetProperty = Значок.КистьProperty;
      BindingBase кисть = new DynamicResourceExtension("Текст").ProvideValue(context);
      context.ProvideTargetProperty = null;
      // Binding to the "Текст" resource dynamically lets the icon's brush follow a resource change
      // after the row is built.
      значок.Bind(Значок.КистьProperty, кисть);

      var textBlock1 = new TextBlock
      {
        FontSize = 12.5,
        TextTrimming = TextTrimming.CharacterEllipsis,
        VerticalAlignment = VerticalAlignment.Center,
      };
      содержимое.Children.Add(textBlock1);
      Grid.SetColumn(textBlock1, 1);
      textBlock1.Bind(TextBlock.TextProperty, Привязать(context, new CompiledBindingExtension(Путь(XamlIlHelpers.alat())), TextBlock.TextProperty));

      var textBlock2 = new TextBlock
      {
        FontSize = 11.0,
        VerticalAlignment = VerticalAlignment.Center,
        Margin = new Thickness(8.0, 0.0, 0.0, 0.0),
      };
      содержимое.Children.Add(textBlock2);
      Grid.SetColumn(textBlock2, 2);
      textBlock2.Bind(TextBlock.TextProperty, Привязать(context, new CompiledBindingExtension(Путь(XamlIlHelpers.alaw())), TextBlock.TextProperty));
      textBlock2.Classes.Add("тускло");

      var button2 = new Button
      {
        Content = "✕",
        Padding = new Thickness(0.0, 0.0, 0.0, 0.0),
        Width = 22.0,
        Height = 22.0,
        Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
        BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0),
        FontSize = 11.0,
        HorizontalAlignment = HorizontalAlignment.Right,
      };
      grid.Children.Add(button2);
      Grid.SetColumn(button2, 1);
      // The remove button is a sibling of the open button in the outer grid, not inside it, so a
      // click here does not raise ОткрытьДокумент.
      button2.Click += context.RootObject.УбратьДокумент;
      // As with the open button, Tag is bound to the row item itself through an empty path.
      button2.Bind(Control.TagProperty, Привязать(context, new CompiledBindingExtension(), Control.TagProperty));
      ToolTip.SetTip(button2, "Убрать документ");

      return grid;
    }

    /// <summary>
    /// Produces a one-step path that reads the given property through an INotifyPropertyChanged
    /// accessor, so the bound text refreshes when the item raises a change for that property.
    /// </summary>
    private static CompiledBindingPath Путь(IPropertyInfo свойство)
    {
      return new CompiledBindingPathBuilder()
        .Property(свойство, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
        .Build();
    }

    private static CompiledBinding Привязать(XamlIlContext.Context<РазделПитомцев> context, CompiledBindingExtension привязка, AvaloniaProperty цель)
    {
      // The context is shared by every binding in a build, so the target is set just for this
      // ProvideValue call and reset to null afterward.
      context.ProvideTargetProperty = цель;
      CompiledBinding результат = привязка.ProvideValue(context);
      context.ProvideTargetProperty = null;
      return результат;
    }
  }
}
