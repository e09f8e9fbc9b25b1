using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using FluentAvalonia.UI.Controls;
using CybeRio.App.ViewModels;
using CybeRio.Data;
using CybeRio.Data.Обмен;
using CybeRio.Data.Спутник;

namespace CybeRio.App.Views;

/// <summary>
/// Пакет базы для работы на телефоне. На телефоне «Собрать пакет и передать» отдаёт файл «.дфп»
/// системной передаче («Поделиться») или сохраняет его диалогом «Сохранить как». Компьютер присылает
/// обратно файл того же обмена, и «Принять пакет с компьютера…» открывает его. Сборка и приём идут в
/// потоке под плашкой занятости. Присланный извне файл ждёт, пока не кончится текущее действие.
/// </summary>
public static class ПакетПробыDeX
{
  /// <summary>
  /// Системная передача файла («Поделиться»). Задаётся программой там, где такая передача есть.
  /// </summary>
  public static Func<string, Task>? Поделиться { get; set; }

  /// <summary>
  /// Файл пришёл извне, не через диалог. Он отдаётся приёмнику в потоке интерфейса.
  /// </summary>
  public static void Пришёл(string путь)
  {
    Avalonia.Threading.Dispatcher.UIThread.Post(() => Отдать((путь, null)));
  }

  /// <summary>
  /// Файл пришёл, но открыть его не вышло. Сообщение об этом отдаётся извещателю.
  /// </summary>
  public static void НеПришёл(string беда)
  {
    Avalonia.Threading.Dispatcher.UIThread.Post(() => Отдать((null, беда)));
  }

  private static readonly Queue<(string? пришёл, string? беда)> _ждут = new();
  private static Action<string>? _приёмник;
  private static Action<string>? _сказать;

  /// <summary>Отдаётся приёмнику и извещателю, а до их заведения ждёт в очереди.</summary>
  private static void Отдать((string? пришёл, string? беда) что)
  {
    if (_приёмник == null || _сказать == null)
    {
      _ждут.Enqueue(что);
    }
    else if (что.пришёл is { } путь)
    {
      _приёмник(путь);
    }
    else if (что.беда is { } беда)
    {
      _сказать(беда);
    }
  }

  /// <summary>
  /// Заводит приёмник и извещатель и отдаёт им всё, что пришло раньше.
  /// </summary>
  public static void Принимать(Action<string> приёмник, Action<string> сказать)
  {
    _приёмник = приёмник;
    _сказать = сказать;
    while (_ждут.Count > 0)
    {
      var что = _ждут.Dequeue();
      Avalonia.Threading.Dispatcher.UIThread.Post(() => Отдать(что));
    }
  }

  /// <summary>Файл пакета, собранного на телефоне для компьютера.</summary>
  public static string ИмяФайла(DateTime когда) => $"С-телефона-{когда:yyyy-MM-dd-HHmm}.дфп";

  /// <summary>Файл пакета, собранного на компьютере для телефона.</summary>
  public static string ИмяФайлаДляТелефона(DateTime когда) => $"Для-телефона-{когда:yyyy-MM-dd-HHmm}.дфп";

  /// <summary>
  /// Удаляет из папки пакеты обмена старше суток.
  /// </summary>
  public static void УбратьСтарые(string папка)
  {
    try
    {
      if (!Directory.Exists(папка))
      {
        return;
      }
      var давним = DateTime.Now.AddDays(-1);
      foreach (var путь in Directory.EnumerateFiles(папка, "*.дфп"))
      {
        var имя = Path.GetFileName(путь);
        if (!имя.StartsWith("принят-", StringComparison.Ordinal)
            && !имя.StartsWith("С-телефона-", StringComparison.Ordinal)
            && !имя.StartsWith("Обмен-", StringComparison.Ordinal))
        {
          continue;
        }
        try
        {
          if (File.GetLastWriteTime(путь) < давним)
          {
            File.Delete(путь);
          }
        }
        catch (Exception беда) when (беда is IOException or UnauthorizedAccessException)
        {
        }
      }
    }
    catch (Exception беда) when (беда is IOException or UnauthorizedAccessException)
    {
    }
  }

  private static void Удалить(string файл)
  {
    try
    {
      File.Delete(файл);
    }
    catch (Exception беда) when (беда is IOException or UnauthorizedAccessException)
    {
    }
  }

