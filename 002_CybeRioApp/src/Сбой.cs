using System.IO;
using System.Text;
using Avalonia.Logging;
using CybeRio.Data.Открытие;

namespace CybeRio.App;

/// <summary>
/// Журнал сбоев — чтобы на пользователя не сваливалась любая ошибка, а
/// потом можно было понять, что случилось.
///
/// Запись уходит в консоль и в файл рядом с программой (или в профиль
/// пользователя, если туда писать нельзя). Метка запуска показывает, не
/// оборвался ли прошлый прогон.
/// </summary>
public static class Сбой
{
    private const string Имя = "сбой.log";

    /// <summary>
    /// Ловит ошибки, которым некуда упасть: необработанные исключения и те,
    /// что сорвались в фоновой задаче так, что их никто не дождался.
    /// Ошибки из журнала самой Avalonia отдельно ведёт <see cref="СлушатьAvalonia"/>.
    /// </summary>
    public static void Ловить()
    {
        AppDomain.CurrentDomain.UnhandledException += (_, событие) =>
            Записать(событие.ExceptionObject as Exception, "необработанное исключение");

        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, событие) =>
        {
            Записать(событие.Exception, "исключение в фоновой задаче");
            // Marking the exception observed stops the runtime's unobserved-task escalation from
            // terminating the process.
            событие.SetObserved();    // ошибка учтена, процесс не роняем
        };
    }

    /// <summary>
    /// Слушает журнал самой Avalonia: ошибки оттуда пишутся в журнал сбоев.
    /// Приёмник выставляется один; заданный раньше ведём дальше.
    /// </summary>
    public static void СлушатьAvalonia() =>
        Logger.Sink = new ЖурналОшибокAvalonia(Logger.Sink);

    /// <summary>
    /// Ошибка IME-контекста, которую Avalonia пишет при закрытии окна и которую
    /// путать со сбоем нельзя: в ней есть «destroying the context» и «UnknownMethod».
    /// </summary>
    public static bool БезвреднаяОшибкаAvalonia(
        string область, string шаблон, object?[] значения)
    {
        // Only the IME area is filtered; the same text in any other area is still recorded as a
        // failure.
        if (!string.Equals(область, "IME", StringComparison.Ordinal))
            return false;
        // Template and values are joined because the marker text may sit in either the template or
        // one of its arguments.
        string сборка = шаблон + " " + string.Join(" ", значения.Select(з => з?.ToString() ?? string.Empty));
        return сборка.Contains("destroying the context", StringComparison.OrdinalIgnoreCase)
            && сборка.Contains("UnknownMethod", StringComparison.Ordinal);
    }

    /// <summary>
    /// Записывает в журнал готовый текст — для случаев, когда исключения нет,
    /// а молчать уже нельзя.
    /// </summary>
    public static void ЗаписатьТекст(string текст, string откуда)
    {
        string запись = new StringBuilder()
            .AppendLine(new string('—', 60))
            .AppendLine($"{DateTime.Now:dd.MM.yyyy HH:mm:ss}  {откуда}")
            .AppendLine($"версия {System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version}")
            .AppendLine()
            .AppendLine(текст)
            .AppendLine()
            .ToString();

        Console.Error.Write(запись);
        // Console output happens first, so the record is not lost entirely when the file write
        // fails.
        try { File.AppendAllText(Путь(), запись, Encoding.UTF8); }
        catch { }
    }

    /// <summary>
    /// Единственная дверь для всех источников сбоя.
    /// </summary>
    public static void Записать(Exception? беда, string откуда = "сбой")
    {
        // A null ExceptionObject, which the cast above gives for non-Exception throws, is dropped
        // silently.
        if (беда == null) return;

        string запись = new StringBuilder()
            .AppendLine(new string('—', 60))
            .AppendLine($"{DateTime.Now:dd.MM.yyyy HH:mm:ss}  {откуда}")
            .AppendLine($"версия {System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version}")
            .AppendLine()
            .AppendLine(беда.ToString())
            .AppendLine()
            .ToString();

        Console.Error.Write(запись);
        try { File.AppendAllText(Путь(), запись, Encoding.UTF8); }
        catch { /* журнал не записался — и ладно; приложение держать важнее */ }
    }

    /// <summary>
    /// Оборвался ли прошлый прогон: метка запуска осталась с прошлого раза.
    /// </summary>
    public static bool ПрошлыйЗапускОборвался { get; private set; }

    /// <summary>
    /// Отмечает запуск: пока программа жива, метка есть. Успешный выход её
    /// убирает, так что она остается только после сбоя — и следующий запуск видит,
    /// что прошлый не был доведен до конца. Так опознаются и те сбои, от которых
    /// записать ничего нельзя, — погасшие процессом.
    /// </summary>
    public static void Начать()
    {
        try
        {
            string метка = ПутьМетки();
            // Existence is read before the marker is rewritten; reversing these two lines would
            // always report an abrupt end.
            ПрошлыйЗапускОборвался = File.Exists(метка);
            File.WriteAllText(метка, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Encoding.UTF8);
        }
        catch { ПрошлыйЗапускОборвался = false; }
    }

    /// <summary>Программа вышла сама, а не погасла — метку снимаем.</summary>
    public static void Завершить()
    {
        try
        {
            string метка = ПутьМетки();
            // Must run only on orderly shutdown; a crash that skips it leaves the marker for the
            // next start to detect.
            if (File.Exists(метка)) File.Delete(метка);
        }
        catch { }
    }

    /// <summary>
    /// The marker lives next to the log, so it follows the same portable-or-profile choice as Путь.
    /// </summary>
    public static string ПутьМетки() =>
        Path.Combine(Path.GetDirectoryName(Путь())!, ИмяМетки);

    private const string ИмяМетки = "запущена.метка";

    /// <summary>
    /// Журнал прошлого прогона, если он что-то записал.
    /// </summary>
    public static string? Прошлое()
    {
        try
        {
            string путь = Путь();
            if (!File.Exists(путь)) return null;
            string текст = File.ReadAllText(путь, Encoding.UTF8);
            return текст.Length == 0 ? null : текст;
        }
        catch { return null; }
    }

    /// <summary>Забыть прошлый сбой, чтобы следующий запуск не пугал тем же.</summary>
    public static void Забыть()
    {
        try
        {
            string путь = Путь();
            if (!File.Exists(путь)) return;
            // прошлый журнал сохраняем рядом
            File.Copy(путь, ПутьПрошлого(), overwrite: true);
            File.Delete(путь);
        }
        catch { }
    }

    public static string ПутьПрошлого() =>
        Path.Combine(Path.GetDirectoryName(Путь())!, "сбой-прошлый.log");

    /// <summary>
    /// Хвост журнала сбоев: текущего, если в нём что-то есть, — иначе прошлого,
    /// куда запись перевело «Забыть».
    /// </summary>
    public static string? Хвост(int знаков = 1500)
    {
        try
        {
            string путь = Путь();
            // An empty current log falls back to the previous one, which Забыть moved aside.
            if (!File.Exists(путь) || new FileInfo(путь).Length == 0)
                путь = ПутьПрошлого();
            if (!File.Exists(путь)) return null;
            string запись = File.ReadAllText(путь, Encoding.UTF8).Trim();
            if (запись.Length == 0) return null;
            // Only the last знаков characters are kept, prefixed with an ellipsis to show
            // truncation.
            return запись.Length > знаков ? "…" + запись[^знаков..] : запись;
        }
        catch { return null; }
    }

    /// <summary>
    /// Куда писать журнал. Каталог установки берут только если туда удаётся
    /// запись; иначе — профиль пользователя. macOS — всегда каталог данных.
    /// </summary>
    public static string Путь()
    {
        if (OperatingSystem.IsMacOS()) return СписокБаз.ГдеХранить(Имя);

        string портативный = System.IO.Path.Combine(AppContext.BaseDirectory, Имя);
        // Writability is probed with a real file because a directory may exist yet refuse writes;
        // this runs on every call, so each log write repeats the probe.
        try
        {
            string проба = System.IO.Path.Combine(AppContext.BaseDirectory, ".проба");
            File.WriteAllText(проба, string.Empty);
            File.Delete(проба);
            return портативный;
        }
        catch
        {
            // Каталог закрыт на запись (Program Files и т. п.):
            // пишем в профиль пользователя.
            string каталог = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Домашние финансы");
            // CreateDirectory does nothing if the folder already exists, so repeated calls are
            // harmless.
            System.IO.Directory.CreateDirectory(каталог);
            return System.IO.Path.Combine(каталог, Имя);
        }
    }

    /// <summary>
    /// Приёмник журнала Avalonia: ошибки пишет в журнал сбоев, а всё, что
    /// нужно прежнему приёмнику, передаёт ему дальше.
    /// </summary>
    private sealed class ЖурналОшибокAvalonia : ILogSink
    {
        private readonly ILogSink? прежний;

        public ЖурналОшибокAvalonia(ILogSink? прежний) => this.прежний = прежний;

        public bool IsEnabled(LogEventLevel level, string area) =>
            level >= LogEventLevel.Error || (прежний?.IsEnabled(level, area) ?? false);

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate) =>
            Log(level, area, source, messageTemplate, Array.Empty<object?>());

        public void Log(LogEventLevel level, string area, object? source, string messageTemplate,
            params object?[] propertyValues)
        {
            if (level >= LogEventLevel.Error && !БезвреднаяОшибкаAvalonia(area, messageTemplate, propertyValues))
            {
                string текст = messageTemplate;
                // Arbitrary ToString overrides may throw; the bare template is kept then, so
                // logging never fails inside a logger.
                try
                {
                    текст = string.Join(" | ",
                        new[] { messageTemplate }.Concat(propertyValues.Select(з => з?.ToString() ?? "null")));
                }
                catch { }
                ЗаписатьТекст(текст, $"журнал Avalonia · {area} · {source?.GetType().Name}");
            }

            // Forwarding happens for every level, including errors already written to the crash
            // log, so the previous sink sees the same events as before.
            if (прежний != null && прежний.IsEnabled(level, area))
                прежний.Log(level, area, source, messageTemplate, propertyValues);
        }
    }
}
