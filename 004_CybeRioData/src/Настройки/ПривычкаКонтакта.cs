using Microsoft.EntityFrameworkCore;
using CybeRio.Core.Сущности;

namespace CybeRio.Data.Настройки;

/// <summary>
/// Привычки карточки операции относительно её контакта: помнит, раздвинут ли блок,
/// и включён ли вторгающийся вид, чтобы открывать его так же, как закрыл.
/// Доходы и расходы помнятся раздельно: без своей строки доход наследует
/// привычку расхода, а выключенная привычка дохода хранится значением <c>"нет"</c>.
/// </summary>
public static class ПривычкаКонтакта
{
    /// <summary>ключ — раздвинутый блок контакта: «Кому» списания.</summary>
    public static class Кому
    {
        public const string Ключ = "интерфейс.карточка.кому";

        public static bool Включена(КонтекстБазы база) => ПривычкаКонтакта.Включена(база, Ключ);

        public static void Запомнить(КонтекстБазы база) => ПривычкаКонтакта.Запомнить(база, Ключ);
    }

    /// <summary>ключ — вторгающийся вид контакта: получатель списания — «не деньгами».</summary>
    public static class НеДеньгами
    {
        public const string Ключ = "интерфейс.карточка.неденьгами";

        public static bool Включена(КонтекстБазы база) => ПривычкаКонтакта.Включена(база, Ключ);

        public static void Запомнить(КонтекстБазы база) => ПривычкаКонтакта.Запомнить(база, Ключ);
    }

    /// <summary>ключ — вторгающийся вид контакта: отправитель зачисления — «второй счёт».</summary>
    public static class ВторойСчёт
    {
        public const string Ключ = "интерфейс.карточка.второйсчёт";

        public static bool Включена(КонтекстБазы база) => ПривычкаКонтакта.Включена(база, Ключ);

        public static void Запомнить(КонтекстБазы база) => ПривычкаКонтакта.Запомнить(база, Ключ);
    }

    /// <summary>ключ — получатель доходной операции «не деньгами» (только для доходов).</summary>
    public static class НеДеньгамиДохода
    {
        public const string Ключ = "интерфейс.карточка.неденьгами.доход";

        /// <summary>Своей строки нет — наследует привычку расхода.</summary>
        public static bool Включена(КонтекстБазы база) =>
            ПривычкаКонтакта.ВключенаСНаследством(база, Ключ, НеДеньгами.Ключ);

        public static void Запомнить(КонтекстБазы база) => ПривычкаКонтакта.УстановитьОтдельно(база, Ключ, true);

        /// <summary>Запомнить явно и в обе стороны.</summary>
        public static void Установить(КонтекстБазы база, bool включена) => ПривычкаКонтакта.УстановитьОтдельно(база, Ключ, включена);
    }

    /// <summary>ключ — отправитель доходной операции «второй счёт» (только для доходов).</summary>
    public static class ВторойСчётДохода
    {
        public const string Ключ = "интерфейс.карточка.второйсчёт.доход";

        public static bool Включена(КонтекстБазы база) =>
            ПривычкаКонтакта.ВключенаСНаследством(база, Ключ, ВторойСчёт.Ключ);

        /// <summary>
        /// Запомнить явно и в обе стороны.
        /// </summary>
        public static void Установить(КонтекстБазы база, bool включена) => ПривычкаКонтакта.УстановитьОтдельно(база, Ключ, включена);
    }

    /// <summary>ключ — раздвинутый блок контакта доходной операции: «От кого».</summary>
    public static class ОтКого
    {
        public const string Ключ = "интерфейс.карточка.откого";

        public static bool Включена(КонтекстБазы база) => ПривычкаКонтакта.Включена(база, Ключ);

        public static void Запомнить(КонтекстБазы база) => ПривычкаКонтакта.Запомнить(база, Ключ);
    }

    /// <summary>
    /// Only the exact value "да" counts as on; a missing row or any other value counts as off.
    /// </summary>
    private static bool Включена(КонтекстБазы база, string ключ) =>
        база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение == "да";

    private static void Запомнить(КонтекстБазы база, string ключ)
    {
        // If the row exists, its value is kept even when it is "нет", so for a separate income key
        // a stored "нет" is not switched back on here.
        if (база.Настройки.Any(н => н.Ключ == ключ))
        {
            return;
        }

        база.Настройки.Add(new Настройка { Ключ = ключ, Значение = "да" });
        база.SaveChanges();
    }

    /// <summary>
    /// Поставить привычку явно: включена — «да», выключена — снять настройку.
    /// </summary>
    public static void Установить(КонтекстБазы база, string ключ, bool включена)
    {
        if (включена)
        {
            Запомнить(база, ключ);
            return;
        }

        Настройка? строка = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (строка is null)
        {
            return;
        }

        база.Настройки.Remove(строка);
        база.SaveChanges();
    }

    /// <summary>
    /// Привычка с наследованием: своё значение, а пока его нет — привычка расходного вида.
    /// </summary>
    private static bool ВключенаСНаследством(КонтекстБазы база, string ключ, string расходный)
    {
        string? своё = база.Настройки.AsNoTracking().FirstOrDefault(н => н.Ключ == ключ)?.Значение;
        // A stored "нет" stops inheritance; only a missing row falls back to the expense key.
        return своё is not null ? своё == "да" : Включена(база, расходный);
    }

    /// <summary>Пишет «да» или «нет» в свою строку привычки.</summary>
    private static void УстановитьОтдельно(КонтекстБазы база, string ключ, bool включена)
    {
        // Unlike Запомнить, this overwrites an existing value, which is how an income habit gets
        // switched off while the expense habit stays on.
        Настройка? строка = база.Настройки.FirstOrDefault(н => н.Ключ == ключ);
        if (строка is null)
        {
            база.Настройки.Add(new Настройка { Ключ = ключ, Значение = включена ? "да" : "нет" });
        }
        else
        {
            строка.Значение = включена ? "да" : "нет";
        }

        база.SaveChanges();
    }
}
