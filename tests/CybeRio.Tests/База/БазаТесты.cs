/*
 * Runs the data layer against real files in a temporary folder. ОткрывательБазы opens or creates a
 * file and reports an ИсходОткрытия, plus a session on success, and the session hands out
 * contexts. ШифрБазы encrypts, re-keys and decrypts the file. A lock file names the machine and
 * process holding the base. Deletions are soft and can be undone through the undo journal, and
 * backups restore into a new file. Sessions are disposed before a file is reopened, and Dispose
 * removes the folder with everything in it.
 */
using CybeRio.Core.Сущности;
using CybeRio.Data;
using CybeRio.Data.Открытие;
using CybeRio.Data.Отмена;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace CybeRio.Tests.База;

public sealed class БазаТесты : IDisposable
{
    /// <summary>
    /// Each test instance gets a fresh folder, so tests never share a base file.
    /// </summary>
    private readonly string _папка = Directory.CreateTempSubdirectory("база-").FullName;
    private string Путь => Path.Combine(_папка, "Дом.дф");

    public void Dispose() => Directory.Delete(_папка, true);

    /// <summary>
    /// The file is created when missing. Without a password, an encrypted file reports Зашифрована
    /// instead of a session.
    /// </summary>
    private static РезультатОткрытия Открыть(string путь, string? пароль = null) =>
        new ОткрывательБазы().Открыть(путь, new ПараметрыОткрытия { СоздатьЕслиНет = true, Пароль = пароль });

    /// <summary>Валюта, счёт, статья и операция по счёту.</summary>
    private static Счёт Записать(СессияБазы сессия)
    {
        // Rows refer to each other through Ид values read before SaveChanges, and all of them are
        // saved in one call.
        using var база = сессия.СоздатьКонтекст();
        var рубль = new ЕдиницаУчёта { Название = "Рубль", Код = "RUB" };
        var счёт = new Счёт { Название = "Кошелёк", ЕдиницаИд = рубль.Ид };
        var статья = new Статья { Название = "Еда" };
        var операция = new Операция { Дата = new DateOnly(2026, 12, 1), Подтверждена = true };
        // The one movement is -50000 minor units; later tests reopen the base and check it.
        база.AddRange(рубль, счёт, статья, операция,
            new ДвижениеПоСчёту { ОперацияИд = операция.Ид, СчётИд = счёт.Ид, ЕдиницаИд = рубль.Ид, Сумма = -50000 });
        база.SaveChanges();
        return счёт;
    }

    /// <summary>
    /// The first session is disposed before reopening; while it is open, its lock makes another
    /// open report the base as busy.
    /// </summary>
    [Fact]
    public void Новая_база_записывается_закрывается_и_читается_снова()
    {
        using (var сессия = Открыть(Путь).Сессия!) Записать(сессия);
        using var снова = Открыть(Путь).Сессия!;
        using var база = снова.СоздатьКонтекст();
        Assert.Equal("Кошелёк", база.Счета.Single().Название);
        Assert.Equal("Еда", база.Статьи.Single().Название);
        Assert.Equal(-50000, база.Движения.Single().Сумма);
        // СозданоUtc is never set here, so a non-default value shows it is filled in when the row
        // is saved.
        Assert.NotEqual(default, база.Операции.Single().СозданоUtc);
    }

