/*
 * Runs a password dialog for an opened database in one of two modes, chosen in Настроить. For an
 * unencrypted file it sets, changes or removes a login password stored in the database through
 * ПарольБазы. For an encrypted file it checks the session password and lets the user change or
 * remove the file cipher. Настроить must run before Применить, because it stores the session and
 * the mode flags that Применить reads. Login-password changes are written at once through a new
 * context, while cipher changes are only placed in Задание for the caller to carry out.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CybeRio.Data;
using CybeRio.Data.Настройки;
using CybeRio.Data.Открытие;

namespace CybeRio.App.Views;

/// <summary>
/// Пароль базы: вход по паролю БЕЗ шифрования (замок на программу) или полное шифрование файла.
/// </summary>
public partial class ДиалогПароляБазы : UserControl
{
    /// <summary>Сессия открытой базы.</summary>
    private СессияБазы? _сессия;
    /// <summary>
    /// _шифрована picks the branch in Применить; _стоит is filled only on the unencrypted path and
    /// tells whether a login password already exists.
    /// </summary>
    private bool _стоит, _шифрована;

    public ДиалогПароляБазы()
    {
        InitializeComponent();
    }

    /// <summary>Чем закончилось окно: задание к шифру файла или null.</summary>
    public ЗаданиеШифра? Задание { get; private set; }

    public void Настроить(СессияБазы сессия)
    {
        _сессия = сессия;
        _шифрована = сессия.Зашифрована;
        var зашифровать = this.FindControl<CheckBox>("Зашифровать")!;
        зашифровать.IsCheckedChanged += (_, _) =>
            this.FindControl<Border>("ПредупреждениеШифра")!.IsVisible = зашифровать.IsChecked == true;
        // The encrypted branch returns early, so _стоит stays false and no context is opened.
        if (_шифрована)
        {
            this.FindControl<TextBlock>("Пояснение")!.Text =
                "Файл базы зашифрован. Пароль спрашивается при каждом открытии; сброса у шифра нет. Здесь можно "
                + "сменить пароль (файл не расшифровывается даже на минуту) или снять шифр — тогда база станет "
                + "обычной и будет открываться без пароля. Нужен вход по паролю без шифрования — поставьте его "
                + "здесь же после того, как шифр снят.";
            this.FindControl<StackPanel>("БлокТекущего")!.IsVisible = true;
            this.FindControl<TextBlock>("ПодписьНового")!.Text = "Новый пароль (пусто — оставить нынешний)";
            this.FindControl<StackPanel>("БлокШифра")!.IsVisible = false;
            this.FindControl<StackPanel>("БлокСнятияШифра")!.IsVisible = true;
            var расшифровать = this.FindControl<CheckBox>("Расшифровать")!;
            // Ticking decrypt hides the new-password block, because removing the cipher needs no
            // new password.
            расшифровать.IsCheckedChanged += (_, _) =>
                this.FindControl<StackPanel>("БлокНового")!.IsVisible = расшифровать.IsChecked != true;
            return;
        }

        // The context is disposed when the method ends and is used here only to read the password
        // state.
        using var c = сессия.СоздатьКонтекст();
        _стоит = ПарольБазы.Установлен(c);
        var блок = this.FindControl<StackPanel>("БлокТекущего")!;
        блок.IsVisible = _стоит;
        var снять = this.FindControl<CheckBox>("Снять")!;
        снять.IsVisible = _стоит;
        снять.IsCheckedChanged += (_, _) =>
            this.FindControl<StackPanel>("БлокНового")!.IsVisible = снять.IsChecked != true;
        // A null result means no reset was recorded; any other value is shown inside the warning
        // text.
        var сброшен = ПарольБазы.Сбрасывался(c);
        if (сброшен != null)
        {
            var пометка = this.FindControl<TextBlock>("Сброшен")!;
            пометка.Text = $"Пароль сбрасывали {сброшен} — кто-то открывал базу без него. Если это были не вы, "
                           + "стоит поставить новый.";
            пометка.IsVisible = true;
        }
    }

    /// <summary>
    /// Применяет введённое к базе. Истина — пароль поставлен/снят; ложь и сообщение об ошибке в «Беда» — нет.
    /// Шифрование самого файла уходит наверх как <see cref="Задание"/>.
    /// </summary>
    public bool Применить()
    {
        return _шифрована ? ПрименитьКШифрованной() : ПрименитьКОбычной();
    }

    private bool ПрименитьКОбычной()
    {
        if (_сессия == null) return false;
        var ошибка = this.FindControl<TextBlock>("Беда")!;
        ошибка.IsVisible = false;
        using var c = _сессия.СоздатьКонтекст();
        // With no password set, the current-password field is not checked, so a first password can
        // be set without one.
        if (_стоит && !ПарольБазы.Проверить(c, Текст("Текущий")))
        {
            ошибка.Text = "Текущий пароль не подходит.";
            ошибка.IsVisible = true;
            return false;
        }

        // Removal is handled only after the current password passes, and before the new-password
        // fields are read, so those fields may stay empty.
        if (_стоит && this.FindControl<CheckBox>("Снять")!.IsChecked == true)
        {
            ПарольБазы.Снять(c);
            return true;
        }

        var новый = Текст("Новый");
        if (новый.Length == 0)
        {
            ошибка.Text = _стоит ? "Введите новый пароль. Снять пароль можно отметкой выше." : "Введите пароль.";
            ошибка.IsVisible = true;
            return false;
        }

        if (новый != Текст("Повтор"))
        {
            ошибка.Text = "Пароль и повтор не совпадают.";
            ошибка.IsVisible = true;
            return false;
        }

        // The login password is removed right away, while encryption itself is only handed up as
        // Задание, carrying the new password.
        if (this.FindControl<CheckBox>("Зашифровать")!.IsChecked == true)
        {
            // убрать вход по паролю без шифрования, чтобы у базы остался один замок — пароль файла
            ПарольБазы.Снять(c);
            Задание = new ЗаданиеШифра(новый);
            return true;
        }

        ПарольБазы.Поставить(c, новый);
        return true;
    }

    private bool ПрименитьКШифрованной()
    {
        if (_сессия == null) return false;
        var ошибка = this.FindControl<TextBlock>("Беда")!;
        ошибка.IsVisible = false;
        var верный = Текст("Текущий");
        // The typed password is compared directly with the password held by the session, with no
        // database read.
        if (верный != _сессия.Пароль)
        {
            ошибка.Text = "Текущий пароль не подходит.";
            ошибка.IsVisible = true;
            return false;
        }

        if (this.FindControl<CheckBox>("Расшифровать")!.IsChecked == true)
        {
            // The current password goes in the second argument so the caller can open the file and
            // remove its cipher.
            Задание = new ЗаданиеШифра(null, верный);
            return true;
        }

        var новый = Текст("Новый");
        // Задание stays null here, so the caller has nothing to apply to the file.
        if (новый.Length == 0) return true; // сменить нечего — файл остаётся как есть
        if (новый != Текст("Повтор"))
        {
            ошибка.Text = "Пароль и повтор не совпадают.";
            ошибка.IsVisible = true;
            return false;
        }

        // The pair (current, new) lets the caller re-key the file from the old password to the new
        // one.
        Задание = new ЗаданиеШифра(null, null, (верный, новый));
        return true;
    }

    /// <summary>
    /// A missing Text becomes an empty string, so the length checks and comparisons never meet
    /// null.
    /// </summary>
    private string Текст(string имя) => this.FindControl<TextBox>(имя)!.Text ?? string.Empty;
}
