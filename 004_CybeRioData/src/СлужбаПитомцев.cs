using System.Globalization;
using CybeRio.Core;
using CybeRio.Core.Сущности;
using CybeRio.Data.Настройки;
using Microsoft.EntityFrameworkCore;

namespace CybeRio.Data;

/// <summary>Питомцы и прочая живность: карточка, роль, хроника веса, фото, клиника, сроки и проект в папке своей роли.</summary>
public sealed partial class СлужбаПитомцев
{
    /// <summary>Предельный вес в граммах — три тонны: защита от описки.</summary>
    public const long НаибольшийВес = 3000000;

    /// <summary>Предельный размер фото в байтах.</summary>
    public const int НаибольшееФото = 3 * 1024 * 1024;

    private readonly КонтекстБазы _база;

    public СлужбаПитомцев(КонтекстБазы база) => _база = база;

    /// <summary>«30кг» — килограммы, «30г» — граммы; без единицы решает <c>вГраммах</c>. Не число или не больше нуля — false.</summary>
    public static bool РазобратьВес(string текст, bool вГраммах, out long граммы) =>
        РазобратьВес(текст, вГраммах, null, out граммы);

    /// <summary>Без единицы и при известном прежнем весе берётся тот вариант (килограммы или граммы), что ближе к прежнему.</summary>
    public static bool РазобратьВес(string текст, bool вГраммах, long? прежний, out long граммы)
    {
        граммы = 0;
        // Spaces, including non-breaking ones, are removed and a comma becomes a dot, so "2,5 кг"
        // parses under the invariant culture.
        var ч = текст.Trim().ToLowerInvariant().Replace(" ", string.Empty).Replace('\u00A0'.ToString(), string.Empty).Replace(',', '.');
        // The grams flag must be read before the units are stripped on the next line.
        var грамм = ч.EndsWith('г') && !ч.EndsWith("кг"); // «30г» — граммы, «30кг» — килограммы
        ч = ч.Replace("кг", string.Empty).TrimEnd('г');
        if (!decimal.TryParse(ч, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var число) || число <= 0)
            return false;
        // This checks the original text, since ч has already lost "кг".
        var килограммы = текст.IndexOf("кг", StringComparison.OrdinalIgnoreCase) >= 0;
        var вкило = (long)Math.Round(число);
        var вграмм = (long)Math.Round(число * 1000);
        // With no unit and a known previous weight, the reading whose log ratio to the previous
        // weight is smaller wins. For example, "4" after 4200 g gives 4 or 4000, so 4000 is
        // chosen. Otherwise an explicit "г", or "in grams" mode with 50 or more, keeps the number
        // as grams. Anything else is multiplied by 1000, so "30" becomes 30000 and "120" in grams
        // mode stays 120.
        граммы = !грамм && !килограммы && вГраммах && прежний is > 0 && вкило > 0
            ? Math.Abs(Math.Log((double)вкило / (double)прежний.Value)) <= Math.Abs(Math.Log((double)вграмм / (double)прежний.Value)) ? вкило : вграмм
            : грамм || вГраммах && число >= 50 && !килограммы ? вкило : вграмм;
        // Rounding can still yield zero, as with "0.4г", so that input is rejected.
        return граммы > 0;
    }

    /// <summary>Папка проектов питомцев по умолчанию; папки других ролей даёт <see cref="Папка"/>.</summary>
    public const string ПапкаПроектов = "Питомцы";

    public static string Папка(РольПитомца роль) => роль switch
    {
        РольПитомца.Подопечный => "Подопечные",
        РольПитомца.ПомётРодитель or РольПитомца.ПомётРебёнок => "Помёты",
        РольПитомца.Ученик => "Ученики",
        РольПитомца.Подворье => "Подворье",
        _ => ПапкаПроектов,
    };

    // ============ питомец ============

