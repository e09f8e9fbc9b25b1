namespace CybeRio.Data.Импорт;
/// <summary>
/// Filled in while importing; Текстом turns the counters and lists into the summary text.
/// </summary>
public sealed class ОтчётИмпорта
{
    public int Единиц { get; set; }
    public int Курсов { get; set; }
    public int Счетов { get; set; }
    public int ГруппСчетов { get; set; }
    public int Статей { get; set; }
    public int Контактов { get; set; }
    public int Участников { get; set; }
    public int Проектов { get; set; }
    public int Долгов { get; set; }
    public int Операций { get; set; }
    public int УжеБыло { get; set; }
    public int НеДеньгами { get; set; }
    public int Возвратов { get; set; }
    public int Переводов { get; set; }
    public int Составных { get; set; }
    public int Запланированных { get; set; }
    public int ПересчитаноПоКурсу { get; set; }
    public int ЧастиНеСошлись { get; set; }
    public int ЧастиБольшеИтога { get; set; }
    public int ПереводовСРазницей { get; set; }
    public List<string> ПримерыПереводовСРазницей { get; } = [];
    public int МестЗаведено { get; set; }
    public int БезСуммы { get; set; }
    public List<string> ПримерыБезСуммы { get; } = [];
    public List<string> Пропущено { get; } = [];
    public List<string> Предупреждения { get; } = [];
    public List<СтрокаСверки> Сверка { get; } = [];
    /// <summary>
    /// Also true when Сверка is empty, so Текстом checks Count before printing this verdict.
    /// </summary>
    public bool СверкаСходится => Сверка.All(с => с.Сходится);
    /// <summary>
    /// Treated as a byte count of the compacted file; zero or less leaves the size line out.
    /// </summary>
    public long СжатДо { get; set; }
    public string Текстом()
    {
        var s = new System.Text.StringBuilder();
        s.AppendLine($"Перенесено: счетов {Счетов} (групп {ГруппСчетов}), статей {Статей}, единиц учёта {Единиц} (курсов {Курсов}),");
        s.AppendLine($"контактов {Контактов}, участников {Участников}, проектов {Проектов}, долгов {Долгов}.");
        s.AppendLine($"Записей {Операций}, из них переводов {Переводов}, составных {Составных}, запланированных {Запланированных}.");
        // Each optional line appears only when its counter is above zero.
        if (НеДеньгами > 0)
            s.AppendLine($"Записей, оплаченных не деньгами (в старой программе — ноль с составом): {НеДеньгами}.");
        if (ПересчитаноПоКурсу > 0)
            s.AppendLine($"Пересчитано по курсу на день записи (сумма была не в единице счёта): {ПересчитаноПоКурсу}.");
        if (Возвратов > 0)
            s.AppendLine($"Доходов по расходным статьям: {Возвратов} — перенесены возвратами покупок: доход на статье покупки уменьшает расход по ней и доходом не считается; доходные двойники статей не заводятся.");
        if (ЧастиНеСошлись > 0)
            s.AppendLine($"Составных записей, где части не сходились с итогом (добавлена строка «прочее»): {ЧастиНеСошлись}.");
        if (ЧастиБольшеИтога > 0)
            s.AppendLine($"Составных записей, где состав больше итога (скидка, баллы): {ЧастиБольшеИтога} — со счёта ушёл итог, разница отмечена как «не деньгами».");
        if (МестЗаведено > 0)
            s.AppendLine($"«Комментарий» старой программы перенесён в «Где»: мест заведено {МестЗаведено}; примечанием записи стало примечание её строки.");
        if (ПереводовСРазницей > 0)
            s.AppendLine($"Переводов, где в старой базе ушло не столько, сколько пришло: {ПереводовСРазницей} — перенесена сумма списания, остаток счёта-получателя на разницу не сойдётся (например, {string.Join("; ", ПримерыПереводовСРазницей)}).");
        if (БезСуммы > 0)
            s.AppendLine($"Записей без суммы — только заметка — в старой базе {БезСуммы}; в новой записи без суммы не бывает, они не перенесены (например, {string.Join("; ", ПримерыБезСуммы)}).");
        if (Пропущено.Count > 0)
        {
            s.AppendLine($"Пропущено ({Пропущено.Count}):");
            // At most 50 items are listed; with 73 skipped, the last line reads «и ещё 23».
            foreach (var п in Пропущено.Take(50))
                s.AppendLine("  · " + п);
            if (Пропущено.Count > 50)
                s.AppendLine($"  · … и ещё {Пропущено.Count - 50}");
        }
        if (Предупреждения.Count > 0)
        {
            s.AppendLine("Предупреждения:");
            // Unlike the skipped list, warnings are printed without a cap.
            foreach (var п in Предупреждения)
                s.AppendLine("  · " + п);
        }
        // Printed on every report, whatever was imported.
        s.AppendLine("Не переносится из старой версии (в новой этого пока нет): бюджеты, планировщик повторяющихся записей, расписки по долгам, сценарии проводок.");
        if (Сверка.Count > 0)
        {
            s.AppendLine(СверкаСходится
                ? "Сверка остатков: сходится по всем счетам."
                : "Сверка остатков (в единице счёта):");
            // Only mismatching accounts get detailed lines; when all match, the header alone says
            // so.
            foreach (var с in Сверка.Where(с => !с.Сходится))
            {
                s.AppendLine($"  · {с.Счёт}: было {с.Было:N2}, стало {с.Стало:N2} {с.Единица}");
                s.AppendLine($"      {с.Разбор}");
                foreach (var р in с.Расхождения)
                    s.AppendLine($"        – {р}");
            }
        }
        if (СжатДо > 0)
            s.AppendLine($"Файл базы сжат: {СжатДо / 1024.0 / 1024:0.#} МБ.");
        return s.ToString();
    }
}
