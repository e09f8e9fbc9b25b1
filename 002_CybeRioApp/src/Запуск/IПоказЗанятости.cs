using System;
using System.Threading.Tasks;

namespace CybeRio.App.Views;

/// <summary>
/// Где видна долгая работа: плашка поверх окна или заставка открытия базы.
/// </summary>
public interface IПоказЗанятости
{
    /// <summary>Показан ли показ.</summary>
    bool Виден { get; }

    /// <summary>Когда показан (UTC).</summary>
    DateTime? ПоказанВ { get; }

    /// <summary>Показать: работа затянулась.</summary>
    void Показать();

    /// <summary>Слово и доля хода; null не трогает поле.</summary>
    void Ход(string? текст, double? доля = null);

    /// <summary>Напомнить, какая работа идёт.</summary>
    void Напомнить(string текст);

    /// <summary>Итог работы без ожидания.</summary>
    void Итог(string? текст);

    /// <summary>Сказать слова и ждать «Понятно».</summary>
    Task Сказать(string заголовок, string текст);

    /// <summary>Снять: работа кончилась.</summary>
    void Снять();
}