  public static async Task Отправить(Control якорь, ГлавнаяМодель модель, string папка)
  {
    var верх = TopLevel.GetTopLevel(якорь);
    if (верх == null)
    {
      return;
    }

    var имяБазы = ИмяБазыПробы.Прочитать(папка) ?? "Проба";

    var файл = Path.Combine(Path.GetTempPath(), ИмяФайла(DateTime.Now));
    // Пакет собирается в файл, а не в память, и в потоке под плашкой занятости: он растёт с базой.
    var сборка = await Занятость.ПокаИдёт(якорь, "Собираю пакет…", _ =>
    {
      using var контекст = модель.СоздатьКонтекст();
      File.WriteAllBytes(файл, СлужбаСпутника.СобратьПакетБазы(контекст, имяБазы, модель.Сессия.ИдентификаторБазы, сВидомБазы: false));
      return new FileInfo(файл).Length;
    }, сессия: модель.Сессия);
    if (сборка.Отказано)
    {
      return;
    }
    if (сборка.Беда is { } собранноеНеВыдалось)
    {
      await Сказать(верх, "Пакет не собрался", собранноеНеВыдалось.Message);
      return;
    }

    var диалог = new FAContentDialog { Title = "Пакет для компьютера" };
    диалог.Content = new TextBlock
    {
      Text = $"Пакет всей базы собран: {Path.GetFileName(файл)}, {сборка.Значение / 1024d / 1024:0.#} МБ.\n\n"
        + "«Поделиться» — отправьте его туда, откуда компьютер его возьмёт: на Яндекс.Диск, себе в «Избранное» Telegram или письмом. На компьютере — меню базы → «Принять пакет обмена…».\n\nОбратно: на компьютере меню базы → «Пакет для телефона…», а здесь — «Принять пакет с компьютера…» или просто открыть присланный файл.",
      TextWrapping = Avalonia.Media.TextWrapping.Wrap,
      MaxWidth = 420
    };
    // Без системной передачи остаётся только «Сохранить…».
    диалог.PrimaryButtonText = Поделиться == null ? null : "Поделиться…";
    диалог.SecondaryButtonText = "Сохранить…";
    диалог.CloseButtonText = "Отмена";
    диалог.DefaultButton = FAContentDialogButton.Primary;
    var ответ = await диалог.ShowAsync(верх);
    if (ответ == FAContentDialogResult.Primary && Поделиться != null)
    {
      try
      {
        await Поделиться(файл);
      }
      catch (Exception беда)
      {
        await Сказать(верх, "Поделиться не вышло", беда.Message);
      }
    }
    else if (ответ == FAContentDialogResult.Secondary)
    {
      await Сохранить(верх, файл);
    }
  }

  private static async Task Сохранить(TopLevel верх, string файл)
  {
    var хранилище = верх.StorageProvider;
    var куда = await хранилище.SaveFilePickerAsync(new FilePickerSaveOptions
    {
      Title = "Сохранить пакет обмена",
      SuggestedFileName = Path.GetFileName(файл),
      FileTypeChoices = new[] { new FilePickerFileType("Пакет обмена «Домашних финансов»") { Patterns = new[] { "*.дфп" } } }
    });
    if (куда == null)
    {
      return;
    }
    try
    {
      await using var выход = await куда.OpenWriteAsync();
      await using var вход = File.OpenRead(файл);
      await вход.CopyToAsync(выход);
      await Сказать(верх, "Сохранено", "Пакет сохранён: " + куда.Name + ". На компьютере — меню базы → «Принять пакет обмена…».");
    }
    catch (Exception беда)
    {
      await Сказать(верх, "Сохранить не удалось", беда.Message);
    }
  }

  public static async Task Принять(Control якорь, ГлавнаяМодель модель, string папка, string? путь = null)
  {
    // Файл пакета после приёма удаляется: и присланный, и скопированный из выбранного в диалоге.
    var своя = путь;
    try
    {
      await ПринятьФайл(якорь, модель, папка, путь, присланный: путь != null, f => своя = f);
    }
    finally
    {
      if (своя != null)
      {
        Удалить(своя);
      }
    }
  }

