namespace CybeRio.Core.Сущности;

/// <summary>Память о прошлом вводе: имя из выписки или чека → статья, на которую его разобрали.</summary>
public class ПамятьИмпорта : Запись
{
    /// <summary>
    /// This is the name from the statement or receipt that a later import looks up to choose the
    /// article.
    /// </summary>
    public string Ключ { get; set; } = string.Empty;
    public Guid СтатьяИд { get; set; }
    public Статья? Статья { get; set; }
}

/// <summary>Операция — факт во времени.</summary>
public class Операция : Запись
{
    public DateOnly Дата { get; set; }
    /// <summary>Порядок записи внутри одного дня.</summary>
    public int ПорядокВДне { get; set; }
    /// <summary>Время операции, если известно.</summary>
    public TimeOnly? Время { get; set; }
    public ВидОперации Вид { get; set; }
    /// <summary>Участник операции.</summary>
    public Guid? УчастникИд { get; set; }
    public Участник? Участник { get; set; }
    public Guid? ПроектИд { get; set; }
    public Проект? Проект { get; set; }
    /// <summary>Магазин/поставщик — отдельная справочная сущность.</summary>
    public Guid? МагазинИд { get; set; }
    public Магазин? Магазин { get; set; }
    /// <summary>Контакт — кому или от кого; живёт отдельно, независимо от участника.</summary>
    public Guid? КонтактИд { get; set; }
    public Контакт? Контакт { get; set; }
    public string? Примечание { get; set; }
    /// <summary>Общая статья, к которой относится операция.</summary>
    public Guid? ОбщаяСтатьяИд { get; set; }
    public Статья? ОбщаяСтатья { get; set; }
    /// <summary>Связка операций одной группы.</summary>
    public Guid? ГруппаИд { get; set; }
    /// <summary>К какому повторению относится операция.</summary>
    public Guid? ПовторениеИд { get; set; }
    /// <summary>Дата повторения, которую закрывает операция; null — введена вручную.</summary>
    public DateOnly? ДатаПовторения { get; set; }
    /// <summary>Отпечаток строки банка.</summary>
    public string? ОтпечатокИмпорта { get; set; }
    /// <summary>Отпечаток строки чека.</summary>
    public string? ОтпечатокЧека { get; set; }
    /// <summary>Стоимость питомца после этого расхода.</summary>
    public long? СтоимостьПосле { get; set; }

    /// <summary>
    /// An operation is confirmed by default unless it is created otherwise.
    /// </summary>
    public bool Подтверждена { get; set; } = true;

    /// <summary>По счёту — сколько и в какой единице. Знак у суммы — направление.</summary>
    public List<ДвижениеПоСчёту> Движения { get; } = [];
    /// <summary>Разбиение по строкам: сумма и статья каждой строки.</summary>
    public List<СтрокаРазбиения> Разбиение { get; } = [];
}

/// <summary>Движение по счёту: сколько, на каком счёте и в какой единице. Знак суммы — направление.</summary>
public class ДвижениеПоСчёту : Запись
{
    /// <summary>
    /// This is the owner in the Операция.Движения list.
    /// </summary>
    public Guid ОперацияИд { get; set; }
    public Операция? Операция { get; set; }
    public Guid СчётИд { get; set; }
    public Счёт? Счёт { get; set; }
    /// <summary>Единица движения — обязательна.</summary>
    public Guid ЕдиницаИд { get; set; }
    /// <summary>
    /// Money is kept as an integer, with the sign giving the direction on this account.
    /// </summary>
    public long Сумма { get; set; }
}

