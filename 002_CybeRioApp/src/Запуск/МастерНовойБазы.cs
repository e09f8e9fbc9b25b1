using System;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CybeRio.Data.Открытие;

namespace CybeRio.App.ViewModels;

/// <summary>Шаг мастера новой базы.</summary>
public enum ШагМастера
{
    /// <summary>Название и папка.</summary>
    Место,
    /// <summary>Сводка перед созданием.</summary>
    Проверка,
    /// <summary>База создаётся.</summary>
    Создаю,
    /// <summary>Создана — открыть.</summary>
    Готово,
    /// <summary>Перенос базы старой версии.</summary>
    СтараяВерсия,
}

/// <summary>Чем закрылся мастер новой базы.</summary>
public enum ИтогМастера
{
    /// <summary>База создана и открыта: <see cref="МастерНовойБазы.Сессия"/>.</summary>
    Создана,
    /// <summary>Вместо новой — перенести базу старой версии.</summary>
    Перенос,
    /// <summary>Вместо новой — открыть файл базы.</summary>
    ОткрытьФайл,
}

/// <summary>
/// Мастер новой базы: название и папка, сводка, создание, готово.
/// Созданная база остаётся открытой — её сессию забирает тот, кто открыл мастер.
/// </summary>
public sealed partial class МастерНовойБазы : ObservableObject
{
    private ШагМастера _шаг = ШагМастера.Место;
    private string _имя = "Домашние финансы";
    private string _папка;
    private string? _беда;
    private string _ход = string.Empty;
    private bool _работает;
    private bool _отменено;
    private string? _образец;

    public МастерНовойБазы(string папка) => _папка = папка;

    public ШагМастера Шаг
    {
        get => _шаг;
        private set
        {
            if (!SetProperty(ref _шаг, value)) return;
            OnPropertyChanged(nameof(КнопкиШагов));
            OnPropertyChanged(nameof(СозданиеГотово));
            OnPropertyChanged(nameof(МожноДалее));
            OnPropertyChanged(nameof(ЭтоМесто));
            OnPropertyChanged(nameof(ЭтоПроверка));
            OnPropertyChanged(nameof(ЭтоСоздаю));
            OnPropertyChanged(nameof(ЭтоГотово));
        }
    }

    public bool ЭтоМесто => Шаг == ШагМастера.Место;
    public bool ЭтоПроверка => Шаг == ШагМастера.Проверка;
    public bool ЭтоСоздаю => Шаг == ШагМастера.Создаю;
    public bool ЭтоГотово => Шаг == ШагМастера.Готово;

    /// <summary>Название базы — оно же имя файла.</summary>
    public string Имя
    {
        get => _имя;
        set { if (SetProperty(ref _имя, value)) { OnPropertyChanged(nameof(Путь)); OnPropertyChanged(nameof(МожноДалее)); } }
    }

    /// <summary>Папка, где ляжет файл.</summary>
    public string Папка
    {
        get => _папка;
        set { if (SetProperty(ref _папка, value)) OnPropertyChanged(nameof(Путь)); }
    }

    /// <summary>Файл новой базы.</summary>
    public string Путь => System.IO.Path.Combine(Папка, Имя.Trim() + ".дф");

    /// <summary>База-образец: из неё берутся справочники.</summary>
    public string? Образец { get => _образец; private set => SetProperty(ref _образец, value); }

    public string? Беда { get => _беда; private set => SetProperty(ref _беда, value); }

    /// <summary>Что сейчас делается при создании.</summary>
    public string Ход { get => _ход; private set => SetProperty(ref _ход, value); }

    /// <summary>Идёт работа: окно не закрывается.</summary>
    public bool Работает
    {
        get => _работает;
        private set { if (SetProperty(ref _работает, value)) OnPropertyChanged(nameof(МожноДалее)); }
    }

    /// <summary>Открытая новая база — после шага «Готово».</summary>
    public СессияБазы? Сессия { get; private set; }

    public bool СозданиеГотово => Шаг == ШагМастера.Готово;

    /// <summary>Кнопки «Назад/Далее/Отмена» видны, пока база не создаётся и не создана.</summary>
    public bool КнопкиШагов => Шаг is ШагМастера.Место or ШагМастера.Проверка or ШагМастера.СтараяВерсия;

