namespace CybeRio.Data.ИмпортЧеков;

/// <summary>
/// Картинку чека — в текст. Отдельным интерфейсом, потому что OCR тяжёлый и встаёт
/// не везде: вся остальная программа обязана жить без него.
/// </summary>
public interface IРаспознавательЧеков
{
    string Распознать(string путьКартинки);

    /// <summary>То же, что <see cref="Распознать"/>, но картинку увеличивают — когда первый
    /// раз вышло слишком мелко. Не у всякого распознавания предусмотрено, поэтому не требуется.</summary>
    string РаспознатьКрупнее(string путьКартинки) => Распознать(путьКартинки);
}

/// <summary>
/// Настоящий, через tesseract. Его данные лежат в <c>tessdata/</c> рядом с программой.
/// </summary>
public sealed class РаспознавательTesseract : IРаспознавательЧеков, IDisposable
{
    private readonly Tesseract.TesseractEngine _движок;

    /// <summary>
    /// Target width in pixels for the enlarged second pass.
    /// </summary>
    private const int ШиринаЧтения = 1500;

    public РаспознавательTesseract()
    {
        // Recognises Russian plus English and treats the whole picture as a single text block. The
        // engine lives until Dispose.
        _движок = new Tesseract.TesseractEngine(ПапкаДанных, "rus+eng", Tesseract.EngineMode.LstmOnly);
        _движок.DefaultPageSegMode = Tesseract.PageSegMode.SingleBlock;
    }

    private static string ПапкаДанных => Path.Combine(AppContext.BaseDirectory, "tessdata");

    /// <summary>
    /// The check runs once per process. Its result, including false, is cached.
    /// </summary>
    private static readonly Lazy<bool> _доступен = new(Проверить, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>Есть ли <c>rus.traineddata</c>, Windows ли это и поднимается ли движок —
    /// проверяется один раз.</summary>
    public static bool Доступен => _доступен.Value;

    private static bool Проверить()
    {
        // The cheapest checks come first. The engine is only tried once the data file and the OS
        // are right.
        if (!File.Exists(Path.Combine(ПапкаДанных, "rus.traineddata")))
        {
            return false;
        }

        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        try
        {
            // The probe engine is disposed at once. Any exception during startup means recognition
            // is unavailable.
            using var проба = new Tesseract.TesseractEngine(ПапкаДанных, "rus", Tesseract.EngineMode.LstmOnly);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public string Распознать(string путьКартинки)
    {
        using var исходник = Tesseract.Pix.LoadFromMemory(File.ReadAllBytes(путьКартинки));
        using var страница = _движок.Process(исходник);
        return страница.GetText();
    }

    /// <summary>Второй проход: цветную картинку переводят в серое и увеличивают до ширины
    /// <see cref="ШиринаЧтения"/>, но не больше чем втрое.</summary>
    public string РаспознатьКрупнее(string путьКартинки)
    {
        using var исходник = Tesseract.Pix.LoadFromMemory(File.ReadAllBytes(путьКартинки));
        using var подготовленное = Подготовить(исходник);
        using var страница = _движок.Process(подготовленное);
        return страница.GetText();
    }

    private static Tesseract.Pix Подготовить(Tesseract.Pix исходник)
    {
        // For example, width 500 gives 3.0 and width 1000 gives 1.5. Width 2000 gives 0.75, which
        // is clamped to 1, so the picture is never shrunk.
        var множитель = Math.Clamp(ШиринаЧтения / (float)Ширина(исходник), 1f, 3f);
        // Only pictures of 24 bits or more are converted to grey. Others are used as they are.
        var множитель2 = исходник.Depth >= 24 ? исходник.ConvertRGBToGray() : null;
        var исправленный = множитель2 ?? исходник;
        if (множитель <= 1.01f)
        {
            // Always returns a new Pix, either the grey copy or a clone, because the caller
            // disposes the result and the source separately.
            return множитель2 ?? исходник.Clone();
        }

        try
        {
            return исправленный.Scale(множитель, множитель);
        }
        finally
        {
            // The grey intermediate is freed once the scaled copy exists. The source belongs to
            // the caller.
            множитель2?.Dispose();
        }
    }

    /// <summary>
    /// The minimum of 1 keeps the scale division from dividing by zero.
    /// </summary>
    private static int Ширина(Tesseract.Pix п) => Math.Max(1, п.Width);

    public void Dispose() => _движок.Dispose();
}

/// <summary>Заглушка, когда распознавания нет: <c>Распознать</c> обрывается
/// <see cref="РаспознаваниеНедоступно"/> — вызывающий не притворяется, что текст чека
/// прочтён. Тихо отдать пустоту было бы хуже.</summary>
public sealed class ЗаглушкаРаспознавателя : IРаспознавательЧеков
{
    public string Распознать(string путьКартинки) =>
        throw new РаспознаваниеНедоступно(
            "Для чтения картинок чеков нужно распознавание — оно работает в Windows-версии.");

    /// <summary>Объект без состояния, один на всех.</summary>
    public static readonly ЗаглушкаРаспознавателя Экземпляр = new();
}

/// <summary>Распознавание на этой машине недоступно.</summary>
public sealed class РаспознаваниеНедоступно(string сообщение) : InvalidOperationException(сообщение);

/// <summary>Настоящий распознаватель поднимается только при первом обращении. Когда
/// Tesseract недоступен, вместо него берётся <see cref="ЗаглушкаРаспознавателя"/>.</summary>
public sealed class ЛенивыйРаспознаватель(Func<IРаспознавательЧеков>? создать = null) :
    IРаспознавательЧеков, IDisposable
{
    /// <summary>
    /// With no factory given, Tesseract is used when available and the stub otherwise.
    /// </summary>
    private readonly Func<IРаспознавательЧеков> _создать = создать ?? Создать;

    private IРаспознавательЧеков? _настоящий;

    public bool Поднят => _настоящий is not null;

    private static IРаспознавательЧеков Создать() =>
        РаспознавательTesseract.Доступен
            ? new РаспознавательTesseract()
            : ЗаглушкаРаспознавателя.Экземпляр;

    /// <summary>
    /// Created on first use and reused afterwards. A stub chosen here is cached too, and still
    /// counts as raised.
    /// </summary>
    private IРаспознавательЧеков Настоящий => _настоящий ??= _создать();

    public string Распознать(string путьКартинки) => Настоящий.Распознать(путьКартинки);

    public string РаспознатьКрупнее(string путьКартинки) => Настоящий.РаспознатьКрупнее(путьКартинки);

    /// <summary>Освобождает поднятый распознаватель, если он что-то держит.</summary>
    public void Dispose() => (_настоящий as IDisposable)?.Dispose();
}
