// Замена обёртки Tesseract (NuGet её не отдаёт): только то, что зовёт РаспознавательTesseract.
// Работу делает команда tesseract из Debian (пакеты tesseract-ocr, tesseract-ocr-rus, tesseract-ocr-eng).
using System.Diagnostics;

namespace Tesseract;

/// <summary>Режим движка: 1 — только LSTM (--oem 1).</summary>
public enum EngineMode { TesseractOnly = 0, LstmOnly = 1, TesseractAndLstm = 2, Default = 3 }

/// <summary>Разбиение страницы (--psm): 6 — один сплошной блок текста.</summary>
public enum PageSegMode { Auto = 3, SingleColumn = 4, SingleBlock = 6, SingleLine = 7 }

/// <summary>Движок не поднялся или распознавание не удалось.</summary>
public sealed class TesseractException(string сообщение) : Exception(сообщение);

/// <summary>Движок: язык и папка данных; каждое распознавание — один запуск команды tesseract.</summary>
public sealed class TesseractEngine : IDisposable
{
    private readonly string _данные, _язык;
    private readonly EngineMode _режим;

    public TesseractEngine(string datapath, string language, EngineMode engineMode)
    {
        // Своя папка данных берётся, если в ней есть все языки; иначе — данные, поставленные с tesseract.
        _данные = language.Split('+').All(я => File.Exists(Path.Combine(datapath, я + ".traineddata"))) ? datapath : string.Empty;
        _язык = language;
        _режим = engineMode;
        var языки = Запустить("--list-langs" + Папка());
        if (language.Split('+').Any(я => !языки.Split('\n').Select(с => с.Trim()).Contains(я)))
            throw new TesseractException($"Нет данных языка «{language}».");
    }

    public PageSegMode DefaultPageSegMode { get; set; } = PageSegMode.Auto;

    /// <summary>Распознаёт картинку: пишет её во временный файл и отдаёт команде tesseract.</summary>
    public Page Process(Pix картинка)
    {
        var файл = Path.Combine(Path.GetTempPath(), $"tess-{Guid.NewGuid():N}");
        try
        {
            File.WriteAllBytes(файл, картинка.Pnm());
            return new Page(Запустить($"\"{файл}\" stdout -l {_язык} --oem {(int)_режим} --psm {(int)DefaultPageSegMode}{Папка()}"));
        }
        finally { File.Delete(файл); }
    }

    private string Папка() => _данные.Length > 0 ? $" --tessdata-dir \"{_данные}\"" : string.Empty;

    private static string Запустить(string аргументы)
    {
        try
        {
            using var процесс = System.Diagnostics.Process.Start(new ProcessStartInfo("tesseract", аргументы)
            { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false })!;
            var ошибки = процесс.StandardError.ReadToEndAsync();
            string вывод = процесс.StandardOutput.ReadToEnd();
            процесс.WaitForExit();
            if (процесс.ExitCode != 0) throw new TesseractException(ошибки.Result);
            return вывод;
        }
        catch (System.ComponentModel.Win32Exception ошибка) { throw new TesseractException(ошибка.Message); }
    }

    public void Dispose() { }
}

/// <summary>Итог распознавания одной картинки.</summary>
public sealed class Page(string текст) : IDisposable
{
    public string GetText() => текст;
    public void Dispose() { }
}
