/*
 * Evaluates a user-entered formula against named answers, and keeps a per-database incoming file
 * queue on disk. A formula that parses as a plain number is returned directly; otherwise each name
 * is replaced by its answer and each percent by a division, and the text goes to the calculator.
 * The queue stores each file either open or as a sealed twin carrying the `Печать` suffix. Every
 * write goes through a temporary file and a move, and one lock object serialises the instance
 * operations. Sender markers sit in a separate folder, keyed by a hash of the file name, so they
 * survive the move into the processed folder.
 */
using System;
using System.Linq;

namespace CybeRio.Data.Сценарии 
{
public static class Формула
{
    /// <summary>
    /// A name starts with a letter or underscore, so digit runs such as "10" in "10%" are never
    /// taken as names.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Имя = new System.Text.RegularExpressions.Regex(@"[\p{L}_][\p{L}\p{Nd}_]*", System.Text.RegularExpressions.RegexOptions.Compiled);
    /// <summary>
    /// Accepts the whole text as one number: an optional ASCII or Unicode minus, digits that may be
    /// grouped by spaces or non-breaking spaces, and an optional point or comma fraction, for
    /// example "−1 250,50".
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex ПростоЧисло = new System.Text.RegularExpressions.Regex(@"\A\s*[-−]?\d[\d \u00A0]*([.,]\d+)?\s*\z", System.Text.RegularExpressions.RegexOptions.Compiled);
    /// <summary>
    /// Matches a number followed by "%", keeping only the number in group 1, so "15,5 %" is
    /// captured as "15,5".
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Процент = new System.Text.RegularExpressions.Regex(@"(\d+(?:[.,]\d+)?)\s*%", System.Text.RegularExpressions.RegexOptions.Compiled);

    /// Возвращает результат формулы или null с объяснением в почему.
    public static decimal? Посчитать(string формула, System.Collections.Generic.IReadOnlyDictionary<string, decimal> ответы, out string почему)
    {
        почему = null;
        // Null, empty and whitespace-only formulas all stop here with the reason set, before any
        // regex runs.
        if (string.IsNullOrWhiteSpace(формула))
        {
            почему = "Пусто.";
            return null;
        }
        long копейки;
        // Both conditions must hold, so text that only looks numeric but fails parsing still falls
        // through to the expression path. The long is treated as millionths, matching the scale of
        // 6 passed in and the division below.
        if (ПростоЧисло.IsMatch(формула) && CybeRio.Core.Деньги.Разобрать(формула, 6, out копейки))
            return (decimal)копейки / 1000000m;
        string неизвестное = null;
        // Each name is swapped for its answer in parentheses, written with a comma as the decimal
        // mark. With answers {Доход: 1500.5}, "Доход * 10%" becomes "(1500,5) * 10%" at this step.
        string выражение = Имя.Replace(формула, м =>
        {
            decimal значение;
            if (ответы.TryGetValue(м.Value, out значение))
                return "(" + значение.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace('.', ',') + ")";
            // Only the first unknown name is kept for the message; later unknown ones are left in
            // the text but not reported.
            неизвестное ??= м.Value;
            return м.Value;
        });
        if (неизвестное is not null)
        {
            почему = "«" + неизвестное + "» — такого вопроса нет.";
            return null;
        }
        // Runs after name substitution, so "(1500,5) * 10%" becomes "(1500,5) * (10/100)" before
        // it is evaluated.
        выражение = Процент.Replace(выражение, м => "(" + м.Groups[1].Value + "/100)");
        long копейки2;
        // The calculator reports failure through its return value. Its long result uses the same
        // millionths scale as the plain-number path, so both branches divide by 1000000.
        if (!CybeRio.Core.Калькулятор.Вычислить(выражение, 6, out копейки2))
        {
            почему = "Формула не считается: " + формула.Trim();
            return null;
        }
        return (decimal)копейки2 / 1000000m;
    }
}
}

