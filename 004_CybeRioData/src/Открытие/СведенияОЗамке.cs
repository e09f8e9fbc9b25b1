namespace CybeRio.Data.Открытие;

/// <summary>Кто держит базу: устройство, пользователь, время отметки и процесс.</summary>
public sealed record СведенияОЗамке(string Устройство, string Пользователь, DateTimeOffset Отметка, int Процесс)
{
    /// <summary>Замок старше срока считается брошенным.</summary>
    public bool Протух(DateTimeOffset сейчас, TimeSpan срок) => сейчас - Отметка > срок;
}
