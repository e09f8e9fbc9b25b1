namespace CybeRio.Data.Мессенджер;

/// <summary>Канал мессенджера, через который бот берёт сообщения и отвечает на них.</summary>
public interface IКаналБота
{
    /// <summary>Имя мессенджера для журнала и подсказок: «Telegram», «ВКонтакте».</summary>
    string Мессенджер { get; }

    /// <summary>Ссылка, по которой человек открывает бота; известна после проверки ключа.</summary>
    string? Ссылка { get; }

    /// <summary>Проверяет ключ и возвращает имя бота.</summary>
    Task<string> Проверить(CancellationToken отмена);

    /// <summary>Новые сообщения, пришедшие боту.</summary>
    Task<IReadOnlyList<СообщениеБоту>> Получить(CancellationToken отмена);

    /// <summary>Отправляет ответ.</summary>
    Task Ответить(ОтветБота ответ, CancellationToken отмена);

    /// <summary>Отмечает сообщение прочитанным, чтобы оно не пришло снова.</summary>
    Task Прочитано(СообщениеБоту сообщение, CancellationToken отмена);

    /// <summary>Скачивает вложение сообщения.</summary>
    Task<byte[]> Скачать(ВложениеБота вложение, CancellationToken отмена);
}

/// <summary>Что записывает сообщение боту.</summary>
public enum ВидЗаписиБота
{
    /// <summary>Расход: «кофе 250».</summary>
    Расход,
    /// <summary>Доход: «+ зарплата 50000».</summary>
    Доход,
    /// <summary>Перевод между своими счетами.</summary>
    Перевод,
}

/// <summary>Что стало с черновиком бота.</summary>
public enum СудьбаЧерновика
{
    /// <summary>Ждёт во «Входящих».</summary>
    ВоВходящих,
    /// <summary>Разобран: записан или отброшен.</summary>
    Разобрана,
}