/// <summary>Строка разбиения: одна статья и её сумма.</summary>
public class СтрокаРазбиения : Запись
{
    public Guid ОперацияИд { get; set; }
    public Операция? Операция { get; set; }
    public Guid СтатьяИд { get; set; }
    public Статья? Статья { get; set; }
    /// <summary>
    /// This is the amount belonging to this line's article.
    /// </summary>
    public long Сумма { get; set; }
    /// <summary>Проект, к которому относится строка.</summary>
    public Guid? ПроектИд { get; set; }
    /// <summary>Количество в единице строки.</summary>
    public long? Количество { get; set; }
    /// <summary>Единица количества.</summary>
    public Guid? ЕдиницаИзмеренияИд { get; set; }
    public ЕдиницаИзмерения? ЕдиницаИзмерения { get; set; }
    /// <summary>Товар этой строки.</summary>
    public Guid? ТоварИд { get; set; }
    public Товар? Товар { get; set; }
    /// <summary>Место хранения этой строки.</summary>
    public Guid? МестоИд { get; set; }
    public МестоТовара? Место { get; set; }
    /// <summary>Скидка строки в сотых долях процента.</summary>
    public int? СкидкаСотых { get; set; }
    /// <summary>Смысл расхода.</summary>
    public Guid? СмыслИд { get; set; }
    public string? Примечание { get; set; }
    /// <summary>Порядок строки в её операции.</summary>
    public int Порядок { get; set; }
}

/// <summary>
/// An attachment is tied to an operation, a project or an account; its bytes live in ВложениеДанные
/// under the same Ид.
/// </summary>
public class Вложение : Запись
{
    /// <summary>К какой операции приложен файл.</summary>
    public Guid? ОперацияИд { get; set; }
    public Операция? Операция { get; set; }
    /// <summary>Вложение к проекту, без операции.</summary>
    public Guid? ПроектИд { get; set; }
    public Проект? Проект { get; set; }
    /// <summary>Вложение к счёту, без операции.</summary>
    public Guid? СчётИд { get; set; }
    public Счёт? Счёт { get; set; }
    public string ИмяФайла { get; set; } = string.Empty;
    public string? ТипСодержимого { get; set; }
    /// <summary>
    /// This is the file size in bytes.
    /// </summary>
    public long Размер { get; set; }
}

/// <summary>Байты вложения отдельно от записи вложения.</summary>
public class ВложениеДанные
{
    public Guid Ид { get; set; }
    public byte[] Данные { get; set; } = Array.Empty<byte>();
}

/// <summary>Движение товара: приход, расход или перемещение между местами хранения.</summary>
public class ДвижениеТовара : Запись
{
    public DateOnly Дата { get; set; }
    public ВидДвиженияТовара Вид { get; set; }
    public Guid ТоварИд { get; set; }
    public Товар? Товар { get; set; }
    /// <summary>Количество в единице товара.</summary>
    public decimal Количество { get; set; }
    /// <summary>Откуда.</summary>
    public Guid? МестоИзИд { get; set; }
    public МестоТовара? МестоИз { get; set; }
    /// <summary>Куда.</summary>
    public Guid? МестоВИд { get; set; }
    public МестоТовара? МестоВ { get; set; }
    public string? Причина { get; set; }
}

/// <summary>Общие поля записи: идентификатор, время создания, ревизии и удаления, устройство.</summary>
public abstract class Запись
{
    /// <summary>
    /// Version 7 GUIDs are time-ordered, so newer records sort after older ones.
    /// </summary>
    public Guid Ид { get; set; } = Guid.CreateVersion7();
    public DateTime СозданоUtc { get; set; }
    public DateTime РевизияUtc { get; set; }
    /// <summary>
    /// A non-null value marks a deleted record that is still kept.
    /// </summary>
    public DateTime? УдаленоUtc { get; set; }
    public Guid УстройствоИд { get; set; }
}

/// <summary>Служебная пара ключ — значение.</summary>
public class Мета
{
    public string Ключ { get; set; } = string.Empty;
    public string? Значение { get; set; }
}

/// <summary>Настройка: ключ — значение.</summary>
public class Настройка
{
    public string Ключ { get; set; } = string.Empty;
    public string? Значение { get; set; }
}

