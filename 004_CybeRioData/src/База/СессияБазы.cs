using System.Security.Cryptography;
using System.Text;
using CybeRio.Data.Отмена;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Открытие;

/// <summary>
/// Открытая база: владеет соединением и замком, раздаёт контексты, снимает копии.
/// Все контексты сессии идут через одно соединение; фоновая работа занимает его через <see cref="Занять"/>.
/// </summary>
public sealed class СессияБазы : IDisposable
{
    /// <summary>Устройство для отметок записей: одно на компьютер.</summary>
    private static readonly Guid Устройство = new(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)));

    private readonly SqliteConnection _подключение;
    private readonly ЗамокБазы? _замок;
    private readonly SemaphoreSlim _вход = new(1, 1);
    private int _фоном;
    private long _версияПриЗакрытии;

    public СессияБазы(string полный, SqliteConnection подключение, ЗамокБазы? замок, ТипРазмещения размещение,
        bool толькоЧтение, string? пароль)
    {
        Путь = полный;
        _подключение = подключение;
        _замок = замок;
        Размещение = размещение;
        ТолькоЧтение = толькоЧтение;
        Пароль = пароль;
        ИдентификаторБазы = ОткрывательБазы.ПрочитатьМету(подключение, ПризнакиФайла.КлючИдентификатораБазы) ?? string.Empty;
        ВерсияСхемыФайла = ПризнакиФайла.ПрочитатьВерсиюФайла(подключение);
        if (замок is not null) замок.Перехвачен += кто => ЗамокПерехвачен?.Invoke(кто);
    }

    public string Путь { get; }
    public string? Пароль { get; }
    public bool Зашифрована => Пароль is not null;
    public bool ТолькоЧтение { get; }
    public ТипРазмещения Размещение { get; }
    public bool Закрыта { get; private set; }
    public string ИдентификаторБазы { get; }
    /// <summary>Версия схемы, записанная в файле при открытии.</summary>
    public int ВерсияСхемыФайла { get; }
    /// <summary>Журнал отмены этой сессии.</summary>
    public ЖурналОтмены Отмена { get; } = new();

    /// <summary>Счётчик записей в базу за сессию: только растёт.</summary>
    public long ВерсияДанных => Закрыта ? _версияПриЗакрытии : SQLitePCL.raw.sqlite3_total_changes(_подключение.Handle);

    /// <summary>Замок базы перехвачен (событие из фонового потока).</summary>
    public event Action<СведенияОЗамке>? ЗамокПерехвачен;
    /// <summary>Кто перехватил замок, если перехватил.</summary>
    public СведенияОЗамке? ЧужойЗамок => _замок?.Чужой;

    /// <summary>Идёт фоновая работа с базой.</summary>
    public bool ЗанятаФоном => Volatile.Read(ref _фоном) > 0;

    /// <summary>Новый контекст на соединении сессии: отметки, журнал изменений и отмены при сохранении.</summary>
    public КонтекстБазы СоздатьКонтекст()
    {
        ObjectDisposedException.ThrowIf(Закрыта, this);
        var настройки = new DbContextOptionsBuilder<КонтекстБазы>()
            .UseSqlite(_подключение, ОткрывательБазы.НастроитьSqlite)
            .AddInterceptors(new ПерехватчикСохранения(Устройство, null, Отмена))
            .Options;
        return new КонтекстБазы(настройки) { Отмена = Отмена };
    }

    /// <summary>Занимает базу под работу: <c>сразу</c> — на этом потоке, иначе — фоном (видно по <see cref="ЗанятаФоном"/>).</summary>
    public Занятие Занять(bool сразу)
    {
        if (!сразу) Interlocked.Increment(ref _фоном);
        return new Занятие(this, !сразу);
    }

    public РезервныеКопии Копии() => new(Путь, null, _подключение);

    /// <summary>Снимает резервную копию живой базы; возвращает путь архива.</summary>
    /// <param name="просто">Копия по просьбе человека, а не перед делом; снимается так же.</param>
    public string СнятьКопию(bool просто = false) =>
        ОткрывательБазы.СнятьКопию(Путь, _подключение, new ПараметрыОткрытия
        {
            Пароль = Пароль,
            ИмяБазы = ОткрывательБазы.ПрочитатьМету(_подключение, ПризнакиФайла.КлючИмениБазы),
        });

    /// <summary>Копия, если сегодня её ещё не снимали; иначе <c>null</c>.</summary>
    public string? СнятьКопиюРазВДень() =>
        Копии().Осмотреть().Последняя is { } последняя && последняя.ToLocalTime().Date == DateTime.Today ? null : СнятьКопию();

    /// <summary>Отметка чистого закрытия: поставить при уходе, снять при возвращении к работе.</summary>
    public void ОтметитьЧистоеЗакрытие(bool чисто)
    {
        if (!ТолькоЧтение && !Закрыта)
            ОткрывательБазы.ЗаписатьМету(_подключение, ПризнакиФайла.КлючЧистоеЗакрытие, чисто ? "1" : "0");
    }

    /// <summary>Сжимает файл; возвращает новый размер.</summary>
    public long Сжать()
    {
        ПризнакиФайла.Сжать(_подключение);
        using (var команда = _подключение.CreateCommand())
        {
            команда.CommandText = "PRAGMA wal_checkpoint(TRUNCATE);";
            команда.ExecuteNonQuery();
        }
        return РазмерФайла();
    }

    public IReadOnlyList<string> ПроверитьЦелостность() => ПризнакиФайла.ПроверитьЦелостность(_подключение);

    /// <summary>Размер файла базы вместе с журналом WAL.</summary>
    public long РазмерФайла() =>
        new FileInfo(Путь).Length + (File.Exists(Путь + "-wal") ? new FileInfo(Путь + "-wal").Length : 0);

    /// <summary>Закрывает, ничего не записывая в файл (замок перехвачен: база уже не наша).</summary>
    public void ЗакрытьБезЗаписи() => Закрыть(чисто: false);

    /// <summary>Закрывает с отметкой чистого закрытия и отпускает замок.</summary>
    public void Dispose() => Закрыть(чисто: true);

    private void Закрыть(bool чисто)
    {
        if (Закрыта) return;
        if (чисто) ОтметитьЧистоеЗакрытие(true);
        _версияПриЗакрытии = ВерсияДанных;
        Закрыта = true;
        _подключение.Dispose();
        _замок?.Dispose();
    }

    /// <summary>Занятие базы работой; вход — исключительный доступ к соединению.</summary>
    public sealed class Занятие : IDisposable
    {
        private readonly СессияБазы _сессия;
        private bool _фоном;

        internal Занятие(СессияБазы сессия, bool фоном) => (_сессия, _фоном) = (сессия, фоном);

        /// <summary>Ждёт соединение и держит его до Dispose ответа.</summary>
        public IDisposable Войти()
        {
            _сессия._вход.Wait();
            return new Выход(_сессия._вход);
        }

        public void Dispose()
        {
            if (_фоном) Interlocked.Decrement(ref _сессия._фоном);
            _фоном = false;
        }
    }

    private sealed class Выход(SemaphoreSlim вход) : IDisposable
    {
        private int _вышли;
        public void Dispose() { if (Interlocked.Exchange(ref _вышли, 1) == 0) вход.Release(); }
    }
}
