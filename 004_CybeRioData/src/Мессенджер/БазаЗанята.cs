/*
 * Runs a bot loop that fetches messages from a channel, processes each one through a database
 * callback, sends the reply and acknowledges the message as read. Fetched messages wait in a queue
 * until they are fully handled. Processed ids are loaded from and saved through КлючиБота. Replies
 * that are computed but not yet delivered are kept in memory, so a failed send is retried with the
 * same reply. Errors that Переждать treats as transient leave the message at the head of the queue
 * and escape to Цикл, which retries with a growing pause. Запустить starts the loop if it is not
 * running, and Остановить cancels it and waits for it to finish.
 */
using Microsoft.Data.Sqlite;

namespace CybeRio.Data.Мессенджер;

/// Занятая база: сообщение пережидается и обрабатывается в следующем заходе.
public sealed class БазаЗанята(string слова) : Exception(слова);

/// Фоновая задача бота: получение сообщений, ответ на них и подтверждение приёма, по кругу.
///
/// На каждое сообщение отвечают один раз: обработанное запоминается, а если отправка не удалась — записанный
/// ответ отправляется снова без повторной обработки.
public sealed class ПриёмБота(
    IКаналБота канал,
    ОбработчикБота обработчик,
    Func<Func<КонтекстБазы, ОтветБота>, Task<ОтветБота>> вБазе,
    string идБазы,
    string? корень = null
  ) : IAsyncDisposable
{
  private readonly IКаналБота _канал = канал;
  private readonly ОбработчикБота _обработчик = обработчик;
  private readonly Func<Func<КонтекстБазы, ОтветБота>, Task<ОтветБота>> _вБазе = вБазе;
  private readonly string _идБазы = идБазы;
  private readonly string? _корень = корень;
  private CancellationTokenSource? _отмена;
  private Task? _работа;

  /// <summary>
  /// Holds the ids already processed for this database id and root, including ones from earlier
  /// runs, so those messages are only acknowledged.
  /// </summary>
  private readonly HashSet<string> _обработано = КлючиБота.Обработано(идБазы, корень);
  private readonly Queue<СообщениеБоту> _ждут = new();
  private readonly Dictionary<string, ОтветБота> _неотвечено = new();

  public Action? Пришло { get; set; }
  public Action<string>? Состояние { get; set; }
  public Action<string>? Журнал { get; set; }

  /// Потолок паузы между заходами
  public TimeSpan НаибольшаяПауза { get; init; } = TimeSpan.FromMinutes(2);

  public bool Работает => _работа is { IsCompleted: false };

  public void Запустить()
  {
    // Stops a second loop from starting while one is still running.
    if (Работает) return;
    _отмена = new CancellationTokenSource();
    var отмена = _отмена.Token;
    _работа = Task.Run(() => Цикл(отмена), отмена);
  }

  public async Task Остановить()
  {
    if (_отмена is null) return;
    await _отмена.CancelAsync();
    // Waiting for the loop here means the token source is disposed only after the loop has
    // finished; the cancellation exception is the normal way the loop ends.
    try { if (_работа is not null) await _работа; } catch (OperationCanceledException) { }
    _отмена.Dispose();
    _отмена = null;
    _работа = null;
  }

  public async ValueTask DisposeAsync() => await Остановить();

  /// Один заход: получить новое, ответить, прочитать. Возвращает, сколько отправлено ответов.
  public async Task<int> Заход(CancellationToken отмена)
  {
    // New messages are fetched only once the queue is empty, so a message left at the head after a
    // failure is retried first and order is kept.
    if (_ждут.Count == 0)
      foreach (var с in await _канал.Получить(отмена))
        _ждут.Enqueue(с);

    var ответов = 0;
    while (_ждут.TryPeek(out var с))
    {
      // The message was processed and its reply was delivered, but the read acknowledgement did
      // not finish, so only the acknowledgement is repeated.
      if (!_неотвечено.ContainsKey(с.ИдСообщения) && _обработано.Contains(с.ИдСообщения))
      {
        await _канал.Прочитано(с, отмена);
        _ждут.Dequeue();
        continue;
      }

      if (!_неотвечено.TryGetValue(с.ИдСообщения, out var ответ))
      {
        var полное = с.Вложения.Count > 0 ? await Скачать(с, отмена) : с;
        // Exceptions that Переждать accepts do not match this filter, so they leave the method
        // with the message still queued; any other exception becomes an error reply to the sender.
        try { ответ = await _вБазе(база => _обработчик.Обработать(база, полное, DateTime.UtcNow)); }
        catch (Exception беда) when (!Переждать(беда))
        {
          Журнал?.Invoke($"бот {_канал.Мессенджер}: сообщение {с.ИдСообщения} не обработано — {беда.GetType().Name}: {беда.Message}");
          ответ = new ОтветБота(с.ОтКого,
            "Не получилось записать это сообщение — запишите его в программе. Причина: " + беда.Message);
        }
        // The reply is stored and the id is saved before sending, so if the send fails, the next
        // pass resends this reply instead of processing the message again.
        _неотвечено[с.ИдСообщения] = ответ;
        _обработано.Add(с.ИдСообщения);
        КлючиБота.ЗапомнитьОбработанное(_идБазы, с.ИдСообщения, _корень);
      }

      await Ответить(ответ, отмена);
      _неотвечено.Remove(с.ИдСообщения);
      Журнал?.Invoke($"бот {_канал.Мессенджер}: сообщение {с.ИдСообщения} от {с.Имя} — отвечено");
      ответов++;

      // The message is dequeued only after the acknowledgement succeeds.
      await _канал.Прочитано(с, отмена);
      _ждут.Dequeue();
    }

    if (ответов > 0) Пришло?.Invoke();
    return ответов;
  }

  // Не принятые кнопки не мешают ответу: он уходит ещё раз, без кнопок.
  private async Task Ответить(ОтветБота ответ, CancellationToken отмена)
  {
    string причина;
    try
    {
      // Retryable errors and code 5 are not caught by either filter below, so they reach Заход and
      // the reply stays pending.
      await _канал.Ответить(ответ, отмена);
      return;
    }
    catch (БедаМессенджера беда)
      when (!беда.Повторить && беда.Код != 5 && (ответ.Кнопки != null || ответ.Клавиатура))
    {
      Журнал?.Invoke($"бот {_канал.Мессенджер}: кнопки не приняты — {беда.Message}; ответ без кнопок");
      причина = беда.Message;
    }
    catch (БедаМессенджера беда) when (!беда.Повторить && беда.Код != 5)
    {
      Журнал?.Invoke($"бот {_канал.Мессенджер}: ответ {ответ.Кому} не доставлен — {беда.Message}");
      return;
    }

    try
    {
      // The resend has no buttons or keyboard, and the reason the buttons failed is appended to
      // the text; if it fails with a non-retryable error, the reply is dropped with a log entry.
      await _канал.Ответить(
        new ОтветБота(ответ.Кому, ответ.Текст + "\n\n(Кнопки не прошли: " + причина + ")"), отмена);
    }
    catch (БедаМессенджера беда) when (!беда.Повторить && беда.Код != 5)
    {
      Журнал?.Invoke($"бот {_канал.Мессенджер}: ответ {ответ.Кому} не доставлен — {беда.Message}");
    }
  }

  // Временные беды сети, мессенджера и базы пережидаются циклом, а не превращаются в ответ об ошибке.
  private static bool Переждать(Exception беда) => беда switch
  {
    OperationCanceledException or HttpRequestException or TimeoutException => true,
    БедаМессенджера б => б.Повторить,
    БазаЗанята => true,
    SqliteException { SqliteErrorCode: 5 or 6 } => true,
    _ => false
  };

  private async Task<СообщениеБоту> Скачать(СообщениеБоту с, CancellationToken отмена)
  {
    var файлы = new List<ФайлБота>();
    foreach (var в in с.Вложения)
    {
      // An attachment that fails with a non-retryable error is kept with no content and the error
      // text, so the handler still sees it.
      try { файлы.Add(new ФайлБота(в.Имя, await _канал.Скачать(в, отмена), null, в.Снимок)); }
      catch (БедаМессенджера беда) when (!беда.Повторить)
      {
        Журнал?.Invoke($"бот {_канал.Мессенджер}: файл «{в.Имя}» не скачан — {беда.Message}");
        файлы.Add(new ФайлБота(в.Имя, null, беда.Message, в.Снимок));
      }
    }
    return с with { Файлы = файлы };
  }

  private async Task Цикл(CancellationToken отмена)
  {
    var пауза = TimeSpan.Zero;
    Состояние?.Invoke("на связи");
    while (!отмена.IsCancellationRequested)
    {
      try
      {
        await Заход(отмена);
        // A pause greater than zero means the previous pass failed, so the status is set back to
        // connected.
        if (пауза > TimeSpan.Zero) Состояние?.Invoke("на связи");
        пауза = TimeSpan.Zero;
      }
      catch (OperationCanceledException) when (отмена.IsCancellationRequested) { return; }
      catch (БедаМессенджера беда) when (!беда.Повторить)
      {
        Журнал?.Invoke("бот " + _канал.Мессенджер + ": остановлен — " + беда.Message);
        Состояние?.Invoke("остановлен: " + беда.Message);
        return;
      }
      catch (Exception беда)
      {
        // The first failure waits 5 s, and each further failure doubles the wait up to
        // НаибольшаяПауза: with the default, 5, 10, 20, 40, 80, then 120 s.
        пауза = пауза == TimeSpan.Zero
          ? TimeSpan.FromSeconds(5)
          : TimeSpan.FromTicks(Math.Min(пауза.Ticks * 2, НаибольшаяПауза.Ticks));
        Журнал?.Invoke($"бот {_канал.Мессенджер}: {беда.Message} — повтор через {пауза.TotalSeconds:0} с");
        Состояние?.Invoke($"{_канал.Мессенджер} не отвечает — повторю через {пауза.TotalSeconds:0} с");
        try { await Task.Delay(пауза, отмена); }
        catch (OperationCanceledException) { return; }
      }
    }
  }
}
