/*
 * Phone side of the exchange: it finds computers on the local network over UDP and sends them
 * files over TCP. Найти sends a text probe to the limited broadcast address and each subnet
 * broadcast address. On iOS, or if any send fails, it also probes every host of small subnets
 * directly, then collects JSON replies until a timer fires. Отправить connects, sets a deadline
 * for the whole session and runs Сессия. Сессия must finish Рукопожатие (proving a stored pair key
 * or pairing by code) before any file goes out over the encrypted channel.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CybeRio.Core;

/// <summary>
/// Телефонная сторона обмена: ищет компьютеры в локальной сети и отправляет им файлы.
/// </summary>
public static class КлиентСпутника
{
    /// <summary>
    /// Шлёт оклик на широковещательные адреса (а при неудаче или на iOS — на каждый хост своих
    /// подсетей) и собирает отклики в течение <paramref name="сколькоЖдать"/>.
    /// </summary>
    public static async Task<List<УстройствоОбмена>> Найти(
        TimeSpan сколькоЖдать, int порт = ПротоколОбмена.Порт, CancellationToken отмена = default,
        Action<string>? журнал = null)
    {
        // One client both sends probes and receives replies, so computers answer to the port it
        // sent from; EnableBroadcast is required for the broadcast targets.
        using var udp = new UdpClient { EnableBroadcast = true };
        var оклик = Encoding.UTF8.GetBytes("ДФ-СПУТНИК?");
        // The limited broadcast comes first, then each subnet's broadcast; Distinct removes
        // repeats, for example two adapters on the same subnet.
        var цели = new List<IPAddress> { IPAddress.Broadcast };
        цели.AddRange(АдресаПодсетей());
        журнал?.Invoke($"ищу компьютеры: оклик на {string.Join(", ", цели.Distinct())} (порт {порт})");
        // Any single failed send sets this, whichever target it was, and switches on the per-host
        // fallback below.
        bool широковещаниеНеУшло = false;
        foreach (var адрес in цели.Distinct())
        {
            try
            {
                await udp.SendAsync(оклик, new IPEndPoint(адрес, порт), отмена);
            }
            catch (Exception beda) when (beda is not OperationCanceledException)
            {
                // The filter lets cancellation escape and end the search; other send errors are
                // only logged.
                широковещаниеНеУшло = true;
                журнал?.Invoke($"оклик на {адрес} не ушёл: {beda.Message}");
            }
        }
        // Широковещание доходит не везде, поэтому при сбое и на iOS окликаем каждый хост своих подсетей адресно.
        if (OperatingSystem.IsIOS() || широковещаниеНеУшло)
        {
            // ХостыПодсети skips subnets over 1024 addresses, so a /24 gives 253 probes (254 hosts
            // minus this phone) and a /16 gives none.
            var хосты = АдресаХостовПодсетей();
            журнал?.Invoke($"прицельный оклик подсети: {хосты.Count} адресов");
            // Counts failures since the last successful send; only the first failure of each run
            // is logged, and 20 in a row stop the sweep.
            int неудачПодряд = 0;
            foreach (var адрес in хосты)
            {
                try
                {
                    await udp.SendAsync(оклик, new IPEndPoint(адрес, порт), отмена);
                    неудачПодряд = 0;
                }
                catch (Exception беда) when (беда is not OperationCanceledException)
                {
                    неудачПодряд++;
                    if (неудачПодряд == 1)
                        журнал?.Invoke($"оклик на {адрес} не ушёл: {беда.Message}");
                    if (неудачПодряд >= 20)
                    {
                        журнал?.Invoke("прицельный оклик остановлен: подряд не уходит");
                        break;
                    }
                    // A short pause after each failed send before trying the next host.
                    await Task.Delay(10, отмена);
                }
            }
        }
        var найдено = new List<УстройствоОбмена>();
        // The linked source ends the wait after сколькоЖдать or on the caller's cancellation. Both
        // end as the OperationCanceledException caught below, so cancelling during the wait
        // returns what was found so far instead of throwing.
        using var часы = CancellationTokenSource.CreateLinkedTokenSource(отмена);
        часы.CancelAfter(сколькоЖдать);
        try
        {
            for (;;)
            {
                var ответ = await udp.ReceiveAsync(часы.Token);
                УстройствоОбмена? устройство;
                // Datagrams that are not valid JSON are ignored and the loop keeps listening.
                try { устройство = JsonSerializer.Deserialize<УстройствоОбмена>(ответ.Buffer); }
                catch (JsonException) { continue; }
                // Only version "1" is accepted. The stored address is the datagram's sender,
                // copied in with `with`, not anything the reply claims.
                if (устройство?.Версия == "1")
                {
                    журнал?.Invoke($"откликнулся «{устройство.Имя}» ({ответ.RemoteEndPoint.Address}:{устройство.Порт})"
                        + (устройство.Протокол < 2 ? ", программа на нём старая (обмен без шифрования)" : ""));
                    найдено.Add(устройство with { Адрес = ответ.RemoteEndPoint.Address.ToString() });
                }
                else if (устройство != null)
                    журнал?.Invoke($"отклик с {ответ.RemoteEndPoint.Address} другой версии протокола ({устройство.Версия}) — пропущен");
            }
        }
        catch (OperationCanceledException) { }
        // OrderBy is a stable sort, so within each group the devices keep the order their replies
        // arrived in.
        журнал?.Invoke($"поиск окончен: найдено {найдено.Count}");
        // Старые программы без шифрования — в конец списка; среди остальных порядок не нарушен.
        return найдено.OrderBy(у => у.Протокол < 2 ? 1 : 0).ToList();
    }

    /// <summary>
    /// Широковещательные адреса IPv4-подсетей поднятых адаптеров. Без сети — пусто.
    /// </summary>
    private static List<IPAddress> АдресаПодсетей()
    {
        var результат = new List<IPAddress>();
        try
        {
            // An exception anywhere stops the enumeration, but addresses already gathered are
            // still returned.
            foreach (var сетевойАдаптер in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (сетевойАдаптер.OperationalStatus != OperationalStatus.Up) continue;
                foreach (var адрес in сетевойАдаптер.GetIPProperties().UnicastAddresses)
                {
                    if (адрес.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    if (IPAddress.IsLoopback(адрес.Address) || адрес.IPv4Mask == null) continue;
                    var байты = адрес.Address.GetAddressBytes();
                    var маска = адрес.IPv4Mask.GetAddressBytes();
                    var широковещательный = new byte[4];
                    // ~ works on int, so the byte cast keeps only the low 8 bits of the inverted
                    // mask byte.
                    for (int i = 0; i < 4; i++) широковещательный[i] = (byte)(байты[i] | ~маска[i]);
                    результат.Add(new IPAddress(широковещательный));
                }
            }
        }
        catch { }
        return результат;
    }

    /// <summary>
    /// Адреса всех хостов IPv4-подсетей поднятых адаптеров, кроме петли (<see cref="ХостыПодсети"/>), без повторов.
    /// </summary>
    private static List<IPAddress> АдресаХостовПодсетей()
    {
        var результат = new List<IPAddress>();
        NetworkInterface[] интерфейсы;
        // If adapters can't be listed there is nothing to probe; a failure on one adapter below
        // skips only that adapter.
        try { интерфейсы = NetworkInterface.GetAllNetworkInterfaces(); }
        catch { return результат; }
        foreach (var сетевойАдаптер in интерфейсы)
        {
            try
            {
                if (сетевойАдаптер.OperationalStatus != OperationalStatus.Up ||
                    сетевойАдаптер.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                foreach (var адрес in сетевойАдаптер.GetIPProperties().UnicastAddresses)
                {
                    if (адрес.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    if (IPAddress.IsLoopback(адрес.Address) || адрес.IPv4Mask == null) continue;
                    результат.AddRange(ХостыПодсети(адрес.Address, адрес.IPv4Mask));
                }
            }
            catch { }
        }
        // Distinct drops hosts produced twice by two adapters on the same subnet.
        return результат.Distinct().ToList();
    }

    /// <summary>
    /// Все хосты подсети адреса <paramref name="свой"/>, кроме него самого, сети и широковещательного
    /// адреса. Подсети больше 1024 адресов не перебираются — тогда пусто.
    /// </summary>
    public static List<IPAddress> ХостыПодсети(IPAddress свой, IPAddress маска)
    {
        var результат = new List<IPAddress>();
        var байтыСвоего = свой.GetAddressBytes();
        var байтыМаски = маска.GetAddressBytes();
        // Only 4-byte IPv4 address and mask are handled; anything else yields an empty list.
        if (байтыСвоего.Length != 4 || байтыМаски.Length != 4) return результат;
        // The bytes are packed big-endian, so host numbers can be counted with ordinary uint
        // arithmetic.
        uint своё = ((uint)байтыСвоего[0] << 24) | ((uint)байтыСвоего[1] << 16)
            | ((uint)байтыСвоего[2] << 8) | байтыСвоего[3];
        uint маскаЧисло = ((uint)байтыМаски[0] << 24) | ((uint)байтыМаски[1] << 16)
            | ((uint)байтыМаски[2] << 8) | байтыМаски[3];
        uint сеть = своё & маскаЧисло;
        uint широковещательный = сеть | ~маскаЧисло;
        // The difference is the subnet size minus one. For /22 it is 1023 and the subnet is
        // allowed; for /21 it is 2047 and the subnet is refused. For /31 and /32 it is 1 or 0,
        // leaving no usable hosts.
        if (широковещательный - сеть > 1024 || широковещательный - сеть < 2) return результат;
        // The loop runs from the first address after the network to the one before the broadcast;
        // for a /30 that is only the two middle addresses.
        for (uint хост = сеть + 1; хост < широковещательный; хост++)
        {
            if (хост == своё) continue;
            // The uint is split back into big-endian bytes; each cast keeps the low 8 bits of the
            // shift.
            результат.Add(new IPAddress(new[]
            {
                (byte)(хост >> 24), (byte)(хост >> 16), (byte)(хост >> 8), (byte)хост,
            }));
        }
        return результат;
    }

    /// <summary>
    /// Свои IPv4-адреса телефона по всем поднятым адаптерам, кроме петли.
    /// </summary>
    public static List<string> СвоиАдреса()
    {
        // Unlike the subnet helpers, no mask is needed here; an exception returns the addresses
        // already collected.
        var адреса = new List<string>();
        try
        {
            foreach (var адаптер in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (адаптер.OperationalStatus != OperationalStatus.Up ||
                    адаптер.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                foreach (var адрес in адаптер.GetIPProperties().UnicastAddresses)
                {
                    if (адрес.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                    if (IPAddress.IsLoopback(адрес.Address)) continue;
                    адреса.Add(адрес.Address.ToString());
                }
            }
        }
        catch { }
        return адреса;
    }

    /// <summary>
    /// Срок обмена: две минуты, плюс минута на каждые 16 МБ файлов, плюс 20 минут, если просят пакет базы.
    /// </summary>
    public static TimeSpan СрокСессии(long байтФайлов, bool пакетБазы)
        => TimeSpan.FromMinutes(2 + байтФайлов / (16L << 20) + (пакетБазы ? 20 : 0));

    /// <summary>Срок словами для журнала: минуты или секунды.</summary>
    public static string Словами(TimeSpan срок)
    {
        // From 90 s up the value is shown in rounded minutes, with Math.Round rounding halves to
        // even: 150 s is 2.5 min and shows as "2 мин". Below that it is seconds with a floor of 1,
        // so 0.3 s shows "1 с".
        if (срок.TotalSeconds >= 90) return $"{(int)Math.Round(срок.TotalMinutes)} мин";
        return $"{Math.Max(1, (int)Math.Round(срок.TotalSeconds))} с";
    }

    /// <summary>
    /// Connects with a 4 s limit and turns that timeout into TimeoutException; the caller's own
    /// cancellation passes through unchanged. Then it runs the session under a deadline that closes
    /// the socket.
    /// </summary>
    public static async Task<ИтогОбмена> Отправить(
        string адрес, int порт, string имяУстройства, string? ключ,
        string? код,
        IReadOnlyList<(string Имя, byte[] Данные)> файлы, CancellationToken отмена = default,
        bool попроситьПакет = false, Action<string>? журнал = null,
        TimeSpan? срок = null)
    {
        журнал?.Invoke($"подключаюсь к {адрес}:{порт} как «{имяУстройства}», " +
            $"{(ключ != null ? "с ключом" : код != null ? "с кодом" : "без ключа и кода")}, файлов {файлы.Count}");
        using var клиент = new TcpClient();
        using (var время = CancellationTokenSource.CreateLinkedTokenSource(отмена))
        {
            время.CancelAfter(TimeSpan.FromSeconds(4));
            try { await клиент.ConnectAsync(адрес, порт, время.Token); }
            catch (OperationCanceledException) when (!отмена.IsCancellationRequested)
            {
                журнал?.Invoke("компьютер по этому адресу не ответил за 4 с");
                throw new TimeoutException("Компьютер по этому адресу не отвечает.");
            }
        }

        // Without an explicit срок it is computed from the total file size: 40 MB with a package
        // request gives 2 + 41943040 / 16777216 (integer, 2) + 20 = 24 minutes.
        var срокСессии = срок
            ?? СрокСессии(файлы.Sum(ф => (long)ф.Данные.Length), попроситьПакет);
        using var несходимый = CancellationTokenSource.CreateLinkedTokenSource(отмена);
        несходимый.CancelAfter(срокСессии);
        // Closing the client on the deadline or on cancellation makes any pending stream operation
        // fail; the filters below then work out which of the two caused it.
        using var регистрацияОтмены = несходимый.Token.Register(() =>
        {
            try { клиент.Close(); } catch { }
        });
        try
        {
            return await Сессия(клиент.GetStream(), имяУстройства, ключ, код, файлы, попроситьПакет, журнал, несходимый.Token);
        }
        catch (Exception) when (несходимый.IsCancellationRequested && !отмена.IsCancellationRequested)
        {
            журнал?.Invoke($"компьютер не закончил обмен за {Словами(срокСессии)} — обрываю связь");
            throw new СрокОбменаИстёкException(срокСессии);
        }
        catch (Exception беда) when (отмена.IsCancellationRequested && беда is not OperationCanceledException)
        {
            throw new OperationCanceledException(отмена);
        }
    }

    private static async Task<ИтогОбмена> Сессия(NetworkStream поток, string имяУстройства, string? ключ,
        string? код, IReadOnlyList<(string Имя, byte[] Данные)> файлы, bool попроситьПакет,
        Action<string>? журнал, CancellationToken отмена)
    {
        // The channel is built only after the handshake returns keys, so a failed handshake throws
        // before any file data is written.
        var (ключи, новыйКлюч) = await Рукопожатие(поток, имяУстройства, ключ, код, журнал, отмена);
        using var канал = new ЗащищённыйКанал(поток, ключи, true, null, 67108864L);
        // Each file is one message with type and name in the header and its bytes as the body,
        // sent in list order.
        foreach (var (имя, данные) in файлы)
            await канал.Отправить(new Dictionary<string, string> { ["тип"] = "файл", ["имя"] = имя }, данные, отмена);
        // The end marker has an empty body; "пакет" = "1" asks the computer to send the database
        // package back.
        var завершение = new Dictionary<string, string> { ["тип"] = "всё" };
        if (попроситьПакет) завершение["пакет"] = "1";
        await канал.Отправить(завершение, ReadOnlyMemory<byte>.Empty, отмена);

        // The reply's header carries status and counts; its body is the reference text in UTF-8,
        // and an empty body means none was sent.
        var (готово, телоСправочника) = await канал.Принять(отмена);
        // Any reply type other than "готово" aborts with the computer's reason, or a default text
        // if it gave none.
        if (готово.GetValueOrDefault("тип") != "готово")
        {
            журнал?.Invoke("компьютер не принял файлы: " + готово.GetValueOrDefault("почему", "(без причины)"));
            throw new InvalidOperationException(готово.GetValueOrDefault("почему", "Компьютер не принял файлы."));
        }
        журнал?.Invoke($"готово: компьютер принял {готово.GetValueOrDefault("принято", "0")}, " +
            $"справочник {(телоСправочника.Length > 0 ? "приехал" : "не приехал")}" +
            (готово.GetValueOrDefault("пакет") == "есть" ? ", ждём пакет базы" : ""));

        byte[]? пакет = null;
        // A second message is read only when the computer announced a package; if its type is not
        // "пакет", the result holds no package.
        if (готово.GetValueOrDefault("пакет") == "есть")
        {
            var (шапкаПакета, телоПакета) = await канал.Принять(отмена);
            if (шапкаПакета.GetValueOrDefault("тип") == "пакет") пакет = телоПакета;
        }
        return new ИтогОбмена(int.Parse(готово.GetValueOrDefault("принято", "0")),
            телоСправочника.Length > 0 ? Encoding.UTF8.GetString(телоСправочника) : null, новыйКлюч,
            готово.GetValueOrDefault("компьютер", ""),
            готово.TryGetValue("сводка", out var сводка) ? сводка : null,
            пакет);
    }

    /// <summary>
    /// Сторона телефона в рукопожатии. С ключом пары (<see cref="КлючиСессии"/>) телефон доказывает,
    /// что знает ключ, и проверяет ответное доказательство компьютера. С кодом — сопряжение по коду
    /// с экрана компьютера (<see cref="Срп"/>), после которого у телефона появляется новый ключ пары.
    /// </summary>
    private static async Task<(КлючиСессии Ключи, string? НовыйКлюч)> Рукопожатие(Stream поток,
        string устройство, string? ключ, string? код, Action<string>? журнал, CancellationToken отмена)
    {
        // РаспаковатьКлюч returning null for a non-empty key, with no code given, marks a key of
        // the earlier scheme. This only picks the message shown when the computer asks for
        // re-pairing.
        var ключПары = ПротоколОбмена.РаспаковатьКлюч(ключ);
        bool ключПрежний = !string.IsNullOrEmpty(ключ) && ключПары == null && код == null;
        if (ключПрежний) журнал?.Invoke("ключ пары прежней схемы (до шифрования обмена) недействителен — нужно сопряжение заново");
        // A code takes priority over a key; with neither the mode is "нет".
        string режим = код != null ? "код" : ключПары != null ? "ключ" : "нет";
        // This side's 32-byte random number goes out in hex; both sides' numbers feed the session
        // key derivation.
        var своё = RandomNumberGenerator.GetBytes(32);
        // Записать returns the exact JSON it sent, kept with the reply's JSON for the transcript
        // fingerprint.
        var jsonПривет = await Кадр.Записать(поток, new()
        {
            ["тип"] = "привет", ["устройство"] = устройство,
            ["протокол"] = 2.ToString(), ["режим"] = режим,
            ["число"] = Convert.ToHexString(своё),
        }, отмена);
        var (ответ, jsonОтвета) = await Кадр.Прочитать(поток, отмена);
        ПроверитьОтвет(ответ, устройство, ключПрежний, журнал);
        // The computer's number must decode to exactly 32 bytes, or ИзHex aborts.
        var чужое = ИзHex(ответ.GetValueOrDefault("число"), 32);

        if (режим == "ключ" && ответ.GetValueOrDefault("тип") == "вызов")
        {
            // Keys depend on the pair key, both random numbers and both JSON texts, so they belong
            // to this exchange only.
            var ключи = КлючиСессии.Вывести(ключПары!, своё, чужое, ЗащитаОбмена.Отпечаток(jsonПривет, jsonОтвета));
            // The phone's proof and the computer's expected proof use different labels, so an echo
            // of the phone's own proof does not pass the check below.
            await Кадр.Записать(поток, new()
            {
                ["тип"] = "подтверждение",
                ["доказательство"] = Convert.ToHexString(ключи.Доказательство("телефон")),
            }, отмена);
            var (разбор, _) = await Кадр.Прочитать(поток, отмена);
            ПроверитьОтвет(разбор, устройство, ключПрежний, журнал);
            if (разбор.GetValueOrDefault("тип") != "добро"
                || !ЗащитаОбмена.Совпадает(разбор.GetValueOrDefault("доказательство"), ключи.Доказательство("компьютер")))
            {
                журнал?.Invoke("компьютер не подтвердил ключ пары — обрываю, ничего не отправив");
                throw new InvalidDataException("Компьютер не подтвердил ключ пары — ответило чужое устройство или связь подменили. Ничего не отправлено.");
            }
            журнал?.Invoke("допущены по ключу пары, канал зашифрован");
            return (ключи, null);
        }

        if (режим == "код" && ответ.GetValueOrDefault("тип") == "srp")
        {
            // Salt must be 16 bytes and B 256 bytes; ИзHex rejects any other length.
            var соль = ИзHex(ответ.GetValueOrDefault("соль"), 16);
            var B = Срп.ИзБайт(ИзHex(ответ.GetValueOrDefault("B"), 256));
            // An unacceptable B is refused before the phone sends anything derived from the code.
            if (!Срп.Допустимо(B))
            {
                журнал?.Invoke("компьютер прислал негодное число сопряжения — обрываю");
                throw new InvalidDataException("Компьютер прислал негодное число сопряжения — обмен прерван, ничего не отправлено.");
            }
            var a = Срп.СлучайнаяСтепень();
            var A = Срп.ОткрытоеТелефона(a);
            // The secret input combines the salt, this device's name and the code typed by the
            // user.
            var ключСрп = Срп.КлючТелефона(B, A, a, Срп.X(соль, устройство, код!));
            var aПоля = Срп.Дополнить(A);
            // Отпечаток шире обычного обмена: общий ключ сопряжения прикован и к открытому числу телефона,
            // и к JSON привета с ответом — ответ компьютера с чужими числами не сойдётся.
            var отпечаток = ЗащитаОбмена.Отпечаток(jsonПривет, jsonОтвета, aПоля);
            // M1 is signed over the fingerprint; the expected M2 covers both the fingerprint and
            // M1, linking the computer's answer to this phone's proof.
            var M1 = ЗащитаОбмена.Подпись(ключСрп, "M1", отпечаток);
            await Кадр.Записать(поток, new()
            {
                ["тип"] = "srp-ответ",
                ["A"] = Convert.ToHexString(aПоля),
                ["доказательство"] = Convert.ToHexString(M1),
            }, отмена);
            var (подтверждение, _) = await Кадр.Прочитать(поток, отмена);
            // ключПрежний is always false here, since code mode requires код, which rules out the
            // earlier-key case.
            ПроверитьОтвет(подтверждение, устройство, false, журнал);
            if (подтверждение.GetValueOrDefault("тип") != "добро"
                || !ЗащитаОбмена.Совпадает(подтверждение.GetValueOrDefault("доказательство"),
                    ЗащитаОбмена.Подпись(ключСрп, "M2", отпечаток, M1)))
            {
                журнал?.Invoke("компьютер не подтвердил код — обрываю, ничего не отправив");
                throw new InvalidDataException("Компьютер не подтвердил код — ответило чужое устройство или связь подменили. Ничего не отправлено.");
            }
            // The new pair key comes from the shared key and fingerprint; session keys are derived
            // from it, and its packed form is returned for the caller to store.
            var ключ2 = ЗащитаОбмена.КлючПары(ключСрп, отпечаток);
            журнал?.Invoke("допущены (сопряжение по коду удалось), канал зашифрован");
            return (КлючиСессии.Вывести(ключ2, своё, чужое, отпечаток), ПротоколОбмена.УпаковатьКлюч(ключ2));
        }

        // Reached when the reply type does not fit the mode, for example mode "нет" with any reply
        // that is not a refusal.
        журнал?.Invoke($"компьютер ответил не по-нашему («{ответ.GetValueOrDefault("тип")}» на режим «{режим}») — обрываю");
        throw new InvalidDataException("Компьютер ответил не по-нашему.");
    }

    /// <summary>Разбирает отказ компьютера. Нет «протокол» в ответе — на компьютере старая программа без шифрования.</summary>
    private static void ПроверитьОтвет(Dictionary<string, string> ответ, string устройство,
        bool ключПрежний, Action<string>? журнал)
    {
        // Without a "протокол" field, a refusal becomes a plain InvalidOperationException and any
        // other reply becomes НужноОбновитьКомпьютерException.
        string тип = ответ.GetValueOrDefault("тип", "");
        string почему = ответ.GetValueOrDefault("почему", "Компьютер не пустил.");
        if (!ответ.ContainsKey("протокол"))
        {
            if (тип == "отказ")
            {
                журнал?.Invoke("компьютер не пустил: " + почему);
                throw new InvalidOperationException(почему);
            }
            журнал?.Invoke("на компьютере старая программа (обмен без шифрования) — обрываю, ничего не отправив");
            throw new НужноОбновитьКомпьютерException();
        }
        // Replies that carry "протокол" and are not refusals pass unchanged to the caller's type
        // checks.
        if (тип != "отказ") return;
        // A request to pair replaces the computer's reason with a re-pairing hint when the stored
        // key is of the earlier scheme.
        if (ответ.GetValueOrDefault("сопряжение") == "1")
        {
            журнал?.Invoke("нужно сопряжение: " + почему);
            throw new НужноСопряжениеException(устройство, ключПрежний
                ? "Обмен с компьютером теперь шифруется: после обновления телефон нужно один раз сопрячь заново. Введите код с экрана компьютера."
                : почему);
        }
        журнал?.Invoke("компьютер не пустил: " + почему);
        // A wrong-code refusal gets its own exception type; every other refusal is
        // InvalidOperationException.
        if (ответ.GetValueOrDefault("код") == "неверный") throw new КодНеПодошёлException(почему);
        throw new InvalidOperationException(почему);
    }

    /// <summary>Hex с компьютера нужной длины; кривой ответ — обрыв с понятной причиной.</summary>
    private static byte[] ИзHex(string? hex, int длина)
    {
        byte[] байты;
        // Null and malformed hex both become an empty array, so every bad value ends in the same
        // length error; 62 hex characters give 31 bytes and are refused when 32 are required.
        try { байты = Convert.FromHexString(hex ?? ""); }
        catch (FormatException) { байты = []; }
        if (байты.Length != длина) throw new InvalidDataException("Компьютер ответил не по-нашему.");
        return байты;
    }
}