    public bool МожноДалее => !Работает && КнопкиШагов && Имя.Trim().Length > 0;

    /// <summary>
    /// Можно ли писать в папку: пробный файл создаётся и стирается. Null — можно, иначе объяснение.
    /// </summary>
    public static string? ПробаЗаписи(string папка)
    {
        try
        {
            Directory.CreateDirectory(папка);
            var проба = System.IO.Path.Combine(папка, ".проба-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(проба, []);
            File.Delete(проба);
            return null;
        }
        catch (Exception ошибка) when (ошибка is IOException or UnauthorizedAccessException)
        {
            return "В папку «" + папка + "» не получается записать: " + ошибка.Message + " Выберите другую папку.";
        }
    }

    /// <summary>Следующий шаг; ложь — остались на месте (причина в <see cref="Беда"/>).</summary>
    public bool Далее()
    {
        if (!МожноДалее || Шаг != ШагМастера.Место) return false;
        Беда = null;
        if (Имя.Trim().IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
        {
            Беда = "В названии есть знаки, которых не бывает в имени файла.";
            return false;
        }
        if (ПробаЗаписи(Папка) is { } проба)
        {
            Беда = проба;
            return false;
        }
        if (File.Exists(Путь))
        {
            Беда = "База «" + System.IO.Path.GetFileName(Путь) + "» здесь уже есть. Выберите другое название — или откройте её из списка баз.";
            return false;
        }
        Шаг = ШагМастера.Проверка;
        return true;
    }

    /// <summary>Предыдущий шаг; ложь — уже на первом или сейчас нельзя.</summary>
    public bool Назад()
    {
        if (!КнопкиШагов || Шаг == ШагМастера.Место) return false;
        Беда = null;
        Шаг = ШагМастера.Место;
        return true;
    }

    /// <summary>Перейти к пройденному шагу («изменить» в сводке).</summary>
    public bool Перейти(ШагМастера шаг)
    {
        if (!КнопкиШагов || шаг == Шаг || шаг is not (ШагМастера.Место or ШагМастера.Проверка)) return false;
        return шаг == ШагМастера.Место ? Назад() : Далее();
    }

    public void ВыбратьФайлОбразца(string путь) => Образец = путь;

    /// <summary>Создать базу и открыть её; при неудаче — снова сводка и объяснение.</summary>
    public async Task СоздатьПоШагам()
    {
        if (Шаг != ШагМастера.Проверка || Работает) return;
        _отменено = false;
        Беда = null;
        Работает = true;
        Шаг = ШагМастера.Создаю;
        Ход = "Создаётся база…";
        var путь = Путь;
        var имя = Имя.Trim();
        var образец = Образец;
        try
        {
            var итог = await Task.Run(() =>
            {
                var открыта = new ОткрывательБазы().Открыть(путь, new ПараметрыОткрытия
                {
                    СоздатьЕслиНет = true,
                    ИмяБазы = имя,
                    Журнал = слово => Avalonia.Threading.Dispatcher.UIThread.Post(() => Ход = слово),
                });
                if (открыта.Сессия is { } новая && образец is not null)
                    Засеять(новая, образец);
                else if (открыта.Сессия is { } пустая)
                    new CybeRio.Data.Засев.Засеиватель().ЗасеятьНовуюБазу(пустая, new CybeRio.Data.Засев.ОтветыМастера());
                return открыта;
            });
            if (итог.Сессия is null)
            {
                Беда = итог.Сообщение ?? "Создать базу не получилось.";
                Шаг = ШагМастера.Проверка;
                return;
            }
            if (_отменено)
            {
                итог.Сессия.Dispose();
                Шаг = ШагМастера.Проверка;
                return;
            }
            Сессия = итог.Сессия;
            Шаг = ШагМастера.Готово;
        }
        catch (Exception ошибка)
        {
            Сбой.Записать(ошибка, "создание базы");
            Беда = "Создать базу не получилось: " + ошибка.Message;
            Шаг = ШагМастера.Проверка;
        }
        finally
        {
            Работает = false;
        }
    }

    /// <summary>Справочники новой базы — из образца (МастерНовойБазы.Образец.cs).</summary>
    partial void Засеять(СессияБазы новая, string образец);

    /// <summary>Отменить создание: созданная база закрывается, мастер возвращается к сводке.</summary>
    public void Отменить() => _отменено = true;
}