    [Fact]
    public void Зашифрованная_база_открывается_только_верным_паролем()
    {
        using (var сессия = Открыть(Путь).Сессия!) Записать(сессия);
        // The file is encrypted in place after its session is closed. A wrong password and a
        // missing password then give different outcomes.
        ШифрБазы.Зашифровать(Путь, "секрет");
        Assert.True(ШифрБазы.ФайлЗашифрован(Путь));
        Assert.Equal(ИсходОткрытия.НеверныйПароль, Открыть(Путь, "не тот").Исход);
        Assert.Equal(ИсходОткрытия.Зашифрована, Открыть(Путь).Исход);
        using var сессия2 = Открыть(Путь, "секрет").Сессия!;
        Assert.True(сессия2.Зашифрована);
        using (var база = сессия2.СоздатьКонтекст()) Assert.Equal("Кошелёк", база.Счета.Single().Название);
        // Closed here so the file is no longer held when the password changes; the using
        // declaration alone would keep it open until the method ends.
        сессия2.Dispose();
        ШифрБазы.СменитьПароль(Путь, "секрет", "новый");
        Assert.Equal(ИсходОткрытия.НеверныйПароль, Открыть(Путь, "секрет").Исход);
        // After decryption, the file opens with no password at all.
        ШифрБазы.Расшифровать(Путь, "новый");
        Assert.False(ШифрБазы.ФайлЗашифрован(Путь));
        Открыть(Путь).Сессия!.Dispose();
    }

    /// <summary>
    /// The first session stays open, so the second open sees its lock and reports this machine and
    /// process as the holder.
    /// </summary>
    [Fact]
    public void Занятая_база_говорит_кто_её_держит()
    {
        using var первая = Открыть(Путь).Сессия!;
        var вторая = Открыть(Путь);
        Assert.Equal(ИсходОткрытия.ЗанятаДругимУстройством, вторая.Исход);
        Assert.Equal(Environment.MachineName, вторая.Держатель!.Устройство);
        Assert.Equal(Environment.ProcessId, вторая.Держатель.Процесс);
    }

    /// <summary>
    /// Remove turns into a soft delete. The row disappears from filtered queries but keeps a
    /// УдаленоUtc, which is visible only through IgnoreQueryFilters.
    /// </summary>
    [Fact]
    public void Удаление_мягкое_и_отменяется()
    {
        using var сессия = Открыть(Путь).Сессия!;
        var счёт = Записать(сессия);
        // Changes saved inside the ЖурналОтмены scope become a step that the session's Отмена can
        // undo and redo.
        using (ЖурналОтмены.Начать("удаление счёта"))
        using (var база = сессия.СоздатьКонтекст())
        {
            база.Remove(база.Счета.Single(с => с.Ид == счёт.Ид));
            база.SaveChanges();
        }
        using (var база = сессия.СоздатьКонтекст())
        {
            Assert.Empty(база.Счета);
            Assert.NotNull(база.Счета.IgnoreQueryFilters().Single().УдаленоUtc);
            // Undo and redo each take a context. After undo the account is back, and after redo it
            // is gone again.
            Assert.True(сессия.Отмена.Отменить(база).Удалось);
        }
        using (var база = сессия.СоздатьКонтекст())
        {
            Assert.Equal("Кошелёк", база.Счета.Single().Название);
            Assert.True(сессия.Отмена.Повторить(база).Удалось);
        }
        using (var база = сессия.СоздатьКонтекст()) Assert.Empty(база.Счета);
    }

    /// <summary>
    /// The revaluation on day 10 fixes the account's value at 100000 from then on. Adding 20000 on
    /// day 5 must shrink the revaluation's own movement so the total still ends at 100000: -50000 +
    /// 20000 + 130000.
    /// </summary>
    [Fact]
    public void Правка_до_переоценки_подгоняет_её_сумму_при_сохранении()
    {
        using var сессия = Открыть(Путь).Сессия!;
        var счёт = Записать(сессия);
        using var база = сессия.СоздатьКонтекст();
        // Makes a confirmed operation with one movement on the account, marked Переоценка only
        // when a value after it is given.
        void Проводка(int день, long сумма, long? стоимость = null)
        {
            var о = new Операция { Дата = new DateOnly(2026, 12, день), Подтверждена = true, СтоимостьПосле = стоимость,
                Вид = стоимость is null ? default : CybeRio.Core.ВидОперации.Переоценка };
            база.AddRange(о, new ДвижениеПоСчёту { ОперацияИд = о.Ид, СчётИд = счёт.Ид, ЕдиницаИд = счёт.ЕдиницаИд, Сумма = сумма });
            база.SaveChanges();
        }
        Проводка(10, 150000, стоимость: 100000);
        Проводка(5, 20000);
        // AsNoTracking reads the sums stored in the database, not the entities this context
        // tracks.
        Assert.Equal(100000, база.Движения.AsNoTracking().Sum(д => д.Сумма));
    }

