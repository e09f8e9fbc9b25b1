using System;
using System.Linq;
using System.Security.Cryptography;
using CybeRio.Core.Сущности;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Вход по паролю в незашифрованную базу — замок на программу, не на файл. В базе лежит не пароль,
/// а соль и свёртка PBKDF2; сброс пароля оставляет отметку с датой.
/// </summary>
public static class ПарольБазы
{
    public const string Ключ = "база.пароль";
    public const string КлючСброса = "база.пароль.сброшен";
    private const int Проходов = 100_000;

    /// <summary>Стоит ли пароль на входе.</summary>
    public static bool Установлен(КонтекстБазы база) => Значение(база, Ключ) is { Length: > 0 };

    /// <summary>Подходит ли пароль. Без пароля на базе подходит любой.</summary>
    public static bool Проверить(КонтекстБазы база, string пароль)
    {
        if (Значение(база, Ключ) is not { Length: > 0 } запись) return true;
        var части = запись.Split(':');
        if (части.Length != 2) return false;
        var соль = Convert.FromBase64String(части[0]);
        return CryptographicOperations.FixedTimeEquals(Свёртка(пароль, соль), Convert.FromBase64String(части[1]));
    }

    /// <summary>Поставить или сменить пароль входа.</summary>
    public static void Поставить(КонтекстБазы база, string пароль)
    {
        var соль = RandomNumberGenerator.GetBytes(16);
        Записать(база, Ключ, Convert.ToBase64String(соль) + ":" + Convert.ToBase64String(Свёртка(пароль, соль)));
    }

    /// <summary>Снять пароль входа.</summary>
    public static void Снять(КонтекстБазы база) => Записать(база, Ключ, null);

    /// <summary>Когда пароль сбрасывали без него самого; null — не сбрасывали.</summary>
    public static string? Сбрасывался(КонтекстБазы база) => Значение(база, КлючСброса);

    private static byte[] Свёртка(string пароль, byte[] соль) =>
        Rfc2898DeriveBytes.Pbkdf2(пароль, соль, Проходов, HashAlgorithmName.SHA256, 32);

    private static string? Значение(КонтекстБазы база, string ключ) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;

    private static void Записать(КонтекстБазы база, string ключ, string? значение)
    {
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (значение is null)
        {
            if (запись is not null) база.Настройки.Remove(запись);
        }
        else if (запись is null)
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = значение });
        else
            запись.Значение = значение;
        база.SaveChanges();
    }
}
