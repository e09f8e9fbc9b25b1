using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>Окно годового отчёта прогноза: текущий календарный год или двенадцать месяцев вперёд.</summary>
public enum ОкноГода { ЭтотГод, Вперёд }

/// <summary>Что показывает годовой отчёт прогноза.</summary>
public enum ПоказательГода { Баланс, Расходы, Доходы, Капитал }

/// <summary>Действия над строкой графика кредита (контекстное меню книги кредита).</summary>
public enum ДействиеГрафика { Открыть, Провести, ПровестиПросроченные, ОтменитьПроведение, ПоказатьВЛенте }

/// <summary>Состояние платежа в графике кредита.</summary>
public enum СостояниеПлатежа { План, Следующий, Просрочен, Оплачен, Служебная }

/// <summary>За какое время отчёт по тегам.</summary>
public enum ВремяТегов { ВсёВремя, ЭтотГод, ПрошлыйГод }

/// <summary>Охват отчёта «рядом»: сколько месяцев назад от текущего.</summary>
public enum ОхватПотока { Полгода, Год, ДваГода, ВсёВремя }

/// <summary>Как показывать суммы строк отчёта: как есть или в среднем за день, неделю, месяц, год.</summary>
public enum ВидСумм { Просто, ВДень, ВНеделю, ВМесяц, ВГод }

/// <summary>Состояние клетки календаря ритма.</summary>
public enum СостояниеКлетки { СоЗначением, БезЗначения, БезЗаписей, ВнеУчёта, План }

/// <summary>Куда бюджет относит остаток плана: строка бюджета (статья или группа) либо «в те же строки» (Ид null).</summary>
public sealed record ПунктПолучателя(ВидСтрокиБюджета Вид, Guid? Ид, string Название);

/// <summary>Журнал связи со спутником в текстовом файле: строка на событие, со временем.</summary>
public sealed class ЖурналСвязи(string путь)
{
    private readonly object _замок = new();

    /// <summary>Дописывает строку; сбой записи журнала не мешает обмену.</summary>
    public void Пиши(string строка)
    {
        lock (_замок)
            try { File.AppendAllText(путь, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {строка}{Environment.NewLine}"); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
    }

    /// <summary>Весь журнал; пустая строка, пока его нет.</summary>
    public string Прочитать()
    {
        lock (_замок) return File.Exists(путь) ? File.ReadAllText(путь) : string.Empty;
    }
}