/// <summary>Журнал изменений записей.</summary>
public class ЗаписьЖурнала
{
    /// <summary>
    /// This is a sequential journal number, used to order changes.
    /// </summary>
    public long Номер { get; set; }
    public Guid ЗаписьИд { get; set; }
    public ДействиеЖурнала Действие { get; set; }
    public DateTime РевизияUtc { get; set; }
    public Guid УстройствоИд { get; set; }

    public string Таблица { get; set; } = string.Empty;
}

/// <summary>Питомец — карточка животного.</summary>
public class Питомец : Запись, IСПорядком
{
    public string Название { get; set; } = string.Empty;
    public string? Вид { get; set; }
    public string? Порода { get; set; }
    public ПолПитомца Пол { get; set; }
    public DateOnly? ДатаРождения { get; set; }
    /// <summary>Известен только год рождения.</summary>
    public bool РождениеПримерно { get; set; }
    public string? Окрас { get; set; }
    public string? Чип { get; set; }
    public Guid? КлиникаИд { get; set; }
    public Магазин? Клиника { get; set; }
    public Guid? ПроектИд { get; set; }
    public Проект? Проект { get; set; }
    public long? Цена { get; set; }
    public long? Задаток { get; set; }
    /// <summary>Цена одного занятия.</summary>
    public long? ЦенаЗанятия { get; set; }
    public ВыбытиеПитомца Выбытие { get; set; }
    public DateOnly? ДатаВыбытия { get; set; }
    public string? Примечание { get; set; }
    /// <summary>
    /// One card can stand for several animals; the default is a single animal.
    /// </summary>
    public int Количество { get; set; } = 1;
    public int Порядок { get; set; }

    public РольПитомца Роль { get; set; }
    public СтатусПитомца Статус { get; set; }
    public DateOnly? ДатаПоступления { get; set; }
    public string? Откуда { get; set; }
    public string? Куратор { get; set; }
    public string? УКого { get; set; }
    public string? Кому { get; set; }
    public string? Хозяин { get; set; }
    public string? Телефон { get; set; }

    /// <summary>Помёт, из которого питомец.</summary>
    public Guid? ПомётИд { get; set; }
    /// <summary>Родители питомца — те же карточки питомцев.</summary>
    public Guid? МатьИд { get; set; }
    public Guid? ОтецИд { get; set; }
    /// <summary>Отец, которого нет среди питомцев; в один ряд с <see cref="ОтецИд"/>.</summary>
    public string? ОтецЧужой { get; set; }

}

/// <summary>Занятие с питомцем.</summary>
public class ЗанятиеПитомца : Запись
{
    public Guid ПитомецИд { get; set; }
    public Питомец? Питомец { get; set; }
    /// <summary>Чем занимались.</summary>
    public string Что { get; set; } = string.Empty;
    public DateOnly Дата { get; set; }
    public long Цена { get; set; }
    public string? Примечание { get; set; }
}

/// <summary>Продукция с питомца.</summary>
public class ПродукцияПитомца : Запись
{
    public Guid ПитомецИд { get; set; }
    public Питомец? Питомец { get; set; }
    public string Что { get; set; } = string.Empty;
    /// <summary>Единица меры: «кг», «л».</summary>
    public string Мера { get; set; } = string.Empty;
    public DateOnly Дата { get; set; }
    /// <summary>Количество в своей мере.</summary>
    public decimal Количество { get; set; }
    /// <summary>Цена за единицу меры.</summary>
    public long ЦенаЗаЕдиницу { get; set; }
    public string? Примечание { get; set; }
}

/// <summary>Изменение поголовья питомца.</summary>
public class ПоголовьеПитомца : Запись
{
    public Guid ПитомецИд { get; set; }
    public Питомец? Питомец { get; set; }
    public DateOnly Дата { get; set; }
    /// <summary>Положительное — прибавление, отрицательное — убыль.</summary>
    public int Изменение { get; set; }
    /// <summary>«рождение», «поставка», «забрал склад».</summary>
    public string? Причина { get; set; }
}