    /// <summary>Новый питомец. <c>помётИд</c> сохраняется только у записи помёта; ей же проект по галке не заводится.</summary>
    public ИтогЗаписи Создать(ДанныеПитомца данные, bool завестиПроект = false, РольПитомца роль = default, Guid? помётИд = null)
    {
        ДанныеПитомца д = данные;
        // Validation runs before a project is created, so invalid data never creates one.
        var ошибка = Проверить(д, null, роль);
        if (ошибка != null)
            return ошибка;
        if (завестиПроект)
            if (данные.ПроектИд == null && роль != РольПитомца.ПомётРодитель) 
            {
              var заведён = ЗавестиПроект(данные.Название.Trim(), Папка(роль));
              // If the project fails, its result is returned and no animal is added.
              if (!заведён.Удалось)
                  return заведён;
              данные = данные with { ПроектИд = заведён.Запись };
            }

        var п = new Питомец
        {
            Роль = роль,
            ПомётИд = роль == РольПитомца.ПомётРодитель ? помётИд : null,
        };
        Перенести(данные, п);
        // The new animal goes last in order, and an empty table starts at 1.
        п.Порядок = (_база.Питомцы.Max(x => (int?) x.Порядок) ?? 0) + 1;
        _база.Питомцы.Add(п);
        _база.SaveChanges();
        return ИтогЗаписи.Хорошо(п.Ид);
    }

    public ИтогЗаписи Изменить(Guid ид, ДанныеПитомца данные)
    {
        Питомец? питомец = _база.Питомцы.FirstOrDefault(x => x.Ид == ид);
        if (питомец == null)
            return ИтогЗаписи.Плохо(new Возражение("ид", "Питомец не найден."));
        var ошибка = Проверить(данные, ид, питомец.Роль);
        if (ошибка != null)
            return ошибка;
        // Сроки, ушедшие в архив вместе с выбывшим, сохраняются с ним заодно — той же ревизии,
        // чтобы при возврате в список они вернулись следом.
        if (питомец.Выбытие != ВыбытиеПитомца.Нет)
        {
            _база.Entry(питомец).State = EntityState.Modified;
            foreach (var с in _база.Сроки.Where(x => x.ПитомецИд == ид && x.Архивный && x.РевизияUtc == питомец.РевизияUtc).ToList())
                _база.Entry(с).State = EntityState.Modified;
        }
        Перенести(данные, питомец);
        _база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Выбыл: умер, отдан или потерян. Действующие сроки уходят в архив, проект не трогается; «Нет» возвращает в список.</summary>
    public ИтогЗаписи Выбыть(Guid ид, ВыбытиеПитомца как, DateOnly дата)
    {
        if (как == ВыбытиеПитомца.Нет)
            return Вернуть(ид);
        Питомец? питомец = _база.Питомцы.FirstOrDefault(x => x.Ид == ид);
        if (питомец == null)
            return ИтогЗаписи.Плохо(new Возражение("ид", "Питомец не найден."));
        // If the animal is already gone and only the kind or date changes, deadlines added since
        // then stay active.
        if (питомец.Выбытие == ВыбытиеПитомца.Нет)
            // архивировать сроки только при первом выбытии
            foreach (var с in _база.Сроки.Where(x => x.ПитомецИд == ид && !x.Архивный).ToList())
                с.Архивный = true;
        питомец.Выбытие = как;
        питомец.ДатаВыбытия = дата;
        _база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }

    /// <summary>Вернуть в список: достаёт из архива сроки, ушедшие туда вместе с питомцем.</summary>
    public ИтогЗаписи Вернуть(Guid ид)
    {
        Питомец? питомец = _база.Питомцы.FirstOrDefault(x => x.Ид == ид);
        if (питомец == null)
            return ИтогЗаписи.Плохо(new Возражение("ид", "Питомец не найден."));
        // An animal already in the list is a successful no-op.
        if (питомец.Выбытие == ВыбытиеПитомца.Нет)
            return ИтогЗаписи.Хорошо(ид);
        foreach (var с in _база.Сроки.Where(x => x.ПитомецИд == ид && x.Архивный && x.РевизияUtc == питомец.РевизияUtc).ToList())
            с.Архивный = false;
        питомец.Выбытие = ВыбытиеПитомца.Нет;
        питомец.ДатаВыбытия = null;
        _база.SaveChanges();
        return ИтогЗаписи.Хорошо(ид);
    }
}
