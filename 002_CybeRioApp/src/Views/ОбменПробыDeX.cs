using System.Net.Sockets;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Core;
using CybeRio.Data;
using CybeRio.Data.Обмен;
using CybeRio.Data.Спутник;

namespace CybeRio.App.Views;

/// <summary>
/// Обмен базой пробы с настольной программой по домашней сети: пакет этой базы уезжает
/// на компьютер, встречный пакет принимается и сливается с записями пробы.
/// </summary>
public static class ОбменПробыDeX
{
    /// <summary>Пометить базу пробы к удалению при следующем запуске — вместо неё создастся пустая;
    /// наполнить её — обменом с компьютером.</summary>
    public static async Task НачатьЗаново(Control якорь, string путьБазы, string маркер)
    {
        var верх = TopLevel.GetTopLevel(якорь);
        var подтверждение = new FAContentDialog
        {
            Title = "Начать с пустой базы?",
            Content = new TextBlock
            {
                Text = "Текущая база пробы будет удалена при следующем запуске, вместо неё создастся пустая. "
                       + "Наполнить её заново можно обменом с компьютером.",
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 420,
            },
            PrimaryButtonText = "Начать заново",
            CloseButtonText = "Отмена",
        };
        if (await подтверждение.ShowAsync(верх) != FAContentDialogResult.Primary)
            return;

        File.WriteAllText(маркер, "0");
        await new FAContentDialog
        {
            Title = "Готово",
            Content = "Закройте приложение (смахните из недавних) и откройте снова — база родится пустой.",
            CloseButtonText = "Понятно",
        }.ShowAsync(верх);
    }

    /// <summary>Имя этого устройства на глазах у той стороны и в её протоколе.</summary>
    private static string ИмяУстройства => "ДФ-проба " + Environment.MachineName;

    private sealed record Пара(string Адрес, string Ключ);

    private enum ИсходОбмена { Готово, НеНайден, Сопряжение, КодНеПодошёл }