/// <summary>Картинка питомца — отдельно от записи, как данные вложения.</summary>
public class КартинкаПитомца
{
    public Guid Ид { get; set; }
    public string? ТипСодержимого { get; set; }
    public byte[] Данные { get; set; } = Array.Empty<byte>();
}

/// <summary>Вес питомца на дату.</summary>
public class ВесПитомца : Запись
{
    public Guid ПитомецИд { get; set; }
    public Питомец? Питомец { get; set; }
    public DateOnly Дата { get; set; }
    /// <summary>
    /// Weight is stored as whole grams.
    /// </summary>
    public long Граммы { get; set; }
    public string? Примечание { get; set; }
}

/// <summary>Период бюджета со строками плана.</summary>
public class ПериодБюджета : Запись
{
    public string Название { get; set; } = string.Empty;
    public DateOnly ДатаС { get; set; }
    public DateOnly ДатаПо { get; set; }
    public bool Закрыт { get; set; }
    public List<СтрокаБюджета> Строки { get; } = [];
}

/// <summary>Строка бюджета: статья или проект с планом, либо остаток.</summary>
public class СтрокаБюджета : Запись
{
    public Guid ПериодИд { get; set; }
    public ПериодБюджета? Период { get; set; }
    public Guid? СтатьяИд { get; set; }
    public Статья? Статья { get; set; }
    public Guid? ПроектИд { get; set; }
    public Проект? Проект { get; set; }
    public long ПланСумма { get; set; }
    /// <summary>Доля статьи-основания в сотых долях процента (50 % — 5000).</summary>
    public int? ПроцентСотых { get; set; }
    public bool ЭтоОстаток { get; set; }
    public string? Примечание { get; set; }
}

/// <summary>Повторение — шаблон операции по расписанию.</summary>
public class Повторение : Запись
{
    public string Название { get; set; } = string.Empty;
    public bool Активно { get; set; } = true;
    public DateOnly? ПаузаДо { get; set; }

    public ВидРасписания Расписание { get; set; } = ВидРасписания.Ежемесячно;
    /// <summary>
    /// This is the interval between occurrences in units of the schedule; it defaults to every 1.
    /// </summary>
    public int Каждые { get; set; } = 1;
    public int ДеньМесяца { get; set; } = 1;
    public int Месяц { get; set; } = 1;
    /// <summary>
    /// These are days of the week packed into an int.
    /// </summary>
    public int ДниНедели { get; set; }
    public ПереносСВыходного Перенос { get; set; }

    public DateOnly ДатаНачала { get; set; }
    public DateOnly? ДатаОкончания { get; set; }
    public int? СколькоРаз { get; set; }

    /// <summary>Сценарий, из которого шаблон получился, и ответы на его вопросы.</summary>
    public Guid? СценарийИд { get; set; }
    public Сценарий? Сценарий { get; set; }
    public string? ОтветыСценария { get; set; }

    public ВидОперации Вид { get; set; }
    public Guid? СчётИд { get; set; }
    /// <summary>Второй счёт перевода; Счёт — «с какого».</summary>
    public Guid? СчётКудаИд { get; set; }
    public Guid? СтатьяИд { get; set; }
    public Guid? ОбщаяСтатьяИд { get; set; }
    public Статья? ОбщаяСтатья { get; set; }
    public Guid? ПроектИд { get; set; }
    public Guid? МагазинИд { get; set; }
    public Guid? КонтактИд { get; set; }
    public Guid? УчастникИд { get; set; }
    /// <summary>
    /// This is the template amount; СуммаУточняется allows it to be changed when an operation is
    /// confirmed.
    /// </summary>
    public long Сумма { get; set; }
    /// <summary>Сумма уточняется при подтверждении операции.</summary>
    public bool СуммаУточняется { get; set; }
    public long НеДеньгами { get; set; }
    public string? Примечание { get; set; }

    public string? Состав { get; set; }

    public DateOnly? ЗаведеноПо { get; set; }