  private static async Task ПринятьФайл(Control якорь, ГлавнаяМодель модель, string папка, string? путь, bool присланный, Action<string> оставить)
  {
    var верх = TopLevel.GetTopLevel(якорь);
    if (верх == null)
    {
      return;
    }
    // Присланный извне файл ждёт, пока не кончится текущее действие с базой.
    if (присланный)
    {
      while (Занятость.Идёт)
      {
        await Task.Delay(1000);
      }
    }

    if (путь == null)
    {
      var хранилище = верх.StorageProvider;
      var ответ = await хранилище.OpenFilePickerAsync(new FilePickerOpenOptions
      {
        Title = "Пакет обмена с компьютера",
        AllowMultiple = false,
        FileTypeFilter = new[] { new FilePickerFileType("Пакет обмена «Домашних финансов»") { Patterns = new[] { "*.дфп" } }, FilePickerFileTypes.All }
      });
      if (ответ.Count == 0)
      {
        return;
      }
      // Выбранный файл копируется во временную папку на время чтения и приёма.
      путь = Path.Combine(Path.GetTempPath(), "принят-" + Guid.NewGuid().ToString("N")[..8] + ".дфп");
      оставить(путь);
      try
      {
        await using (var из = await ответ[0].OpenReadAsync())
        await using (var в = File.Create(путь))
        {
          await из.CopyToAsync(в);
        }
      }
      catch (Exception беда)
      {
        await Сказать(верх, "Файл не прочитался", беда.Message);
        return;
      }
    }

    var файл = путь;
    var разбор = await Занятость.ПокаИдёт(якорь, "Читаю пакет…", _ =>
    {
      using var из = File.OpenRead(файл);
      return СлужбаОбмена.ОписатьПодробно(из);
    });
    if (разбор.Отказано)
    {
      return;
    }
    if (разбор.Беда is { } беданаРазборе)
    {
      if (беданаРазборе is InvalidDataException or System.Text.Json.JsonException)
      {
        await Сказать(верх, "Это не пакет обмена", "Нужен файл «.дфп» — пакет, который компьютер отдаёт через меню базы → «Пакет для телефона…». " + беданаРазборе.Message);
      }
      else
      {
        await Сказать(верх, "Файл не прочитался", беданаРазборе.Message);
      }
      return;
    }
    var (описание, версия, бралиНаТелефоне) = разбор.Значение;

    if (версия > 1)
    {
      await Сказать(верх, "Пакет новее программы", "Пакет собран более новой версией программы — обновите «Домашние финансы» на этом устройстве и откройте пакет снова.");
      return;
    }

    // Пакет, собранный на этом же устройстве, ничего не привезёт.
    var подходит = string.Equals(бралиНаТелефоне, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
    var диалог = new FAContentDialog { Title = "Принять пакет?" };
    диалог.Content = new TextBlock
    {
      Text = (подходит ? "Похоже, это пакет, собранный здесь же, на этом устройстве, — он ничего не привезёт. С компьютера нужен пакет «Для-телефона-…» (меню базы → «Пакет для телефона…»).\n\n" : string.Empty)
        + описание + "\n\nНовые записи добавятся, изменённые обновятся, если в пакете они свежее; удалённые там удалятся и здесь, если их после того не правили. Перед приёмом снимется копия базы.",
      TextWrapping = Avalonia.Media.TextWrapping.Wrap,
      MaxWidth = 420
    };
    диалог.PrimaryButtonText = "Принять";
    диалог.CloseButtonText = "Отмена";
    диалог.DefaultButton = подходит ? FAContentDialogButton.Close : FAContentDialogButton.Primary;
    if (await ПоказатьКогдаМожно(диалог, верх) != FAContentDialogResult.Primary)
    {
      return;
    }

    // Приём идёт в потоке под плашкой занятости; перед ним снимается копия базы.
    var результат = await Занятость.ПокаИдёт(якорь, "Принимаю пакет…", ход =>
    {
      ход.Сказать("Снимаю копию базы…");
      модель.Сессия.СнятьКопию();
      ход.Сказать("Принимаю записи и справочники…");
      using var контекст = модель.СоздатьКонтекст();
      using var из = File.OpenRead(файл);
      return СлужбаОбмена.Принять(контекст, из);
    }, отчёт =>
    {
      // Имя базы могло прийти с пакетом; записи перечитываются сразу.
      ИмяБазыПробы.Запомнить(папка, отчёт.ИмяБазы);
      try
      {
        модель.ОбновитьВсё();
      }
      catch (Exception беда) when (беда is not OutOfMemoryException)
      {
        Сбой.Записать(беда, "");
      }
    }, сессия: модель.Сессия, потомТекст: "Пакет принят — перечитываю записи…");
    if (результат.Отказано)
    {
      return;
    }
    if (результат.Беда is { } беданаПриёме)
    {
      await Сказать(верх, "Не принялось", "Ничего не изменилось: " + беданаПриёме.Message);
      return;
    }
    var итог = new FAContentDialog { Title = "Пакет принят" };
    итог.Content = new Avalonia.Controls.ScrollViewer
    {
      MaxHeight = 400,
      Content = new SelectableTextBlock
        {
          Text = результат.Значение.Текстом(),
          TextWrapping = Avalonia.Media.TextWrapping.Wrap,
          MaxWidth = 420,
          FontSize = 12.5
        }
    };
    итог.CloseButtonText = "Закрыть";
    await итог.ShowAsync(верх);
  }

  private static Task Сказать(TopLevel верх, string заголовок, string текст)
  {
    var диалог = new FAContentDialog { Title = заголовок };
    диалог.Content = new TextBlock { Text = текст, TextWrapping = Avalonia.Media.TextWrapping.Wrap, MaxWidth = 420 };
    диалог.CloseButtonText = "Понятно";
    return ПоказатьКогдаМожно(диалог, верх);
  }

  /// <summary>Сообщает, что присланный файл не открылся.</summary>
  public static Task СказатьНеПришёл(Control якорь, string беда)
  {
    var верх = TopLevel.GetTopLevel(якорь);
    if (верх == null)
    {
      return Task.CompletedTask;
    }
    return Сказать(верх, "Присланный файл не открылся", "Программа не смогла прочитать присланный файл: " + беда);
  }

  /// <summary>
  /// Показывает диалог, когда показать можно: пока это не выходит, пробует снова раз в секунду,
  /// до 600 попыток.
  /// </summary>
  private static async Task<FAContentDialogResult> ПоказатьКогдаМожно(FAContentDialog диалог, TopLevel верх)
  {
    var попытка = 0;
    while (true)
    {
      try
      {
        return await диалог.ShowAsync(верх);
      }
      catch (InvalidOperationException) when (попытка < 600)
      {
        await Task.Delay(1000);
      }
      попытка++;
    }
  }
}
