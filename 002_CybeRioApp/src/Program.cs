using System;
using System.Diagnostics;
using Avalonia;
using Avalonia.Media;
using CybeRio.App.Обновления;
using CybeRio.Data.Открытие;

namespace CybeRio.App;

public sealed class Program
{
    /// <summary>
    /// Ключ обновления: новая копия ждёт, пока старая выйдет, и только тогда берёт
    /// базу. Два процесса над одной базой путают блокировки.
    /// </summary>
    public const string ПослеОбновления = "--после-обновления";

    /// <summary>
    /// Сколько ждать старую копию.
    /// </summary>
    public static readonly TimeSpan СрокОжиданияПрежней = TimeSpan.FromMinutes(1);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(nint окно);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool IsIconic(nint окно);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    private static extern bool ShowWindow(nint окно, int команда);

    [STAThread]
    public static void Main(string[] args)
    {
        Сбой.Ловить();

        bool несколькоОкон = CybeRio.Data.Настройки.Оформление.ПрочитатьНесколькоОкон();
        // Новая копия ждёт старую: иначе две на одной базе путают блокировки.
        int? прежняя = ПрежняяКопия(args);
        if (прежняя is { } ид)
        {
            ДождатьсяПрежней(ид);
        }
        using var замок = new System.Threading.Mutex(true, @"Local\CybeRio.App.2", out bool первая);
        // После ключа обновления без ида новая копия сначала ждёт, что прежняя выйдет,
        // а уж потом проверяет: иначе через три секунды становится второй копией.
        if (!первая && прежняя == 0)
        {
            первая = ДождатьсяЗамка(замок, СрокОжиданияПрежней);
        }
        else if (!первая && прежняя is not null)
        {
            первая = ДождатьсяЗамка(замок, TimeSpan.FromSeconds(3));
        }
        // Вторую копию по свободной базе не глушим: базы в ней никто не держит.
        bool свободнаяБаза = !первая && СвободнаяБазаВАргументах(args);
        if (!Работаем(первая, несколькоОкон, свободнаяБаза))
        {
            ПоднятьОткрытуюКопию();
            return;
        }

        НетOpenSsl = OperatingSystem.IsLinux() && !ШифрованиеLinux.Есть();
        if (первая && !НетOpenSsl)
        {
            Сбой.Начать();
        }

        // Ярлык приложения — на случай, если в установке файл ещё прежний.
        if (первая && OperatingSystem.IsLinux() && !НетOpenSsl)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => ПроверкаОбновлений.ПоправитьЯрлыкLinux());
        }

        try
        {
            AppBuilder app = BuildAvaloniaApp();
            Сбой.СлушатьAvalonia();
            app.StartWithClassicDesktopLifetime(args);
            if (первая && !НетOpenSsl)
            {
                Сбой.Завершить();
            }
        }
        catch (Exception ошибка)
        {
            Сбой.Записать(ошибка, "");
            throw;
        }
    }

    /// <summary>
    /// На Linux не нашлась библиотека шифрования OpenSSL.
    /// </summary>
    public static bool НетOpenSsl { get; private set; }

    /// <summary>
    /// Любое из трёх условий держит копию живой.
    /// </summary>
    public static bool Работаем(bool первая, bool несколькоОкон, bool свободнаяБаза) =>
        первая || несколькоОкон || свободнаяБаза;

    /// <summary>
    /// Ид прежней копии из ключа обновления; 0 — ключ без ида.
    /// </summary>
    public static int? ПрежняяКопия(string[] аргументы)
    {
        foreach (string арг in аргументы ?? System.Array.Empty<string>())
        {
            if (арг == ПослеОбновления)
            {
                return 0;
            }
            // ключ и ид склеены без пробела.
            if (арг.StartsWith(ПослеОбновления + "=", StringComparison.Ordinal))
            {
                return int.TryParse(арг[(ПослеОбновления.Length + 1)..], out int ид) && ид > 0 ? ид : 0;
            }
        }
        return OperatingSystem.IsLinux() ? РодительТакойЖе() : null;
    }

    /// <summary>
    /// Родитель того же имени — старая копия перезапустила нас.
    /// </summary>
    private static int? РодительТакойЖе()
    {
        try
        {
            string stat = System.IO.File.ReadAllText("/proc/self/stat");
            // имя в скобках может содержать пробелы, скобки и прочее: читать честно с конца.
            string родитель = stat[(stat.LastIndexOf(')') + 2)..].Split(' ')[1];
            bool такой = System.IO.File.ReadAllText($"/proc/{родитель}/comm").Trim()
                == System.IO.File.ReadAllText("/proc/self/comm").Trim();
            return такой && int.TryParse(родитель, out int ход) ? ход : null;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Ждать, пока старая копия выйдет. Уже вышла — возвращаемся сразу.
    /// </summary>
    public static void ДождатьсяПрежней(int ид)
    {
        if (ид <= 0 || ид == Environment.ProcessId)
        {
            return;
        }
        try
        {
            using Process прежняя = Process.GetProcessById(ид);
            using Process я = Process.GetCurrentProcess();
            // Чужой процесс с тем же идом не ждём.
            if (прежняя.ProcessName == я.ProcessName)
            {
                прежняя.WaitForExit(СрокОжиданияПрежней);
            }
        }
        catch (Exception ошибка) when (ошибка is ArgumentException
                                            or InvalidOperationException
                                            or System.ComponentModel.Win32Exception)
        {
            // прежней уже нет — ждать нечего.
        }
    }

    /// <summary>
    /// Ждать, пока мутекс освободится, — но не дольше срока: брошенный мутекс
    /// (старая копия убита обновлением) считается освобождённым тут же.
    /// </summary>
    public static bool ДождатьсяЗамка(System.Threading.Mutex замок, TimeSpan срок)
    {
        try
        {
            return замок.WaitOne(срок);
        }
        catch (System.Threading.AbandonedMutexException)
        {
            return true;
        }
    }

    /// <summary>
    /// База из командной строки и свободна ли она сейчас — копии следом по ней
    /// разрешены. Ошибка чтения аргументов — нет; ошибка проверки замка — свободна.
    /// </summary>
    public static bool СвободнаяБазаВАргументах(string[] аргументы)
    {
        string? файл;
        try
        {
            файл = App.ФайлИзКоманднойСтроки(аргументы);
        }
        catch
        {
            return false;
        }
        if (файл is null)
        {
            return false;
        }
        try
        {
            return ЗамокБазы.ЗанятаКем(файл) is null;
        }
        catch
        {
            return true;
        }
    }

    /// <summary>
    /// Поднять окно уже открытой копии (только Windows).
    /// </summary>
    private static void ПоднятьОткрытуюКопию()
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }
        try
        {
            Process я = Process.GetCurrentProcess();
            foreach (Process копия in Process.GetProcessesByName(я.ProcessName))
            {
                if (копия.Id == я.Id || копия.MainWindowHandle == nint.Zero)
                {
                    continue;
                }
                ShowWindow(копия.MainWindowHandle, IsIconic(копия.MainWindowHandle) ? 9 : 5);
                SetForegroundWindow(копия.MainWindowHandle);
                break;
            }
        }
        catch
        {
            // окна не нашли — новая копия просто закроется, как прежде.
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
    {
        return AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace()
            .WithInterFont()
            .With(НастройкиОтрисовки())
            // WM_CLASS для доски задач Cinnamon: без него окно задачи считает чужим
            // и показывает ярлык кнопкой из Mint-Y.
            .With(new X11PlatformOptions { WmClass = "domashnie-finansy" })
            // Знаки валют, в том числе ₽, отдаём основному шрифту.
            .With(ЗапасныеШрифты());
    }

    /// <summary>Что пошло в отрисовку Win32.</summary>
    public static Win32PlatformOptions? Применённые { get; private set; }

    /// <summary>Настройки отрисовки из сохранённого оформления.</summary>
    public static Win32PlatformOptions НастройкиОтрисовки()
    {
        var (подсказки, безВидеокарты) = CybeRio.Data.Настройки.Оформление.ПрочитатьОтрисовку();
        Применённые = НастройкиОтрисовки(подсказки, безВидеокарты,
            OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(10));
        return Применённые;
    }

    /// <summary>
    /// Без видеокарты или на Windows старше 10 — программная отрисовка.
    /// </summary>
    public static Win32PlatformOptions НастройкиОтрисовки(
        bool подсказкиВнутриОкна, bool безВидеокарты, bool стараяWindows)
    {
        if (!стараяWindows && !безВидеокарты)
        {
            return new Win32PlatformOptions { OverlayPopups = подсказкиВнутриОкна };
        }
        return new Win32PlatformOptions
        {
            RenderingMode = new[] { Win32RenderingMode.Software },
            OverlayPopups = подсказкиВнутриОкна
        };
    }

    /// <summary>
    /// Запасной шрифт Avalonia для знаков валют, в том числе ₽.
    /// </summary>
    public static FontManagerOptions ЗапасныеШрифты()
    {
        return new FontManagerOptions
        {
            FontFallbacks = new[]
            {
                new FontFallback
                {
                    FontFamily = new FontFamily("fonts:Inter#Inter"),
                    UnicodeRange = new UnicodeRange(0x20A0, 0x20CF)
                }
            }
        };
    }
}
