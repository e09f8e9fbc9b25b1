using CybeRio.Core;
using System.Text.Encodings.Web;
using System.Text.Json;


using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data.Настройки;

/// <summary>Чтение и запись настройки «ввод.счёт-расхода-основной» — расходного счёта
/// по умолчанию для новой траты.</summary>
public static class ОсновнойСчётРасхода
{
    /// <summary>Ключ настройки.</summary>
    public const string Ключ = "ввод.счёт-расхода-основной";

    /// <summary>Читает настройку; null, если настройка не задана, пуста или не указывает
    /// на существующий неархивный счёт, который не группа и не доходный.</summary>
    public static Guid? Прочитать(КонтекстБазы база)
    {
        // A missing record gives a null string, which TryParse rejects without throwing. The
        // stored id is checked again on every read, so an account that is later archived, made a
        // group or made an income account stops being offered.
        if (!Guid.TryParse(база.Настройки.AsNoTracking()
                .FirstOrDefault(н => н.Ключ == Ключ)?.Значение, out var ид)
            || !база.Счета.Any(с => с.Ид == ид && !с.Архивный
                                                && !с.ЭтоГруппа
                                                && с.Вид != ВидСчёта.Долг))
        {
            return null;
        }

        return ид;
    }

    /// <summary>Сохраняет в настройку; счётИд == null — удаляет её.</summary>
    public static void Записать(КонтекстБазы база, Guid? счётИд)
    {
        // This query is tracked, not AsNoTracking, so the change to Значение below is picked up by
        // SaveChanges.
        var запись = база.Настройки.FirstOrDefault(н => н.Ключ == Ключ);
        if (счётИд == null)
        {
            if (запись == null)
            {
                // Nothing to delete, so the save is skipped.
                return;
            }

            база.Настройки.Remove(запись);
        }
        else if (запись == null)
        {
            // The default Guid text form is what TryParse in Прочитать reads back.
            база.Настройки.Add(new CybeRio.Core.Сущности.Настройка
            {
                Ключ = Ключ,
                Значение = счётИд.Value.ToString(),
            });
        }
        else
        {
            запись.Значение = счётИд.Value.ToString();
        }

        // One save covers all branches. It also commits anything else already pending in this
        // context.
        база.SaveChanges();
    }

    /// <summary>Предлагаемый расходный счёт для новой траты: сперва основной,
    /// затем счёт ввода.</summary>
    public static Guid? ДляНовойТраты(КонтекстБазы база)
        => Прочитать(база) ?? СчётВвода.Прочитать(база);
}