    /// <summary>Диалог обмена: адрес (найти компьютер или ввести руками) и код, пока не сопрягнулись.</summary>
    public static async Task Провести(Control якорь, ГлавнаяМодель модель, string папка)
    {
        var верх = TopLevel.GetTopLevel(якорь);
        var файлПары = Path.Combine(папка, "обмен.json");
        Пара? пара = null;
        try
        {
            if (File.Exists(файлПары))
                пара = JsonSerializer.Deserialize<Пара>(File.ReadAllText(файлПары));
        }
        catch
        {
            // Не та версия или битый файл — без пары спросим код заново.
        }

        var адресТекст = пара?.Адрес ?? "";
        var кодТекст = "";
        var подсказкаАдреса = "пусто — найти компьютер самому; или адрес: 192.168.1.10";
        var подсказкаКода = "код с экрана компьютера — только при первой связи";
        var пояснение = ПротоколОбмена.КлючДействителен(пара?.Ключ) || string.IsNullOrEmpty(пара?.Ключ)
            ? null
            : "Обмен с компьютером теперь шифруется: после обновления нужно один раз сопрячь заново — "
              + "нажмите «Найти компьютер» или «Обменяться», и компьютер покажет код.";

        while (true)
        {
            var адреса = new TextBox { Text = адресТекст, PlaceholderText = подсказкаАдреса };
            var коды = new TextBox { Text = кодТекст, PlaceholderText = подсказкаКода };
            var диалог = new FAContentDialog
            {
                Title = "Обмен базой с компьютером",
                Content = new StackPanel
                {
                    MaxWidth = 420,
                    Spacing = 8,
                    Children =
                    {
                        new TextBlock
                        {
                            Text = "Пакет этой базы уедет на компьютер (там его примут через плашку), а пакет "
                                   + "настольной базы приедет сюда — если на компьютере включено "
                                   + "«Спутник → Обмениваться базой с телефоном». Записи сольются по свежести, ничего не задвоится.",
                            TextWrapping = TextWrapping.Wrap,
                            FontSize = 12.5,
                        },
                        new TextBlock
                        {
                            Text = пояснение ?? string.Empty,
                            IsVisible = пояснение != null,
                            TextWrapping = TextWrapping.Wrap,
                            FontSize = 12.5,
                            FontWeight = FontWeight.SemiBold,
                        },
                        адреса,
                        коды,
                    },
                },
                PrimaryButtonText = "Обменяться",
                SecondaryButtonText = "Найти компьютер",
                CloseButtonText = "Отмена",
                DefaultButton = FAContentDialogButton.Primary,
            };

            var ответ = await диалог.ShowAsync(верх);
            адресТекст = (адреса.Text ?? "").Trim();
            кодТекст = (коды.Text ?? "").Trim();

            if (ответ == FAContentDialogResult.Secondary)
            {
                var устройства = await КлиентСпутника.Найти(TimeSpan.FromSeconds(1.6), 51873, default, ПриёмСпутника.Журнал.Пиши);
                if (устройства.Count == 0)
                {
                    подсказкаАдреса = "не нашёлся — галочка приёма на компьютере? VPN выключен?";
                    continue;
                }
                var устройство = устройства[0];
                адресТекст = устройство.Адрес + (устройство.Порт == 51873 ? "" : ":" + устройство.Порт);
                if (ПротоколОбмена.КлючДействителен(пара?.Ключ))
                {
                    подсказкаКода = "нашёлся «" + устройство.Имя + "» — нажмите «Обменяться»";
                    continue;
                }
                try
                {
                    using var ищу = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                    await КлиентСпутника.Отправить(
                        устройство.Адрес, устройство.Порт, ИмяУстройства, пара?.Ключ, null,
                        Array.Empty<(string, byte[])>(), ищу.Token, false, ПриёмСпутника.Журнал.Пиши);
                    подсказкаКода = "нашёлся «" + устройство.Имя + "» — нажмите «Обменяться»";
                }
                catch (НужноСопряжениеException ж)
                {
                    подсказкаКода = "на экране «" + устройство.Имя + "» появился код — введите его и нажмите «Обменяться»";
                    пояснение = ж.Почему;
                }
                catch (OperationCanceledException)
                {
                    подсказкаКода = "«" + устройство.Имя + "» нашёлся, но не ответил за 10 секунд — попробуйте «Обменяться»";
                }
                catch (Exception беда)
                {
                    подсказкаКода = "«" + устройство.Имя + "» нашёлся, но на связь не вышел: " + беда.Message;
                }
                continue; // заново — теперь адрес и код уже заполнены
            }

            if (ответ != FAContentDialogResult.Primary)
                return;

            var кудаАдрес = адресТекст;
            var кудаПорт = 51873;
            if (кудаАдрес.Contains(':'))
            {
                var кусочки = кудаАдрес.Split(':', 2);
                кудаАдрес = кусочки[0];
                int.TryParse(кусочки[1], out кудаПорт);
            }

            var текстИтога = string.Empty;
            var принят = false;
            var итог = await Занятость.ПокаЖдём(верх, "Обмениваюсь…", async ход =>
            {
                ход.Сказать("Первый приём большой базы занимает несколько минут — это нормально.");
                try
                {
                    if (string.IsNullOrEmpty(кудаАдрес))
                    {
                        var устройства = await КлиентСпутника.Найти(TimeSpan.FromSeconds(1.6), 51873, default, ПриёмСпутника.Журнал.Пиши);
                        if (устройства.Count == 0) return ИсходОбмена.НеНайден;
                        кудаАдрес = устройства[0].Адрес;
                        кудаПорт = устройства[0].Порт;
                    }
                    var имяБазы = ИмяБазыПробы.Прочитать(папка) ?? "Проба";
                    var свой = await Занятость.Фоном(модель.Сессия, () =>
                    {
                        using var контекст = модель.СоздатьКонтекст();
                        return СлужбаСпутника.СобратьПакетБазы(контекст, имяБазы, модель.Сессия.ИдентификаторБазы, false);
                    });
                    var имя = $"Обмен-{DateTime.Now:yyyy-MM-dd-HHmm}.дфп";
                    var ключ = string.IsNullOrWhiteSpace(кодТекст) ? null : кодТекст;
                    ход.Сказать("Пакет едет на компьютер…");
                    var итогСвязи = await КлиентСпутника.Отправить(
                        кудаАдрес, кудаПорт, ИмяУстройства, пара?.Ключ, ключ,
                        new[] { (имя, свой) },
                        default, true, ПриёмСпутника.Журнал.Пиши);
                    File.WriteAllText(файлПары, JsonSerializer.Serialize(new Пара(
                        кудаАдрес + (кудаПорт == 51873 ? "" : ":" + кудаПорт),
                        итогСвязи.НовыйКлюч ?? пара?.Ключ ?? "")));
                    var встречный = итогСвязи.Пакет;
                    if (встречный != null && встречный.Length > 0)
                    {
                        ход.Сказать("Принимаю пакет с компьютера…");
                        var отчёт = await Занятость.Фоном(модель.Сессия, () =>
                        {
                            модель.Сессия.СнятьКопию();
                            using var контекст = модель.СоздатьКонтекст();
                            using var поток = new MemoryStream(встречный);
                            return СлужбаОбмена.Принять(контекст, поток);
                        });
                        ИмяБазыПробы.Запомнить(папка, отчёт.ИмяБазы);
                        принят = true;
                        текстИтога = "Наш пакет уехал (примите его на компьютере через плашку).\n\nВстречный пакет принят:\n"
                                     + отчёт.Текстом();
                    }
                    else
                    {
                        текстИтога = "Наш пакет уехал — примите его на компьютере через плашку.\n\n"
                                     + "Встречный пакет не приехал: включите на компьютере «Спутник → Обмениваться базой с телефоном» и повторите.";
                    }
                    return ИсходОбмена.Готово;
                }
                catch (НужноСопряжениеException ж)
                {
                    пояснение = ж.Почему;
                    return ИсходОбмена.Сопряжение;
                }
                catch (КодНеПодошёлException ж)
                {
                    пояснение = ж.Message;
                    return ИсходОбмена.КодНеПодошёл;
                }
                catch (Exception беда)
                {
                    текстИтога = "Обмен не удался: " + беда.Message;
                    return ИсходОбмена.Готово;
                }
            }, исход =>
            {
                if (!принят) return;
                // Пришли новые записи — обновить всё на глазах.
                try { модель.ОбновитьВсё(); }
                catch (Exception беда) when (беда is not OutOfMemoryException) { Сбой.Записать(беда); }
            });

            if (итог.Отказано)
                return;
            if (итог.Беда != null)
                текстИтога = "Обмен не удался: " + итог.Беда.Message;
            if (итог.Значение == ИсходОбмена.НеНайден)
            {
                await new FAContentDialog
                {
                    Title = "Компьютер не найден",
                    Content = new TextBlock
                    {
                        Text = "Проверьте: программа на компьютере открыта нужной базой, включено "
                               + "«Принимать со спутника», оба устройства в одной сети. Включённый VPN — на телефоне "
                               + "или на компьютере — уводит связь из домашней сети: выключите его на время обмена. "
                               + "Или введите адрес компьютера руками — он написан в подсказке при включении приёма.",
                        TextWrapping = TextWrapping.Wrap,
                        MaxWidth = 420,
                    },
                    CloseButtonText = "Понятно",
                }.ShowAsync(верх);
                return;
            }
            if (итог.Значение == ИсходОбмена.Сопряжение)
            {
                кодТекст = string.Empty;
                подсказкаКода = "на экране компьютера появился код — введите его и нажмите «Обменяться»";
                адресТекст = кудаАдрес + (кудаПорт == 51873 ? "" : ":" + кудаПорт);
                continue;
            }
            if (итог.Значение == ИсходОбмена.КодНеПодошёл)
            {
                кодТекст = string.Empty;
                подсказкаКода = "код с экрана компьютера";
                адресТекст = кудаАдрес + (кудаПорт == 51873 ? "" : ":" + кудаПорт);
                continue;
            }

            var итогДиалога = new FAContentDialog { Title = "Обмен" };
            итогДиалога.Content = new ScrollViewer
            {
                MaxHeight = 420,
                Content = new TextBlock { Text = текстИтога, TextWrapping = TextWrapping.Wrap, MaxWidth = 460, FontSize = 12.5 },
            };
            итогДиалога.CloseButtonText = "Закрыть";
            await итогДиалога.ShowAsync(верх);
            return;
        }
    }
}