namespace CybeRio.Data.Спутник
{
    /// <summary>
    /// Путь is always the open file's path, even when only the sealed twin exists on disk. Когда is
    /// a last-write time that sealing and rewriting carry over from the original.
    /// </summary>
    public sealed record ВходящийФайл(string Путь, string Имя, ВидВходящего Вид, System.DateTime Когда);
}    namespace CybeRio.Data.Спутник
    {
        /// <summary>
        /// One instance serves one database folder under the root; `_замок` guards its instance
        /// file operations against each other within this process.
        /// </summary>
        public sealed class ОчередьСпутника
        {
            /// <summary>
            /// The body goes to a sibling temporary file that is then moved over the target, so
            /// readers see either the old file or the complete new one. Listings skip that
            /// temporary suffix.
            /// </summary>
            private static void ЗаписатьЦеликом(string путь, byte[] тело)
            {
                string временный = путь + ".пишется";
                System.IO.File.WriteAllBytes(временный, тело);
                System.IO.File.Move(временный, путь, overwrite: true);
            }

            /// <summary>
            /// The same suffix that `ЗаписатьЦеликом` uses for its temporary file, so half-written
            /// files are filtered out of listings.
            /// </summary>
            private const string Пишется = ".пишется";
            public const string Печать = ".запечатан";


            private readonly string _папка;
            private readonly string _обработанные;
            private readonly byte[] _ключ;
            /// <summary>
            /// True only when sealing was requested and a key was supplied (set in the
            /// constructor). A queue with a key but no sealing can still read sealed files.
            /// </summary>
            private readonly bool _запечатывать;
            public const string ПеременнаяКорня = "CYBERIO_SPUTNIK_DIR";
            public const string ПапкаПрислали = "прислали";
            private readonly object _замок = new object();
            public ОчередьСпутника(string идБазы, string корень = null, byte[] ключ = null, bool запечатывать = false)
            {
                // корень — для проверок: задавать переменную без нужды нельзя, она глобальная
                // на весь процесс.
                корень ??= Корень;
                // The database id is made safe for a folder name, so each database gets its own
                // subfolder of the root.
                _папка = System.IO.Path.Combine(корень, FolderNames.Безопасное(идБазы));
                _обработанные = System.IO.Path.Combine(_папка, "обработанные");
                _ключ = ключ;
                // Sealing without a key is silently turned off rather than failing later.
                _запечатывать = запечатывать && ключ != null;
            }

            public bool Запечатывает => _запечатывать;

            public string Папка => _папка;

            // Корневая папка очереди на этом компьютере.
            public static string Корень
            {
                get
                {
                    // A non-empty environment variable overrides the default folder under the
                    // user's local application data.
                    string из_среды = System.Environment.GetEnvironmentVariable(ПеременнаяКорня);
                    return string.IsNullOrEmpty(из_среды)
                        ? System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "CybeRio", "Спутник")
                        : из_среды;
                }
            }

            // Направить очередь в указанную папку: переменная среды видна и порождённым процессам.
            public static void УвестиКорень(string папка) => System.Environment.SetEnvironmentVariable(ПеременнаяКорня, папка);

            public static bool ЭтоФайлОчереди(string путь)
            {
                try
                {
                    // The separator is trimmed and then added back so the check needs a real
                    // subfolder: with root "C:\Q", "C:\Q2\a" does not match but "c:\q\a" does,
                    // since case is ignored. Any failure resolving paths gives false.
                    return System.IO.Path.GetFullPath(путь).StartsWith(
                        System.IO.Path.GetFullPath(Корень).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar,
                        System.StringComparison.OrdinalIgnoreCase);
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Takes the lock once for the whole batch, so the name choice and the write for each
            /// file are not interleaved with other calls on this instance.
            /// </summary>
            public System.Collections.Generic.List<ВходящийФайл> Положить(
                System.Collections.Generic.IEnumerable<(string имя, byte[] тело)> файлы, System.Guid? прислал = null)
            {
                lock (_замок) return ПоложитьБезЗамка(файлы, прислал);
            }

            private System.Collections.Generic.List<ВходящийФайл> ПоложитьБезЗамка(
                System.Collections.Generic.IEnumerable<(string имя, byte[] тело)> файлы, System.Guid? прислал)
            {
                var положили = new System.Collections.Generic.List<ВходящийФайл>();
                foreach ((string имя, byte[] тело) in файлы)
                {
                    // Created inside the loop, so a folder removed between files is recreated
                    // before the next write.
                    System.IO.Directory.CreateDirectory(_папка);
                    string имяФайла = БезЗапретных(имя);
                    string путь = System.IO.Path.Combine(_папка, имяФайла);
                    int номер = 2;
                    // A name counts as taken if either the open file or its sealed twin exists.
                    // "чек.jpg" becomes "чек (2).jpg", then "чек (3).jpg", and so on.
                    while (System.IO.File.Exists(путь) || System.IO.File.Exists(путь + Печать))
                    {
                        путь = System.IO.Path.Combine(_папка, $"{System.IO.Path.GetFileNameWithoutExtension(имяФайла)} ({номер}){System.IO.Path.GetExtension(имяФайла)}");
                        номер++;
                    }
                    // The sender marker is written against the open path before sealing; the
                    // marker is keyed by file name, so it still matches once only the sealed twin
                    // remains.
                    ЗаписатьЦеликом(путь, тело);
                    Пометить(путь, прислал);
                    ВходящийФайл присланный = Опознать(путь);
                    // The kind is worked out from the open file first because sealing deletes it;
                    // the returned entry still carries the open path.
                    if (_запечатывать)
                        Запечатать(путь, присланный.Вид, тело);
                    положили.Add(присланный);
                }
                return положили;
            }

            /// <summary>
            /// The body may be passed in to avoid reading back a file just written. The open file
            /// is deleted only after the sealed twin is fully written.
            /// </summary>
            private void Запечатать(string путь, ВидВходящего вид, byte[] тело = null)
            {
                // Captured before sealing and copied onto the sealed file, so waiting-order and
                // age checks see the original time.
                System.DateTime когда = System.IO.File.GetLastWriteTime(путь);
                тело ??= System.IO.File.ReadAllBytes(путь);
                string печать = путь + Печать;
                ЗаписатьЦеликом(печать, ПечатьОчереди.Запечатать(_ключ, вид, тело));
                System.IO.File.SetLastWriteTime(печать, когда);
                System.IO.File.Delete(путь);
            }

            /// <summary>
            /// A file counts as waiting in either of its two forms.
            /// </summary>
            public bool Ждёт(string путь)
            {
                lock (_замок) return System.IO.File.Exists(путь) || System.IO.File.Exists(путь + Печать);
            }

            // Перезаписать то, что уже в очереди. false — этого имени в очереди нет.
            public bool Переписать(string путь, byte[] тело)
            {
                lock (_замок)
                {
                    string печать = путь + Печать;
                    bool запечатан = System.IO.File.Exists(печать);
                    if (!запечатан && !System.IO.File.Exists(путь)) return false;
                    // The time of whichever form exists is kept across the rewrite, so the file
                    // keeps its place in the waiting order.
                    System.DateTime когда = System.IO.File.GetLastWriteTime(запечатан ? печать : путь);
                    // Обычным — только если не запечатываем и запечатанного с ключом не было.
                    if (_запечатывать || (запечатан && _ключ != null))
                    {
                        // Writes sealed when this queue seals, or when the file was already sealed
                        // and a key is at hand, then drops any open copy so only one form remains.
                        ЗаписатьЦеликом(печать, ПечатьОчереди.Запечатать(_ключ, Опознать(путь, тело), тело));
                        System.IO.File.SetLastWriteTime(печать, когда);
                        if (System.IO.File.Exists(путь))
                            System.IO.File.Delete(путь);
                    }
                    else
                    {
                        // Only reached when nothing will be sealed; an existing sealed twin is
                        // left as it is in this branch.
                        ЗаписатьЦеликом(путь, тело);
                        System.IO.File.SetLastWriteTime(путь, когда);
                    }
                    return true;
                }
            }

            // Своё, из «Входящих». null — его там нет.
            public byte[] ПрочитатьСвоё(string путь)
            {
                lock (_замок)
                {
                    string печать = путь + Печать;
                    // The sealed form wins when a key exists; a failed unseal gives null instead
                    // of falling back to an open copy.
                    if (System.IO.File.Exists(печать) && _ключ != null)
                    {
                        try { return ПечатьОчереди.Распечатать(_ключ, System.IO.File.ReadAllBytes(печать)).Item2; }
                        catch (ФайлНеРаспечатанException) { return null; }
                    }
                    // Without a key, a sealed twin is ignored and only the open file is read.
                    return System.IO.File.Exists(путь) ? System.IO.File.ReadAllBytes(путь) : null;
                }
            }

            // Записать своё в очереди — запечатанным, если очередь запечатывает, и без второй копии рядом.
            public void ЗаписатьСвоё(string путь, byte[] тело)
            {
                lock (_замок)
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(путь)!);
                    // Data written here is always sealed as the records kind. Whichever form is
                    // not written is deleted, so the two forms never coexist.
                    if (_запечатывать)
                    {
                        ЗаписатьЦеликом(путь + Печать, ПечатьОчереди.Запечатать(_ключ, ВидВходящего.Записи, тело));
                        if (System.IO.File.Exists(путь)) System.IO.File.Delete(путь);
                    }
                    else
                    {
                        ЗаписатьЦеликом(путь, тело);
                        if (System.IO.File.Exists(путь + Печать)) System.IO.File.Delete(путь + Печать);
                    }
                }
            }

            // Вернуть путь к открытому файлу: запечатанный распечатывается на месте.
            public string Достать(string путь)
            {
                lock (_замок)
                {
                    string печать = путь + Печать;
                    // An existing open file is returned as is; a path with neither form is also
                    // returned unchanged, so callers must handle a missing file.
                    if (System.IO.File.Exists(путь) || !System.IO.File.Exists(печать))
                        return путь;
                    // A sealed file cannot be opened without a key, and this is reported with the
                    // file name rather than returning a path that does not exist.
                    if (_ключ == null)
                        throw new ФайлНеРаспечатанException(
                            "Файл «" + System.IO.Path.GetFileName(путь) + "» во «Входящих» запечатан, а ключа к нему в этой базе нет.");
                    System.DateTime когда = System.IO.File.GetLastWriteTime(печать);
                    byte[] тело;
                    // Unseal errors are rethrown as the same exception type with the file name
                    // prefixed, so callers can still tell them apart from other errors.
                    try { тело = ПечатьОчереди.Распечатать(_ключ, System.IO.File.ReadAllBytes(печать)).Item2; }
                    catch (ФайлНеРаспечатанException с_тем) { throw new ФайлНеРаспечатанException("«" + System.IO.Path.GetFileName(путь) + "»: " + с_тем.Message); }
                    // The open file is restored with the sealed file's time before the sealed copy
                    // is deleted, so a failure midway leaves at least one form.
                    ЗаписатьЦеликом(путь, тело);
                    System.IO.File.SetLastWriteTime(путь, когда);
                    System.IO.File.Delete(печать);
                    return путь;
                }
            }

            // Запечатать всё, что в очереди и в обработанных лежит открытым.
            // Возвращает число запечатанных.
            public int ЗапечататьОткрытые()
            {
                // Checked before taking the lock; a non-sealing queue has nothing to do and
                // reports zero.
                if (!_запечатывать)
                    return 0;
                lock (_замок) return ЗапечататьОткрытыеБезЗамка();
            }

            private int ЗапечататьОткрытыеБезЗамка()
            {
                int своих = 0;
                // Only files directly inside these two folders are seen, so the "прислали" markers
                // are never sealed.
                foreach (string папка in new[] { _папка, _обработанные })
                {
                    if (!System.IO.Directory.Exists(папка))
                        continue;
                    // The list is materialised before sealing starts, because sealing adds and
                    // deletes files in the folder being listed. Sealed files and temporary files
                    // are excluded.
                    foreach (string путь in System.IO.Directory.EnumerateFiles(папка).Where(п => !п.EndsWith(Печать, System.StringComparison.Ordinal) && !п.EndsWith(Пишется, System.StringComparison.Ordinal)).ToList())
                    {
                        // A file that is locked or not accessible is skipped and not counted, so
                        // the result is the number actually sealed.
                        try
                        {
                            Запечатать(путь, Опознать(путь, null));
                            своих++;
                        }
                        catch (System.IO.IOException) { }
                        catch (System.UnauthorizedAccessException) { }
                    }
                }
                return своих;
            }

            // Где помета о том, кто прислал файл: в папке «прислали» рядом с очередью,
            // под именем из хеша имени файла.
            private static string Пометка(string путьФайла)
            {
                // A bare file name has no folder, and then there is no marker location.
                string папка = System.IO.Path.GetDirectoryName(путьФайла);
                if (string.IsNullOrEmpty(папка))
                    return null;
                // Разобранное несут во вложенную «обработанные»: пометка — рядом с очередью, не там.
                if (string.Equals(System.IO.Path.GetFileName(папка), "обработанные", System.StringComparison.OrdinalIgnoreCase))
                    папка = System.IO.Path.GetDirectoryName(папка) ?? папка;
                // The marker folder is the parent of "обработанные" when the file was moved there,
                // so the same marker is found before and after processing.
                return System.IO.Path.Combine(папка, ПапкаПрислали, ИмяПометки(System.IO.Path.GetFileName(путьФайла)));
            }

            /// <summary>
            /// Hashes the lower-cased name, so "Чек.JPG" and "чек.jpg" share a marker. Keeps the
            /// first 32 hex characters, which are the first 16 bytes of the SHA-256 digest.
            /// </summary>
            private static string ИмяПометки(string имяФайла)
                => System.Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                    System.Text.Encoding.UTF8.GetBytes(имяФайла.ToLowerInvariant())))[..32] + ".txt";

            /// <summary>
            /// With a sender the marker is created or overwritten; without one any old marker for
            /// the name is deleted. Any error is swallowed, so a failed marker never stops a file
            /// from being queued.
            /// </summary>
            private static void Пометить(string путьФайла, System.Guid? прислал)
            {
                try
                {
                    string пометка = Пометка(путьФайла);
                    if (пометка == null)
                        return;
                    // Deleting the stale marker matters because a reused name would otherwise
                    // inherit the previous file's sender.
                    if (прислал != null)
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(пометка));
                        System.IO.File.WriteAllText(пометка, прислал.Value.ToString());
                    }
                    else if (System.IO.File.Exists(пометка))
                        System.IO.File.Delete(пометка);
                }
                catch { }
            }

            // Чей установкой этот файл прислан — или null, если он с компьютера.
            public static System.Guid? КтоПрислал(string путьФайла)
            {
                // Null or empty paths, a missing marker, text that is not a GUID and any read
                // error all give null.
                if (string.IsNullOrEmpty(путьФайла)) return null;
                try
                {
                    string пометка = Пометка(путьФайла);
                    return пометка != null && System.IO.File.Exists(пометка) && System.Guid.TryParse(System.IO.File.ReadAllText(пометка).Trim(), out var кто) ? кто : null;
                }
                catch { return null; }
            }

            // Знаки, запрещённые в именах файлов, заменяются на «_».
            public static string БезЗапретных(string имя)
            {
                // Control characters and the Windows-reserved characters become '_', then spaces
                // and trailing dots are trimmed: "a/b?.txt. " gives "a_b_.txt". A name left empty
                // becomes "файл".
                string результат = new string(имя.Select(ч => ч < 32 || "\\/:*?\"<>|".Contains(ч) ? '_' : ч).ToArray()).Trim().TrimEnd('.');
                return результат.Length == 0 ? "файл" : результат;
            }

            /// <summary>
            /// Counts by the suffix pattern, only directly in the queue folder.
            /// </summary>
            public int Запечатанных()
            {
                lock (_замок)
                    return System.IO.Directory.Exists(_папка) ? System.IO.Directory.EnumerateFiles(_папка, "*.запечатан").Count() : 0;
            }

            public System.Collections.Generic.List<ВходящийФайл> Ждущие()
            {
                lock (_замок) return ЖдущиеБезЗамка();
            }

            private System.Collections.Generic.List<ВходящийФайл> ЖдущиеБезЗамка()
            {
                if (!System.IO.Directory.Exists(_папка))
                    return new System.Collections.Generic.List<ВходящийФайл>();
                // Temporary files are skipped and sealed files are mapped to their open path.
                // Grouping by path, ignoring case, keeps one entry when both forms exist. Newest
                // entries come first.
                return System.IO.Directory.EnumerateFiles(_папка)
                    .Where(п => !п.EndsWith(Пишется, System.StringComparison.Ordinal))
                    .Select(п => п.EndsWith(Печать, System.StringComparison.Ordinal) ? ОпознатьЗапечатанный(п) : Опознать(п))
                    .GroupBy(ф => ф.Путь, System.StringComparer.OrdinalIgnoreCase)
                    .Select(г => г.First())
                    .OrderByDescending(ф => ф.Когда)
                    .ToList();
            }

            /// <summary>
            /// Builds the entry without unsealing; the kind comes from the sealed header and falls
            /// back to the statement kind when the header gives none.
            /// </summary>
            private static ВходящийФайл ОпознатьЗапечатанный(string печать)
            {
                // Strips the suffix so the entry names the open path, as the other listings do.
                string обычный = печать[..^Печать.Length];
                return new ВходящийФайл(обычный, System.IO.Path.GetFileName(обычный), ПечатьОчереди.ВидИзШапки(печать) ?? ВидВходящего.Выписка, System.IO.File.GetLastWriteTime(печать));
            }

            public void ПометитьОбработанным(string путь)
            {
                lock (_замок) ПометитьОбработаннымБезЗамка(путь);
            }

            /// <summary>
            /// Errors of any kind are swallowed, so a file that cannot be moved stays in the queue.
            /// </summary>
            private void ПометитьОбработаннымБезЗамка(string путь)
            {
                try
                {
                    // Falls back to the sealed twin only when the open file is absent; a path with
                    // neither form does nothing.
                    if (!System.IO.File.Exists(путь) && System.IO.File.Exists(путь + Печать))
                        путь += Печать;
                    if (!System.IO.File.Exists(путь))
                        return;
                    System.IO.Directory.CreateDirectory(_обработанные);
                    string цель = System.IO.Path.Combine(_обработанные, System.IO.Path.GetFileName(путь));
                    // An existing file of the same name in the processed folder is overwritten.
                    // The sender marker is not moved, because `Пометка` resolves paths in the
                    // processed folder to the queue folder.
                    System.IO.File.Move(путь, цель, overwrite: true);
                    // Открытое запечатываем и в обработанных.
                    if (_запечатывать && !цель.EndsWith(Печать, System.StringComparison.Ordinal))
                        Запечатать(цель, Опознать(цель, null));
                }
                catch { }
            }

            // Склеить файлы записей с одинаковой шапкой в один; файл с иной шапкой пропускается.
            public static (string файл, System.Collections.Generic.List<string> вошли) СклеитьЗаписи(System.Collections.Generic.IReadOnlyList<string> пути)
            {
                // An empty list is an argument error, while a single path is returned unread as
                // its own result.
                if (пути.Count == 0)
                    throw new System.ArgumentException("нечего склеивать", nameof(пути));
                if (пути.Count == 1)
                    return (пути[0], new System.Collections.Generic.List<string> { пути[0] });
                // The byte-order mark is stripped and CRLF turned into LF, so headers and lines
                // compare equally whatever line endings each file used.
                string[] Строки(string путь) => System.IO.File.ReadAllText(путь).TrimStart('\uFEFF').Replace("\r\n", "\n").Split('\n');
                string[] первый = Строки(пути[0]);
                // The first file's trimmed first line is the header every other file must match;
                // the first file therefore always matches itself.
                string заголовки = первый[0].Trim();
                var склеили = new System.Collections.Generic.List<string>();

                System.Text.StringBuilder тело = new System.Text.StringBuilder();
                тело.Append(заголовки).Append("\r\n");
                foreach (string путь in пути)
                {
                    string[] строки = путь == пути[0] ? первый : Строки(путь);
                    // A file whose header differs is left out of both the output and the returned
                    // list, so callers can see which files were merged.
                    if (строки.Length == 0 || строки[0].Trim() != заголовки)
                        continue;
                    // Blank lines are dropped and every kept line ends in CRLF. Three files of two
                    // data lines each plus one blank give six data lines under one header.
                    foreach (string строка in строки.Skip(1).Where(х => х.Trim().Length > 0))
                        тело.Append(строка.TrimEnd('\r')).Append("\r\n");
                    склеили.Add(путь);
                }
                string папка = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "хомфин-пачки-записей");
                System.IO.Directory.CreateDirectory(папка);
                // The output goes to a fixed folder under the system temp path, named with the
                // local time to the second.
                string результат = System.IO.Path.Combine(папка, $"Записи с телефона {System.DateTime.Now:yyyy-MM-dd HHmmss}.csv");
                // UTF-8 с BOM.
                System.IO.File.WriteAllText(результат, тело.ToString(), new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
                // The merged file is a new temp file; the inputs are neither changed nor removed
                // here.
                return (результат, склеили);
            }

            /// <summary>
            /// Both forms are deleted separately, so a failure on one does not stop the other, and
            /// the sender marker is cleared as well.
            /// </summary>
            public void Убрать(string путь)
            {
                lock (_замок)
                {
                    try { System.IO.File.Delete(путь); } catch { }
                    try { System.IO.File.Delete(путь + Печать); } catch { }
                    Пометить(путь, null);
                }
            }

            // Убрать пометы и обработанное старше срока (по умолчанию — 30 дней).
            public void ПрибратьСтарое(System.TimeSpan? возраст = null)
            {
                // The cutoff is the current local time minus the age, 30 days unless given; files
                // with an earlier last-write time are old.
                System.DateTime срок = System.DateTime.Now - (возраст ?? System.TimeSpan.FromDays(30));
                string присланное = System.IO.Path.Combine(_папка, ПапкаПрислали);
                if (System.IO.Directory.Exists(присланное))
                {
                    // Marker names of files still waiting are collected so their markers are kept
                    // whatever their age. `Ждущие` takes the lock just for this listing.
                    System.Collections.Generic.HashSet<string> ждущие = new System.Collections.Generic.HashSet<string>(
                        Ждущие().Select(ф => ИмяПометки(System.IO.Path.GetFileName(ф.Путь))),
                        System.StringComparer.OrdinalIgnoreCase);
                    foreach (string файл in System.IO.Directory.EnumerateFiles(присланное).ToList())
                    {
                        try
                        {
                            // A marker is removed only if it is both unclaimed and old; a waiting
                            // file keeps its sender even after 30 days.
                            if (!ждущие.Contains(System.IO.Path.GetFileName(файл)) && System.IO.File.GetLastWriteTime(файл) < срок)
                                System.IO.File.Delete(файл);
                        }
                        catch { }
                    }
                }
                // Processed files are aged by last-write time, which sealing copies from the
                // original, so age counts from when the file first arrived.
                if (!System.IO.Directory.Exists(_обработанные)) return;
                foreach (string файл in System.IO.Directory.EnumerateFiles(_обработанные).ToList())
                {
                    // Every processed file past the cutoff is deleted, sealed or open, and errors
                    // are skipped file by file.
                    try { if (System.IO.File.GetLastWriteTime(файл) < срок) System.IO.File.Delete(файл); }
                    catch { }
                }
            }

            /// <summary>
            /// The checks run in a fixed order and the first hit wins: extension, then the two
            /// path-based tests, then the first 64 bytes. Anything unrecognised, or unreadable, is
            /// a statement.
            /// </summary>
            public static ВидВходящего Опознать(string путь, byte[] тело = null)
            {
                string расширение = System.IO.Path.GetExtension(путь).ToLowerInvariant();
                // Image extensions are taken as receipts without opening the file.
                if (расширение is ".jpg" or ".jpeg" or ".png" or ".webp" or ".heic")
                    return ВидВходящего.Чек;
                if (расширение == ".дфп")
                    return ВидВходящего.Пакет;
                // These path-based tests run before the content checks, so a file either of them
                // accepts is classed without the first bytes being read here.
                if (CybeRio.Data.Счётчики.РазборПоказанийПисьма.ЭтоПисьмоПоказаний(путь))
                    return ВидВходящего.Показания;
                if (CybeRio.Data.ИмпортЧеков.РазборЧека.ЭтоЧековыйФайл(путь))
                    return ВидВходящего.Чек;
                try
                {
                    // Without a body, only the first 64 bytes are read from disk. A given body is
                    // used as is, but only its first 64 bytes are decoded.
                    if (тело == null)
                    {
                        using System.IO.FileStream поток = System.IO.File.OpenRead(путь);
                        byte[] шапка = new byte[64];
                        int прочитано = поток.Read(шапка, 0, шапка.Length);
                        тело = шапка.AsSpan(0, прочитано).ToArray();
                    }
                    // Decoding a 64-byte cut can split a two-byte Cyrillic letter at the end,
                    // which does not affect the prefix check. The byte-order mark is removed
                    // before comparing.
                    string начало = System.Text.Encoding.UTF8.GetString(тело, 0, System.Math.Min(тело.Length, 64)).TrimStart('\uFEFF');
                    if (начало.StartsWith("Дата;Сумма", System.StringComparison.OrdinalIgnoreCase))
                        return ВидВходящего.Записи;
                    // Файл показаний счётчиков с телефона: расширение обычное, узнаём его по началу.
                    if (CybeRio.Core.ФайлПоказанийСпутника.Это(начало))
                        return ВидВходящего.Показания;
                }
                catch { }
                // Also reached when the file cannot be opened, since read errors are swallowed
                // above.
                return ВидВходящего.Выписка;
            }

            /// <summary>
            /// Wraps the static classifier with the file's name and last-write time for listings
            /// and for the result of `Положить`.
            /// </summary>
            private ВходящийФайл Опознать(string путь)
                => new ВходящийФайл(путь, System.IO.Path.GetFileName(путь), Опознать(путь, null), System.IO.File.GetLastWriteTime(путь));
        }
        /// <summary>
        /// Keeps a database id usable as a single folder name on the current platform.
        /// </summary>
        internal static class FolderNames
        {
            /// <summary>
            /// Each character the platform forbids in file names becomes '_'; the text is not
            /// trimmed.
            /// </summary>
            public static string Безопасное(string имя)
            {
                var запрещённое = System.IO.Path.GetInvalidFileNameChars();
                var результат = new System.Text.StringBuilder(имя.Length);
                foreach (char ч in имя)
                    результат.Append(System.Array.IndexOf(запрещённое, ч) >= 0 ? '_' : ч);
                // An empty id gives the folder name "база".
                return результат.Length == 0 ? "база" : результат.ToString();
            }
        }

        // Запечатанное не распечаталось — другой ключ, подмена или вырезанный кусок. Отдельным
        // типом, чтобы вызывающий мог отличить её от прочих ошибок.
        public sealed class ФайлНеРаспечатанException : System.Security.Cryptography.CryptographicException
        {
            /// <summary>
            /// Derives from the cryptographic exception type, so handlers that catch that base type
            /// also catch this one.
            /// </summary>
            public ФайлНеРаспечатанException(string сообщение) : base(сообщение) { }
        }
    }