    /// <summary>
    /// Undoing the rename is refused because a later save outside the journal changed the same
    /// field, so the later name stays.
    /// </summary>
    [Fact]
    public void Отмена_не_затирает_позднюю_правку()
    {
        using var сессия = Открыть(Путь).Сессия!;
        Записать(сессия);
        void Назвать(string имя)
        {
            using var база = сессия.СоздатьКонтекст();
            база.Счета.Single().Название = имя;
            база.SaveChanges();
        }
        // Only the first rename runs inside the journal; the second is an ordinary save.
        using (ЖурналОтмены.Начать("переименование")) Назвать("Сейф");
        Назвать("Копилка");
        using var база = сессия.СоздатьКонтекст();
        Assert.True(сессия.Отмена.Есть);
        Assert.False(сессия.Отмена.Отменить(база).Удалось);
        Assert.Equal("Копилка", база.Счета.AsNoTracking().Single().Название);
    }

    /// <summary>
    /// A lock left by a process that is gone does not hold the base: opening takes it over, and
    /// Dispose then removes the lock file.
    /// </summary>
    [Fact]
    public void Брошенный_замок_не_держит_базу()
    {
        void Замок(string устройство, DateTimeOffset когда, int процесс) => File.WriteAllText(ЗамокБазы.Файл(Путь),
            System.Text.Json.JsonSerializer.Serialize(new СведенияОЗамке(устройство, "", когда, процесс)));
        // The lock names this machine but process int.MaxValue.
        Замок(Environment.MachineName, DateTimeOffset.UtcNow, int.MaxValue);
        Открыть(Путь).Сессия!.Dispose();
        // The lock names another machine and is older than twice ЗамокБазы.Срок.
        Замок("другой", DateTimeOffset.UtcNow - ЗамокБазы.Срок * 2, 1);
        Открыть(Путь).Сессия!.Dispose();
        Assert.False(File.Exists(ЗамокБазы.Файл(Путь)));
    }

    [Fact]
    public void Нет_файла_или_чужой_файл_не_открываются()
    {
        // Without СоздатьЕслиНет, a missing file is reported as Ошибка.
        Assert.Equal(ИсходОткрытия.Ошибка, new ОткрывательБазы().Открыть(Путь).Исход);
        // Pooling=False closes the SQLite file when the connection is disposed. The file then
        // holds only a table the app does not know, and opening reports it as ЧужойФайл.
        using (var чужой = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={Путь};Pooling=False"))
        {
            чужой.Open();
            using var к = чужой.CreateCommand();
            к.CommandText = "CREATE TABLE Т (А INTEGER);";
            к.ExecuteNonQuery();
        }
        Assert.Equal(ИсходОткрытия.ЧужойФайл, Открыть(Путь).Исход);
    }

    [Fact]
    public void Резервная_копия_открывается_как_база()
    {
        string копия;
        using (var сессия = Открыть(Путь).Сессия!)
        {
            Записать(сессия);
            // СнятьКопию returns the path of the backup file it wrote.
            копия = сессия.СнятьКопию();
        }
        var изКопии = Path.Combine(_папка, "Из копии.дф");
        // ВрачБазы restores the backup into another file, with checking turned on. That file then
        // opens as an ordinary base.
        ВрачБазы.ВосстановитьИзФайла(копия, изКопии, проверить: true);
        using var сессия2 = Открыть(изКопии).Сессия!;
        using var база = сессия2.СоздатьКонтекст();
        Assert.Equal("Кошелёк", база.Счета.Single().Название);
    }
}