    public int? ГоризонтСвой { get; set; }
    public TimeOnly? Время { get; set; }
    public string? ПропущенныеДаты { get; set; }

    public Guid? СтавкаСчётаИд { get; set; }
    public Счёт? СтавкаСчёта { get; set; }
}

/// <summary>Примерка — расчёт «что если».</summary>
public class Примерка : Запись
{
    public ВидПримерки Вид { get; set; }
    public long Сумма { get; set; }
    public bool Ежемесячно { get; set; }
    public DateOnly С { get; set; }
    public DateOnly? По { get; set; }
    public int? Процент { get; set; }
    public decimal? Ставка { get; set; }
    public int? Месяцев { get; set; }
    public bool ВещьОстаётся { get; set; }
    public string Название { get; set; } = string.Empty;
    public bool Включена { get; set; } = true;
    public bool НаПокупку { get; set; } = true;
}

/// <summary>Сверка: подтверждённый остаток счёта на дату.</summary>
public class Сверка : Запись
{
    public Guid СчётИд { get; set; }
    public Счёт? Счёт { get; set; }
    public DateOnly Дата { get; set; }
    /// <summary>
    /// The confirmed balance is in the account's integer units.
    /// </summary>
    public long Остаток { get; set; }
}

/// <summary>Человек семьи.</summary>
public class ЧеловекСемьи : Запись, IСПорядком
{
    public string Название { get; set; } = string.Empty;
    public РольВСемье Роль { get; set; }
    public DateOnly? ДатаРождения { get; set; }
    public Guid? МестоИд { get; set; }
    public Магазин? Место { get; set; }

    public int? Класс { get; set; }
    public int? КлассВГоду { get; set; }

    public string? Цвет { get; set; }
    public Guid? ПроектИд { get; set; }
    public Проект? Проект { get; set; }
    public Guid? СчётИд { get; set; }
    public Счёт? Счёт { get; set; }

    public ЖильёРодителя Жильё { get; set; }
    public Guid? ВрачИд { get; set; }
    public Контакт? Врач { get; set; }

    public Guid? КотёлИд { get; set; }
    public Счёт? Котёл { get; set; }

    public Guid? КонтактИд { get; set; }
    public Контакт? Контакт { get; set; }
    public string? Телефон { get; set; }

    public string? Примечание { get; set; }
    public bool Архивный { get; set; }
    /// <summary>
    /// Порядок comes from IСПорядком and sets the display order.
    /// </summary>
    public int Порядок { get; set; }
}

/// <summary>Картинка человека — отдельно от записи, как данные вложения.</summary>
public class КартинкаЧеловека
{
    public Guid Ид { get; set; }
    public string? ТипСодержимого { get; set; }
    public byte[] Данные { get; set; } = Array.Empty<byte>();
}

/// <summary>Занятие семьи: курс, лечение, клуб, урок.</summary>
public class ЗанятиеСемьи : Запись, IСПорядком
{
    public Guid ЧеловекИд { get; set; }
    public ЧеловекСемьи? Человек { get; set; }
    public ОплатаЗанятия Оплата { get; set; }
    public long Цена { get; set; }
    public string Название { get; set; } = string.Empty;
    /// <summary>Число занятий в абонементе.</summary>
    public int? ЗанятийВАбонементе { get; set; }
    /// <summary>Исполнитель — контакт.</summary>
    public Guid? КонтактИд { get; set; }
    public Контакт? Контакт { get; set; }
    public Guid? МестоИд { get; set; }
    public Магазин? Место { get; set; }
    public Guid? ПроектИд { get; set; }
    public Проект? Проект { get; set; }
    public Guid? СтатьяИд { get; set; }
    public Статья? Статья { get; set; }
    public ВычетЗанятия Вычет { get; set; }
    public string? Расписание { get; set; }
    public DateOnly? РасписаниеС { get; set; }
    public bool Закрыто { get; set; }
    public string? Примечание { get; set; }
    public int Порядок { get; set; }
}
