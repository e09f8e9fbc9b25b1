/*
 * An import wizard window, built in code and bound by property name to a МастерИмпорта set as
 * DataContext. The form shows while ПоказатьФорму is true, the progress line while Идёт is true,
 * and the report with its open button once Готово is true. Which of these appear is decided
 * entirely by the wizard. The window itself only picks paths and closes, and the caller reads the
 * new base from МастерИмпорта.Создана.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CybeRio.App.ViewModels;

namespace CybeRio.App.Views;

/// <summary>
/// Окно мастера «Из старой версии…» (<see cref="МастерИмпорта"/>): папка или копия старой базы, что нашлось,
/// название новой, «Перенести» и отчёт. Закрывается; новая база — в <see cref="МастерИмпорта.Создана"/>.
/// </summary>
public sealed class ОкноИмпорта : Window
{
    public ОкноИмпорта(МастерИмпорта мастер)
    {
        DataContext = мастер;
        Title = "Перенос базы старой версии";
        Width = 680;
        Height = 560;
        // The window is centred on the owner passed to ShowDialog.
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        this[!BackgroundProperty] = new DynamicResourceExtension("ФонОкна");

        // Builds a wrapping text bound to a wizard property. When a second property name is given,
        // the text's visibility is bound to it.
        TextBlock Текст(string путь, string? видно = null)
        {
            var т = new TextBlock { TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding(путь) };
            if (видно is not null) т[!IsVisibleProperty] = new Binding(видно);
            return т;
        }
        // Buttons take a synchronous action. Async work is started with a discard, so the click
        // handler does not wait for it.
        Button Кнопка(string текст, string? видно, System.Action дело)
        {
            var к = new Button { Content = текст, Margin = new Thickness(0, 0, 8, 0) };
            if (видно is not null) к[!IsVisibleProperty] = new Binding(видно);
            к.Click += (_, _) => дело();
            return к;
        }
        // Two-way bindings write typed text straight into the wizard's properties.
        var папка = new TextBox { Name = "Папка", Width = 440, [!TextBox.TextProperty] = new Binding(nameof(МастерИмпорта.Папка)) { Mode = BindingMode.TwoWay } };
        // PasswordChar masks the old base's password as it is typed.
        var пароль = new TextBox { PasswordChar = '•', Width = 220, PlaceholderText = "пароль старой базы", [!TextBox.TextProperty] = new Binding(nameof(МастерИмпорта.Пароль)) { Mode = BindingMode.TwoWay } };
        var безПароля = new CheckBox { Content = "Переносить без пароля", [!CheckBox.IsCheckedProperty] = new Binding(nameof(МастерИмпорта.БезПароля)) { Mode = BindingMode.TwoWay } };
        var имя = new TextBox { Name = "Имя", Width = 300, HorizontalAlignment = HorizontalAlignment.Left, [!TextBox.TextProperty] = new Binding(nameof(МастерИмпорта.Имя)) { Mode = BindingMode.TwoWay } };
        var беда = Текст(nameof(МастерИмпорта.Беда), nameof(МастерИмпорта.ЕстьБеда));
        беда[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Минус");
        // ПеренестиAsync is not awaited. The button's caption is then bound to ПодписьДействия,
        // which replaces «Перенести».
        var перенести = Кнопка("Перенести", null, () => _ = мастер.ПеренестиAsync());
        перенести.Name = "Перенести";
        перенести[!ContentProperty] = new Binding(nameof(МастерИмпорта.ПодписьДействия));
        перенести.Classes.Add("accent");
        var отчёт = new TextBox { IsReadOnly = true, TextWrapping = TextWrapping.Wrap, [!TextBox.TextProperty] = new Binding(nameof(МастерИмпорта.Отчёт)) };
        // Closing is all this button does; the caller takes the base from Создана.
        var открыть = Кнопка("Открыть новую базу", null, Close);
        открыть.Classes.Add("accent");

        var форма = new StackPanel
        {
            Spacing = 8,
            [!IsVisibleProperty] = new Binding(nameof(МастерИмпорта.ПоказатьФорму)),
            Children =
            {
                new TextBlock { Text = "Папка старой программы (или её папка DATA) либо файл копии .hom", TextWrapping = TextWrapping.Wrap },
                new StackPanel { Orientation = Orientation.Horizontal, Children = { папка, Кнопка("Папка…", null, () => _ = ВыбратьПапку()), Кнопка("Копия…", null, () => _ = ВыбратьКопию()) } },
                Текст(nameof(МастерИмпорта.Найдено), nameof(МастерИмпорта.ЕстьНайденное)),
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, [!IsVisibleProperty] = new Binding(nameof(МастерИмпорта.ЕстьПароль)), Children = { пароль, безПароля } },
                // «Комментарий» старой базы похож на места — флажок переносит его в место (мастер ставит сам).
                new CheckBox { Content = Текст(nameof(МастерИмпорта.ПодсказкаКомментария)), [!CheckBox.IsCheckedProperty] = new Binding(nameof(МастерИмпорта.КомментарийВМесто)) { Mode = BindingMode.TwoWay },
                    [!IsVisibleProperty] = new Binding(nameof(МастерИмпорта.ЕстьКомментарии)) },
                new TextBlock { Text = "Как назвать новую базу" },
                имя,
                Текст(nameof(МастерИмпорта.Путь)),
                беда,
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children =
                    {
                        перенести,
                        Кнопка("Добавить в неё новые записи", nameof(МастерИмпорта.ПредложитьДозагрузку), мастер.ДобавитьВСуществующую),
                        Кнопка("Слить учёты", nameof(МастерИмпорта.ПредложитьСлияние), мастер.СлитьУчёты),
                    },
                },
            },
        };
        // The result panel shows once Готово is true. Inside it, the open button is docked to the
        // bottom and the report fills the rest.
        var итог = new DockPanel { [!IsVisibleProperty] = new Binding(nameof(МастерИмпорта.Готово)) };
        DockPanel.SetDock(открыть, Dock.Bottom);
        итог.Children.Add(открыть);
        итог.Children.Add(отчёт);
        var шапка = new TextBlock { Text = "Из старой версии", FontSize = 20, FontWeight = FontWeight.SemiBold, Margin = new Thickness(0, 0, 0, 12) };
        var ход = Текст(nameof(МастерИмпорта.Ход), nameof(МастерИмпорта.Идёт));
        // The header, the form and the progress line stack at the top in that order, and итог,
        // added last, takes the remaining space.
        foreach (var верх in new Control[] { шапка, форма, ход }) DockPanel.SetDock(верх, Dock.Top);
        Content = new DockPanel { Margin = new Thickness(24, 20), Children = { шапка, форма, ход, итог } };
    }

    /// <summary>
    /// Relies on DataContext being the МастерИмпорта set in the constructor.
    /// </summary>
    private МастерИмпорта Мастер => (МастерИмпорта)DataContext!;

    private async Task ВыбратьПапку()
    {
        var папки = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = "Папка старой программы" });
        // Only a local path is taken. The chosen folder goes into Папка, the property the Папка
        // box is bound to.
        if (папки.FirstOrDefault()?.TryGetLocalPath() is { } путь) Мастер.Папка = путь;
    }

    private async Task ВыбратьКопию()
    {
        var файлы = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Копия старой базы",
            FileTypeFilter = [new FilePickerFileType("Копия старой программы") { Patterns = ["*.hom", "*.zip"] }, new FilePickerFileType("Все файлы") { Patterns = ["*"] }],
        });
        if (файлы.FirstOrDefault()?.TryGetLocalPath() is { } путь) Мастер.Папка = путь;
    }
}
