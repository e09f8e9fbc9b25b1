/*
 * Sets up the application's whole appearance in code: Populate names the app, installs the
 * FluentAvalonia theme with a fixed accent colour, adds a long ordered list of styles keyed on
 * style classes and pseudo-classes, and finally assigns a resource dictionary holding a Light and
 * a Dark set of values. Every colour setter goes through Ресурс, a dynamic resource lookup, so the
 * styles can be registered before the dictionary exists and still pick up the value for the
 * current variant, switching when the variant changes. Тема pairs the keys in КлючиТемы with
 * builder delegates by position and defers each build until that key is first looked up. Шаблон,
 * Ушки and Сегменты are small helpers that keep the template setters and selector chains short.
 * Within the style list, a later entry wins over an earlier one that sets the same property, so
 * the order of additions is part of the behaviour.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;
using FluentAvalonia.Styling;
using CybeRio.App.Views;

namespace CybeRio.App {
    public partial class App : Application {
        /// <summary>
        /// Resource keys defined for each theme variant, 30 in all. Тема pairs entry i with the
        /// builder at index i, so both builder arrays in Populate must list their 30 builders in
        /// this same order. Inserting a key here without inserting a builder at the same position
        /// in both arrays shifts every later value onto the wrong key, and a builder array shorter
        /// than this list throws IndexOutOfRangeException.
        /// </summary>
        private static readonly string[] КлючиТемы = {
            "ФонОкна", "ФонПанели", "ФонГруппы", "Черта", "Текст", "ТекстТусклый", "ТекстСлабый",
            "Акцент", "АкцентФон", "Найдено", "Приход", "Минус", "РасходМягкий", "ФонВыходного",
            "СтрокаВыходного", "ПилюляВыходного", "ПилюляПоры", "ФонВыбранной", "Внимание", "ФонПоры",
            "ФонЗавтра", "ФонЛенты", "ЧертаЛенты", "ФонРасхода", "ФонДохода", "ФонПеревода",
            "БлокРасходаА", "БлокРасходаБ", "БлокДоходаА", "БлокДоходаБ"
        };

        /// <summary>
        /// Wraps a key in a dynamic resource reference. Unlike a one-time lookup, the setter keeps
        /// following the key, so when the effective theme variant flips between Light and Dark the
        /// styled property re-reads its value from the matching theme dictionary built at the end
        /// of Populate.
        /// </summary>
        private static DynamicResourceExtension Ресурс(string ключ) => new DynamicResourceExtension(ключ);

        /// <summary>
        /// Creates a fresh hand cursor on every call, so each style that uses it gets its own
        /// Cursor instance.
        /// </summary>
        private static Cursor Рука() => new Cursor(StandardCursorType.Hand);

        /// <summary>
        /// Turns a builder delegate into a control template. Both template arguments are ignored,
        /// and each time the template is applied the builder runs again with the captured
        /// провайдер, giving every templated control its own tree. The result is cast to Control,
        /// so a builder that returns anything else throws InvalidCastException when the template is
        /// first applied.
        /// </summary>
        private static IControlTemplate Шаблон(Func<IServiceProvider, object> построить, IServiceProvider провайдер) =>
            new FuncControlTemplate((_, _) => (Control)построить(провайдер));

        /// <summary>
        /// Selects RadioButton controls that are direct children of a ПолосаВкладок in the :ушки
        /// state; the leading colon makes Class match a pseudo-class rather than a style class.
        /// Callers append further pseudo-classes or template parts to this chain, so every ушки
        /// rule below starts from the same base.
        /// </summary>
        private static Selector Ушки(Selector? x) =>
            x.OfType<ПолосаВкладок>().Class(":ушки").Child().OfType<RadioButton>();

        /// <summary>
        /// Same pattern as Ушки, for RadioButton children of a ГруппаВыбора in its :сегменты state;
        /// all the segment rules below start from this chain.
        /// </summary>
        private static Selector Сегменты(Selector? x) =>
            x.OfType<ГруппаВыбора>().Class(":сегменты").Child().OfType<RadioButton>();

        /// <summary>
        /// Builds one theme-variant dictionary. Setting Key through IThemeVariantProvider tags the
        /// dictionary with its variant. Each key is registered with AddDeferred, so its builder
        /// runs only when that key is first looked up, not while Populate runs; a Dark value, for
        /// example, is not built until something asks for it under the Dark variant.
        /// </summary>
        private static ResourceDictionary Тема(ThemeVariant тема, Func<IServiceProvider, object>[] построители, IServiceProvider провайдер) {
            var словарь = new ResourceDictionary();
            ((IThemeVariantProvider)словарь).Key = тема;
            for (var i = 0; i < КлючиТемы.Length; i++) {
                // Copying the element into a per-iteration local matters: the lambda below runs
                // later, and a for-loop variable is one variable shared by all iterations, so
                // reading построители[i] inside the lambda would see i equal to КлючиТемы.Length
                // and throw.
                var построить = построители[i];
                словарь.AddDeferred(КлючиТемы[i], _ => построить(провайдер));
            }
            return словарь;
        }

        /// <summary>
        /// Fills the given App with its name, theme, styles and resources. serviceProvider is
        /// handed on to every template and resource builder, which receive it only when they
        /// eventually run, after Populate has returned.
        /// </summary>
        private static void Populate(IServiceProvider serviceProvider, App app) {
            app.Name = "Домашние финансы";
            // Default lets the effective variant follow the platform, which in turn decides
            // whether the Light or the Dark dictionary below supplies the dynamic resources.
            app.RequestedThemeVariant = ThemeVariant.Default;

            var стили = app.Styles;
            // The base theme goes in first, so every style added after it to the same collection
            // takes precedence over the theme's own styles wherever both set the same property.
            стили.Add(new FluentAvaloniaTheme {
                PreferSystemTheme = false,
                CustomAccentColor = Color.FromUInt32(0xFF2C5F4F)
            });

            // Every TextBlock gets the Текст brush from a style. A style value outranks an
            // inherited one, so text inside a control does not follow that control's Foreground;
            // this is why later rules for tooltips, tabs and segments target the TextBlock itself
            // instead of only the host control.
            стили.Add(new Style(x => x.OfType<TextBlock>()) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Текст")) }
            });
            // When a window or other top level carries the итогиСкрыты class, every descendant
            // control marked сумма is blurred with radius 24, hiding the amounts without removing
            // them from layout. Adding or removing that one class on the top level toggles all of
            // them at once.
            стили.Add(new Style(x => x.Is<TopLevel>().Class("итогиСкрыты").Descendant().Is<Control>().Class("сумма")) {
                Setters = { new Setter(Visual.EffectProperty, new BlurEffect { Radius = 24 }) }
            });
            // Tooltips take panel, text and border brushes from the theme dictionaries, so they
            // switch with the variant like the rest of the UI.
            стили.Add(new Style(x => x.OfType<ToolTip>()) {
                Setters = {
                    new Setter(TemplatedControl.BackgroundProperty, Ресурс("ФонПанели")),
                    new Setter(TemplatedControl.ForegroundProperty, Ресурс("Текст")),
                    new Setter(TemplatedControl.BorderBrushProperty, Ресурс("Черта")),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1))
                }
            });
            // Tooltip text is covered in two ways: explicit TextBlock content through this rule,
            // and content shown by the template's ContentPresenter through the next one, whose
            // Foreground is set directly.
            стили.Add(new Style(x => x.OfType<ToolTip>().Descendant().OfType<TextBlock>()) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Текст")) }
            });
            стили.Add(new Style(x => x.OfType<ToolTip>().Template().OfType<ContentPresenter>()) {
                Setters = { new Setter(ContentPresenter.ForegroundProperty, Ресурс("Текст")) }
            });

            // Runs marked копейки are set to normal weight. The rules that follow size and tint
            // them according to a class on some ancestor control; the ancestor need not be the
            // direct parent, since Descendant matches at any depth.
            стили.Add(new Style(x => x.OfType<Run>().Class("копейки")) {
                Setters = { new Setter(TextElement.FontWeightProperty, FontWeight.Normal) }
            });
            // The sizes depend on order: under an ancestor with both дробьМелко and дробьКрупнее a
            // копейки run ends up at 12, because the дробьКрупнее rule is added later and wins.
            стили.Add(new Style(x => x.Is<Control>().Class("дробьМелко").Descendant().OfType<Run>().Class("копейки")) {
                Setters = { new Setter(TextElement.FontSizeProperty, 10.5) }
            });
            стили.Add(new Style(x => x.Is<Control>().Class("дробьКрупнее").Descendant().OfType<Run>().Class("копейки")) {
                Setters = { new Setter(TextElement.FontSizeProperty, 12d) }
            });
            // дробьТише alone gives ТекстСлабый; the two rules after it are added later and
            // replace that with ТекстТусклый when the same control also has дробьКрупнее or
            // дробьВровень.
            стили.Add(new Style(x => x.Is<Control>().Class("дробьТише").Descendant().OfType<Run>().Class("копейки")) {
                Setters = { new Setter(TextElement.ForegroundProperty, Ресурс("ТекстСлабый")) }
            });
            // Chained Class calls test the same control, so дробьТише and дробьКрупнее must sit on
            // one ancestor; split across two ancestors, the run keeps ТекстСлабый.
            стили.Add(new Style(x => x.Is<Control>().Class("дробьТише").Class("дробьКрупнее").Descendant().OfType<Run>().Class("копейки")) {
                Setters = { new Setter(TextElement.ForegroundProperty, Ресурс("ТекстТусклый")) }
            });
            стили.Add(new Style(x => x.Is<Control>().Class("дробьТише").Class("дробьВровень").Descendant().OfType<Run>().Class("копейки")) {
                Setters = { new Setter(TextElement.ForegroundProperty, Ресурс("ТекстТусклый")) }
            });
            // копейкиКапитала runs get their own sizes: 14 under дробьМелко, and 13 when the run
            // also has плитка, because the next rule comes later and overrides the 14.
            стили.Add(new Style(x => x.Is<Control>().Class("дробьМелко").Descendant().OfType<Run>().Class("копейкиКапитала")) {
                Setters = { new Setter(TextElement.FontSizeProperty, 14d) }
            });
            стили.Add(new Style(x => x.Is<Control>().Class("дробьМелко").Descendant().OfType<Run>().Class("копейкиКапитала").Class("плитка")) {
                Setters = { new Setter(TextElement.FontSizeProperty, 13d) }
            });
            // Added after both дробьМелко rules, so a копейкиКапитала run under an ancestor that
            // holds both дробьМелко and дробьКрупнее gets 19, whether or not it has плитка.
            стили.Add(new Style(x => x.Is<Control>().Class("дробьКрупнее").Descendant().OfType<Run>().Class("копейкиКапитала")) {
                Setters = { new Setter(TextElement.FontSizeProperty, 19d) }
            });

            // Headings marked шапка are small, semi-bold and dimmed; adding фильтр, matched by the
            // next rule, overrides both colour and weight with the accent brush and bold.
            стили.Add(new Style(x => x.OfType<TextBlock>().Class("шапка")) {
                Setters = {
                    new Setter(TextBlock.FontSizeProperty, 11d),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                    new Setter(TextBlock.ForegroundProperty, Ресурс("ТекстСлабый"))
                }
            });
            стили.Add(new Style(x => x.OfType<TextBlock>().Class("шапка").Class("фильтр")) {
                Setters = {
                    new Setter(TextBlock.ForegroundProperty, Ресурс("Акцент")),
                    new Setter(TextBlock.FontWeightProperty, FontWeight.Bold)
                }
            });
            // A ComboBox with группы keeps a 28-unit left padding; with наложен the next rule also
            // widens the right padding to 26 and switches to accent colours. The воронкаГрупп icon
            // rules react to their own наложен class, so the class has to be set on the icon as
            // well as on the box for both to change.
            стили.Add(new Style(x => x.OfType<ComboBox>().Class("группы")) {
                Setters = {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(28, 0, 4, 0)),
                    new Setter(ComboBox.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                }
            });
            стили.Add(new Style(x => x.OfType<ComboBox>().Class("группы").Class("наложен")) {
                Setters = {
                    new Setter(TemplatedControl.BackgroundProperty, Ресурс("АкцентФон")),
                    new Setter(TemplatedControl.BorderBrushProperty, Ресурс("Акцент")),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(28, 0, 26, 0))
                }
            });
            стили.Add(new Style(x => x.OfType<Значок>().Class("воронкаГрупп")) {
                Setters = { new Setter(Значок.КистьProperty, Ресурс("ТекстТусклый")) }
            });
            стили.Add(new Style(x => x.OfType<Значок>().Class("воронкаГрупп").Class("наложен")) {
                Setters = { new Setter(Значок.КистьProperty, Ресурс("Акцент")) }
            });
            // A round 20×20 reset button: CornerRadius 10 is half the side, so the corners meet
            // into a circle. It is aligned right with a 30-unit right margin and shows a hand
            // cursor.
            стили.Add(new Style(x => x.OfType<Button>().Class("сбросГруппы")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 20d),
                    new Setter(Layoutable.HeightProperty, 20d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                    new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(10)),
                    new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Right),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 30, 0)),
                    new Setter(InputElement.CursorProperty, Рука()),
                    new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                    new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                }
            });

            // Colour-only classes for text; each maps a class straight to one theme brush.
            стили.Add(new Style(x => x.OfType<TextBlock>().Class("тускло")) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("ТекстТусклый")) }
            });
            стили.Add(new Style(x => x.OfType<TextBlock>().Class("приход")) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Приход")) }
            });
            стили.Add(new Style(x => x.OfType<TextBlock>().Class("тёплыйРасход")) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("РасходМягкий")) }
            });

            // Every TextBox gets the attached МенюПоля.ПоРусски flag from this one style,
            // including the TextBox controls inside other controls' templates such as autocomplete
            // boxes and date pickers.
            стили.Add(new Style(x => x.OfType<TextBox>()) {
                Setters = { new Setter(МенюПоля.ПоРусскиProperty, true) }
            });
            // The 38 minimum height is set on both the AutoCompleteBox and the TextBox inside its
            // template; the строка rules further down reset both to 0, because clearing only the
            // outer box would leave the inner TextBox holding the control at 38.
            стили.Add(new Style(x => x.OfType<AutoCompleteBox>()) {
                Setters = { new Setter(Layoutable.MinHeightProperty, 38d) }
            });
            стили.Add(new Style(x => x.OfType<Значок>().Class("уголокСписка")) {
                Setters = { new Setter(Значок.КистьProperty, Ресурс("ТекстТусклый")) }
            });
            стили.Add(new Style(x => x.OfType<AutoCompleteBox>().Template().OfType<TextBox>()) {
                Setters = {
                    new Setter(Layoutable.MinHeightProperty, 38d),
                    new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center)
                }
            });
            // Wrapping, top alignment and a 92 height cap apply only when one box carries both
            // многострочное and длинное.
            стили.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("многострочное").Class("длинное").Template().OfType<TextBox>()) {
                Setters = {
                    new Setter(TextBox.TextWrappingProperty, TextWrapping.Wrap),
                    new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Top),
                    new Setter(Layoutable.MaxHeightProperty, 92d)
                }
            });
            стили.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("строка")) {
                Setters = { new Setter(Layoutable.MinHeightProperty, 0d) }
            });
            стили.Add(new Style(x => x.OfType<AutoCompleteBox>().Class("строка").Template().OfType<TextBox>()) {
                Setters = { new Setter(Layoutable.MinHeightProperty, 0d) }
            });
            // Date pickers are fixed at the same 38 height as the text inputs, and every one gets
            // the КнопкаСегодня.Если flag.
            стили.Add(new Style(x => x.OfType<CalendarDatePicker>()) {
                Setters = {
                    new Setter(Layoutable.HeightProperty, 38d),
                    new Setter(CalendarDatePicker.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                    new Setter(КнопкаСегодня.ЕслиProperty, true)
                }
            });
            // The inner TextBox of each date picker also gets an input mask and the
            // ВыделениеПоЩелчку flag through attached properties, so every CalendarDatePicker in
            // the app shares them.
            стили.Add(new Style(x => x.OfType<CalendarDatePicker>().Template().OfType<TextBox>()) {
                Setters = {
                    new Setter(Layoutable.HeightProperty, 38d),
                    new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                    new Setter(МаскаВвода.МаскаProperty, "00.00.0000"),
                    new Setter(ВыделениеПоЩелчку.ЕслиProperty, true)
                }
            });

            // Pill-shaped chip: Height 26 with CornerRadius 13 rounds each end into a half circle.
            // MinHeight is zeroed because layout never makes an element smaller than its
            // MinHeight, so any larger minimum from the base theme would override the fixed 26.
            стили.Add(new Style(x => x.OfType<Button>().Class("чип")) {
                Setters = {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(10, 3, 10, 3)),
                    new Setter(Layoutable.MinHeightProperty, 0d),
                    new Setter(Layoutable.HeightProperty, 26d),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(13)),
                    new Setter(TemplatedControl.BackgroundProperty, Ресурс("ФонГруппы")),
                    new Setter(TemplatedControl.BorderBrushProperty, Ресурс("Черта")),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1))
                }
            });
            // The hover colour is set on the ContentPresenter inside the button template rather
            // than on the Button, so it reaches the element inside the template instead of the
            // Button's own Background.
            стили.Add(new Style(x => x.OfType<Button>().Class("чип").Class(":pointerover").Template().OfType<ContentPresenter>()) {
                Setters = { new Setter(ContentPresenter.BackgroundProperty, Ресурс("АкцентФон")) }
            });
            // тихийЧип clears the chip's resting background; it is added after the чип rule, which
            // is what lets Transparent replace ФонГруппы.
            стили.Add(new Style(x => x.OfType<Button>().Class("чип").Class("тихийЧип")) {
                Setters = { new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent) }
            });
            // Compact level buttons with accent text; текущий, added next, marks the current one
            // with the accent background and semi-bold text.
            стили.Add(new Style(x => x.OfType<Button>().Class("уровень")) {
                Setters = {
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(6, 1, 6, 1)),
                    new Setter(Layoutable.MinHeightProperty, 0d),
                    new Setter(Layoutable.MinWidthProperty, 22d),
                    new Setter(TemplatedControl.FontSizeProperty, 11.5),
                    new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(4)),
                    new Setter(TemplatedControl.ForegroundProperty, Ресурс("Акцент")),
                    new Setter(InputElement.CursorProperty, Рука()),
                    new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center)
                }
            });
            стили.Add(new Style(x => x.OfType<Button>().Class("уровень").Class("текущий")) {
                Setters = {
                    new Setter(TemplatedControl.BackgroundProperty, Ресурс("АкцентФон")),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold)
                }
            });
            // Star buttons are fully transparent by default but keep their 24×24 slot, so rows do
            // not shift when they appear. They show at 0.55 while the pointer is over an enclosing
            // Border.строка or ListBoxItem, and because the вкл rule is added last, a switched-on
            // star stays at full opacity even during hover.
            стили.Add(new Style(x => x.OfType<Button>().Class("звезда")) {
                Setters = {
                    new Setter(Layoutable.WidthProperty, 24d),
                    new Setter(Layoutable.HeightProperty, 24d),
                    new Setter(Layoutable.MinHeightProperty, 0d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                    new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
                    new Setter(Visual.OpacityProperty, 0d)
                }
            });
            стили.Add(new Style(x => x.OfType<Border>().Class("строка").Class(":pointerover").Descendant().OfType<Button>().Class("звезда")) {
                Setters = { new Setter(Visual.OpacityProperty, 0.55) }
            });
            стили.Add(new Style(x => x.OfType<ListBoxItem>().Class(":pointerover").Descendant().OfType<Button>().Class("звезда")) {
                Setters = { new Setter(Visual.OpacityProperty, 0.55) }
            });
            стили.Add(new Style(x => x.OfType<Button>().Class("звезда").Class("вкл")) {
                Setters = { new Setter(Visual.OpacityProperty, 1d) }
            });

            // Rounded blocks with a ФонГруппы background; the four classes after it swap only the
            // background for расходА, расходБ, доходА and доходБ, keeping corner radius and
            // padding from here.
            стили.Add(new Style(x => x.OfType<Border>().Class("блок")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, Ресурс("ФонГруппы")),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(8)),
                    new Setter(Decorator.PaddingProperty, new Thickness(12, 8, 12, 8))
                }
            });
            стили.Add(new Style(x => x.OfType<Border>().Class("блок").Class("расходА")) {
                Setters = { new Setter(Border.BackgroundProperty, Ресурс("БлокРасходаА")) }
            });
            стили.Add(new Style(x => x.OfType<Border>().Class("блок").Class("расходБ")) {
                Setters = { new Setter(Border.BackgroundProperty, Ресурс("БлокРасходаБ")) }
            });
            стили.Add(new Style(x => x.OfType<Border>().Class("блок").Class("доходА")) {
                Setters = { new Setter(Border.BackgroundProperty, Ресурс("БлокДоходаА")) }
            });
            стили.Add(new Style(x => x.OfType<Border>().Class("блок").Class("доходБ")) {
                Setters = { new Setter(Border.BackgroundProperty, Ресурс("БлокДоходаБ")) }
            });
            стили.Add(new Style(x => x.OfType<TextBlock>().Class("минус")) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Минус")) }
            });
            стили.Add(new Style(x => x.OfType<TextBlock>().Class("плюс")) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Приход")) }
            });

            // Tabs marked вкладка get the template from XamlClosure_1.Build_1 through Шаблон. The
            // :checked rule further down finds its highlight by the name ПолосаВкладки inside this
            // template, so the name in the template and in that selector must stay the same.
            стили.Add(new Style(x => x.OfType<RadioButton>().Class("вкладка")) {
                Setters = {
                    new Setter(InputElement.CursorProperty, Рука()),
                    new Setter(TemplatedControl.TemplateProperty, Шаблон(XamlClosure_1.Build_1, serviceProvider))
                }
            });
            стили.Add(new Style(x => x.OfType<RadioButton>().Class("вкладка").Descendant().OfType<TextBlock>()) {
                Setters = {
                    new Setter(TextBlock.ForegroundProperty, Ресурс("ТекстТусклый")),
                    new Setter(TextBlock.FontSizeProperty, 13.5)
                }
            });
            стили.Add(new Style(x => x.OfType<RadioButton>().Class("вкладка").Class(":pointerover")) {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, Ресурс("Текст")) }
            });
            // A checked tab becomes semi-bold with Текст foreground, and the next rule paints its
            // ПолосаВкладки Border with the accent brush.
            стили.Add(new Style(x => x.OfType<RadioButton>().Class("вкладка").Class(":checked")) {
                Setters = {
                    new Setter(TemplatedControl.ForegroundProperty, Ресурс("Текст")),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold)
                }
            });
            стили.Add(new Style(x => x.OfType<RadioButton>().Class("вкладка").Class(":checked").Template().OfType<Border>().Name("ПолосаВкладки")) {
                Setters = { new Setter(Border.BackgroundProperty, Ресурс("Акцент")) }
            });

            // In the :ушки state the strip gets a -1 bottom margin, which lets it extend one unit
            // into whatever lies below it, and its ЧертаУшек property follows the Черта brush.
            стили.Add(new Style(x => x.OfType<ПолосаВкладок>().Class(":ушки")) {
                Setters = {
                    new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, -1)),
                    new Setter(ПолосаВкладок.ЧертаУшекProperty, Ресурс("Черта"))
                }
            });
            // Base look for each tab in the ушки layout: minimum sizes and padding zeroed, bottom
            // alignment, dimmed text, and the Build_2 template instead of the вкладка one. The
            // rules after this one layer hover and checked states on top of it.
            стили.Add(new Style(x => Ушки(x)) {
                Setters = {
                    new Setter(InputElement.CursorProperty, Рука()),
                    new Setter(Layoutable.MinWidthProperty, 0d),
                    new Setter(Layoutable.MinHeightProperty, 0d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Bottom),
                    new Setter(TemplatedControl.ForegroundProperty, Ресурс("ТекстТусклый")),
                    new Setter(TemplatedControl.TemplateProperty, Шаблон(XamlClosure_1.Build_2, serviceProvider))
                }
            });
            стили.Add(new Style(x => Ушки(x).Class(":pointerover")) {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, Ресурс("Текст")) }
            });
            стили.Add(new Style(x => Ушки(x).Class(":checked")) {
                Setters = {
                    new Setter(TemplatedControl.ForegroundProperty, Ресурс("Текст")),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.SemiBold)
                }
            });
            // Hover and checked states also set the TextBlock child of the template's
            // ContentPresenter directly, since a TextBlock styled on its own does not take the
            // RadioButton's Foreground.
            стили.Add(new Style(x => Ушки(x).Class(":pointerover").Template().OfType<ContentPresenter>().Child().OfType<TextBlock>()) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Текст")) }
            });
            стили.Add(new Style(x => Ушки(x).Class(":checked").Template().OfType<ContentPresenter>().Child().OfType<TextBlock>()) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Текст")) }
            });
            // ФонУшка and Ушко are Border elements looked up by name in the Build_2 template.
            // Resting tabs show ФонУшка in Черта at 0.55 opacity; hover raises it to 1, and the
            // checked rule, added later, also switches it to ФонПанели, so a checked tab keeps
            // that look while hovered.
            стили.Add(new Style(x => Ушки(x).Template().OfType<Border>().Name("ФонУшка")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, Ресурс("Черта")),
                    new Setter(Visual.OpacityProperty, 0.55),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(6, 6, 0, 0))
                }
            });
            // Ушко has no bottom border (thickness 1,1,1,0) and only its top corners rounded; its
            // border brush is set only in the checked state, by a rule further down.
            стили.Add(new Style(x => Ушки(x).Template().OfType<Border>().Name("Ушко")) {
                Setters = {
                    new Setter(Decorator.PaddingProperty, new Thickness(8, 6, 8, 7)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1, 1, 1, 0)),
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(6, 6, 0, 0))
                }
            });
            // The strip that вкладка tabs use as a highlight is hidden in this layout wherever the
            // template has a Border of that name.
            стили.Add(new Style(x => Ушки(x).Template().OfType<Border>().Name("ПолосаВкладки")) {
                Setters = { new Setter(Visual.IsVisibleProperty, false) }
            });
            стили.Add(new Style(x => Ушки(x).Class(":pointerover").Template().OfType<Border>().Name("ФонУшка")) {
                Setters = { new Setter(Visual.OpacityProperty, 1d) }
            });
            стили.Add(new Style(x => Ушки(x).Class(":checked").Template().OfType<Border>().Name("ФонУшка")) {
                Setters = {
                    new Setter(Border.BackgroundProperty, Ресурс("ФонПанели")),
                    new Setter(Visual.OpacityProperty, 1d)
                }
            });
            стили.Add(new Style(x => Ушки(x).Class(":checked").Template().OfType<Border>().Name("Ушко")) {
                Setters = { new Setter(Border.BorderBrushProperty, Ресурс("Черта")) }
            });

            // The segment rules build a joined row of buttons: each segment's template Border
            // named Сегмент is styled by position classes and by state.
            стили.Add(new Style(x => x.OfType<ГруппаВыбора>().Class(":сегменты")) {
                Setters = { new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center) }
            });
            стили.Add(new Style(x => Сегменты(x)) {
                Setters = {
                    new Setter(InputElement.CursorProperty, Рука()),
                    new Setter(Layoutable.MinWidthProperty, 0d),
                    new Setter(Layoutable.MinHeightProperty, 0d),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                    new Setter(Layoutable.MarginProperty, new Thickness(0)),
                    new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch),
                    new Setter(TemplatedControl.ForegroundProperty, Ресурс("ТекстТусклый")),
                    new Setter(TemplatedControl.TemplateProperty, Шаблон(XamlClosure_1.Build_3, serviceProvider))
                }
            });
            // первыйСегмент rounds only the left corners and последнийСегмент only the right ones;
            // последнийСегмент also sets a full 1-unit border. A lone segment carrying both
            // classes matches all three rules, and the third, added last, gives it four rounded
            // corners of 7.
            стили.Add(new Style(x => Сегменты(x).Class("первыйСегмент").Template().OfType<Border>().Name("Сегмент")) {
                Setters = { new Setter(Border.CornerRadiusProperty, new CornerRadius(7, 0, 0, 7)) }
            });
            стили.Add(new Style(x => Сегменты(x).Class("последнийСегмент").Template().OfType<Border>().Name("Сегмент")) {
                Setters = {
                    new Setter(Border.CornerRadiusProperty, new CornerRadius(0, 7, 7, 0)),
                    new Setter(Border.BorderThicknessProperty, new Thickness(1))
                }
            });
            стили.Add(new Style(x => Сегменты(x).Class("первыйСегмент").Class("последнийСегмент").Template().OfType<Border>().Name("Сегмент")) {
                Setters = { new Setter(Border.CornerRadiusProperty, new CornerRadius(7)) }
            });
            стили.Add(new Style(x => Сегменты(x).Class(":pointerover")) {
                Setters = { new Setter(TemplatedControl.ForegroundProperty, Ресурс("Текст")) }
            });
            стили.Add(new Style(x => Сегменты(x).Class(":pointerover").Template().OfType<ContentPresenter>().Child().OfType<TextBlock>()) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Текст")) }
            });
            стили.Add(new Style(x => Сегменты(x).Class(":checked").Template().OfType<ContentPresenter>().Child().OfType<TextBlock>()) {
                Setters = { new Setter(TextBlock.ForegroundProperty, Ресурс("Текст")) }
            });
            // Hover paints the segment in Черта; the :checked rule for the same Border comes
            // later, so a checked segment keeps ФонВыбранной even under the pointer.
            стили.Add(new Style(x => Сегменты(x).Class(":pointerover").Template().OfType<Border>().Name("Сегмент")) {
                Setters = { new Setter(Border.BackgroundProperty, Ресурс("Черта")) }
            });
            // Checked segments keep normal weight, unlike checked tabs, which turn semi-bold.
            стили.Add(new Style(x => Сегменты(x).Class(":checked")) {
                Setters = {
                    new Setter(TemplatedControl.ForegroundProperty, Ресурс("Текст")),
                    new Setter(TemplatedControl.FontWeightProperty, FontWeight.Normal)
                }
            });
            стили.Add(new Style(x => Сегменты(x).Class(":checked").Template().OfType<Border>().Name("Сегмент")) {
                Setters = { new Setter(Border.BackgroundProperty, Ресурс("ФонВыбранной")) }
            });

            // Menu flyouts get theme-bound panel colours, a thin ТекстСлабый border, a 6 corner
            // radius and 4 padding.
            стили.Add(new Style(x => x.OfType<MenuFlyoutPresenter>()) {
                Setters = {
                    new Setter(TemplatedControl.BackgroundProperty, Ресурс("ФонПанели")),
                    new Setter(TemplatedControl.BorderBrushProperty, Ресурс("ТекстСлабый")),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                    new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(6)),
                    new Setter(TemplatedControl.PaddingProperty, new Thickness(4))
                }
            });
            // The shadow goes on the template Border named LayoutRoot; the rule takes effect only
            // if the MenuFlyoutPresenter template has an element of that name.
            стили.Add(new Style(x => x.OfType<MenuFlyoutPresenter>().Template().OfType<Border>().Name("LayoutRoot")) {
                Setters = { new Setter(Border.BoxShadowProperty, BoxShadows.Parse("0 8 24 0 #40000000")) }
            });
            // планы menus may grow to 720 wide and 1200 high before their size is capped.
            стили.Add(new Style(x => x.OfType<MenuFlyoutPresenter>().Class("планы")) {
                Setters = {
                    new Setter(Layoutable.MaxWidthProperty, 720d),
                    new Setter(Layoutable.MaxHeightProperty, 1200d)
                }
            });
            // Each MenuItem gets the ПодписьКлавиши.Если flag; шапкаМеню items, styled next,
            // become small heading rows at 0.75 opacity with a 24 minimum height.
            стили.Add(new Style(x => x.OfType<MenuItem>()) {
                Setters = { new Setter(ПодписьКлавиши.ЕслиProperty, true) }
            });
            стили.Add(new Style(x => x.OfType<MenuItem>().Class("шапкаМеню")) {
                Setters = {
                    new Setter(TemplatedControl.FontSizeProperty, 11d),
                    new Setter(Visual.OpacityProperty, 0.75),
                    new Setter(Layoutable.MinHeightProperty, 24d)
                }
            });
            // Plain flyouts share the panel and border brushes of menu flyouts but set no corner
            // radius or padding of their own.
            стили.Add(new Style(x => x.OfType<FlyoutPresenter>()) {
                Setters = {
                    new Setter(TemplatedControl.BackgroundProperty, Ресурс("ФонПанели")),
                    new Setter(TemplatedControl.BorderBrushProperty, Ресурс("ТекстСлабый")),
                    new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1))
                }
            });

            // The theme dictionaries are created after the styles; that order works because every
            // style setter resolves its key dynamically when a control uses it, not when the style
            // is added.
            var ресурсы = new ResourceDictionary();
            // Light and Dark each get a dictionary built from 30 builders, Build_4 to Build_33 and
            // Build_34 to Build_63, listed in the order of КлючиТемы; the first builder in each
            // array supplies ФонОкна and the last supplies БлокДоходаБ for that variant.
            ресурсы.ThemeDictionaries.Add(ThemeVariant.Light, Тема(ThemeVariant.Light, new Func<IServiceProvider, object>[] {
                XamlClosure_1.Build_4, XamlClosure_1.Build_5, XamlClosure_1.Build_6, XamlClosure_1.Build_7,
                XamlClosure_1.Build_8, XamlClosure_1.Build_9, XamlClosure_1.Build_10, XamlClosure_1.Build_11,
                XamlClosure_1.Build_12, XamlClosure_1.Build_13, XamlClosure_1.Build_14, XamlClosure_1.Build_15,
                XamlClosure_1.Build_16, XamlClosure_1.Build_17, XamlClosure_1.Build_18, XamlClosure_1.Build_19,
                XamlClosure_1.Build_20, XamlClosure_1.Build_21, XamlClosure_1.Build_22, XamlClosure_1.Build_23,
                XamlClosure_1.Build_24, XamlClosure_1.Build_25, XamlClosure_1.Build_26, XamlClosure_1.Build_27,
                XamlClosure_1.Build_28, XamlClosure_1.Build_29, XamlClosure_1.Build_30, XamlClosure_1.Build_31,
                XamlClosure_1.Build_32, XamlClosure_1.Build_33
            }, serviceProvider));
            ресурсы.ThemeDictionaries.Add(ThemeVariant.Dark, Тема(ThemeVariant.Dark, new Func<IServiceProvider, object>[] {
                XamlClosure_1.Build_34, XamlClosure_1.Build_35, XamlClosure_1.Build_36, XamlClosure_1.Build_37,
                XamlClosure_1.Build_38, XamlClosure_1.Build_39, XamlClosure_1.Build_40, XamlClosure_1.Build_41,
                XamlClosure_1.Build_42, XamlClosure_1.Build_43, XamlClosure_1.Build_44, XamlClosure_1.Build_45,
                XamlClosure_1.Build_46, XamlClosure_1.Build_47, XamlClosure_1.Build_48, XamlClosure_1.Build_49,
                XamlClosure_1.Build_50, XamlClosure_1.Build_51, XamlClosure_1.Build_52, XamlClosure_1.Build_53,
                XamlClosure_1.Build_54, XamlClosure_1.Build_55, XamlClosure_1.Build_56, XamlClosure_1.Build_57,
                XamlClosure_1.Build_58, XamlClosure_1.Build_59, XamlClosure_1.Build_60, XamlClosure_1.Build_61,
                XamlClosure_1.Build_62, XamlClosure_1.Build_63
            }, serviceProvider));
            // These two flags are added outside ThemeDictionaries, so they keep the same value
            // under Light and Dark.
            ресурсы.Add("ВкладкиУшками", true);
            ресурсы.Add("ВыборСегментами", true);
            // Assigning Resources replaces the application's dictionary as a whole rather than
            // merging into it, so anything added to app.Resources before this line is discarded.
            app.Resources = ресурсы;
        }
    }
}
