using System.Diagnostics;
using System.Text.Json;

namespace CybeRio.Data.Открытие;

/// <summary>
/// Замок базы: файл рядом с базой, где записано, какое устройство и какой процесс её держит.
/// База открыта на одном устройстве за раз; держатель подновляет отметку, брошенный замок протухает.
/// </summary>
public sealed class ЗамокБазы : IDisposable
{
    /// <summary>Замок без подновления дольше срока считается брошенным.</summary>
    public static readonly TimeSpan Срок = TimeSpan.FromMinutes(2);
    private static readonly TimeSpan Шаг = TimeSpan.FromSeconds(30);

    private readonly string _файл;
    private readonly TimeProvider _время;
    private readonly ITimer _таймер;
    private СведенияОЗамке _свой;

    /// <summary>Кто перехватил замок, пока база была открыта здесь.</summary>
    public СведенияОЗамке? Чужой { get; private set; }

    /// <summary>Замок перехвачен другим устройством или процессом (приходит из фонового потока).</summary>
    public event Action<СведенияОЗамке>? Перехвачен;

    private ЗамокБазы(string файл, TimeProvider время)
    {
        _файл = файл;
        _время = время;
        _свой = Отметка();
        File.WriteAllText(_файл, JsonSerializer.Serialize(_свой));
        _таймер = время.CreateTimer(_ => Подновить(), null, Шаг, Шаг);
    }

    /// <summary>Файл замка базы.</summary>
    public static string Файл(string путьБазы) => Path.GetFullPath(путьБазы) + ".замок";

    /// <summary>Кто держит базу сейчас; <c>null</c> — никто (или замок брошен).</summary>
    public static СведенияОЗамке? ЗанятаКем(string путьБазы, TimeProvider? время = null)
    {
        var кто = Прочитать(Файл(путьБазы));
        if (кто is null || кто.Протух((время ?? TimeProvider.System).GetUtcNow(), Срок)) return null;
        // Процесс этого компьютера, которого уже нет, замок бросил.
        if (кто.Устройство == Environment.MachineName && !Жив(кто.Процесс)) return null;
        return кто;
    }

    /// <summary>Берёт замок базы на это устройство и этот процесс.</summary>
    public static ЗамокБазы Захватить(string путьБазы, TimeProvider? время = null) =>
        new(Файл(путьБазы), время ?? TimeProvider.System);

    private СведенияОЗамке Отметка() =>
        new(Environment.MachineName, Environment.UserName, _время.GetUtcNow(), Environment.ProcessId);

    private bool Свой(СведенияОЗамке там) => там.Устройство == _свой.Устройство && там.Процесс == _свой.Процесс;

    private void Подновить()
    {
        lock (_таймер)
        {
            if (Чужой is not null) return;
            if (Прочитать(_файл) is { } там && !Свой(там))
            {
                Чужой = там;
                Перехвачен?.Invoke(там);
                return;
            }
            _свой = Отметка();
            try { File.WriteAllText(_файл, JsonSerializer.Serialize(_свой)); } catch (IOException) { }
        }
    }

    private static СведенияОЗамке? Прочитать(string файл)
    {
        try { return File.Exists(файл) ? JsonSerializer.Deserialize<СведенияОЗамке>(File.ReadAllText(файл)) : null; }
        catch (Exception е) when (е is IOException or JsonException or UnauthorizedAccessException) { return null; }
    }

    private static bool Жив(int процесс)
    {
        try { using var п = Process.GetProcessById(процесс); return !п.HasExited; }
        catch (Exception е) when (е is ArgumentException or InvalidOperationException) { return false; }
    }

    /// <summary>Отпускает замок; чужой замок остаётся на месте.</summary>
    public void Dispose()
    {
        _таймер.Dispose();
        lock (_таймер)
            if (Чужой is null && Прочитать(_файл) is { } там && Свой(там))
                try { File.Delete(_файл); } catch (IOException) { }
    }
}
