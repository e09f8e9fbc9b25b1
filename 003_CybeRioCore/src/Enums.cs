using System.Text.Json.Serialization;

namespace CybeRio.Core;

/// <summary>Типы единиц учёта, которые заводит человек.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидЕдиницы
{
    /// <summary>Валюта: рубли, доллары, лиры.</summary>
    Валюта = 0,
    /// <summary>Драгоценный или иной металл: золото, серебро.</summary>
    Металл = 1,
    /// <summary>Ценная бумага: акция, облигация, ПИФ.</summary>
    ЦеннаяБумага = 2,
    /// <summary>Штучная единица.</summary>
    Штука = 3,
    /// <summary>Криптовалюта: биткоин, эфир.</summary>
    Криптовалюта = 4
}

/// <summary>Откуда взялась цена единицы за дату.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ИсточникЦены
{
    /// <summary>Вручную.</summary>
    Вручную = 0,
    /// <summary>Центральный банк, официальный курс.</summary>
    ЦентральныйБанк = 1,
    /// <summary>Посчитана из операций.</summary>
    Расчёт = 2,
    /// <summary>Сервис курсов.</summary>
    СервисКурсов = 3
}

/// <summary>Тип счёта.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидСчёта
{
    /// <summary>Деньги - кошелёк, карта, наличные.</summary>
    Деньги = 0,
    /// <summary>Вложение - акции, металл, ПИФ. Оценка колеблется.</summary>
    Вложение = 1,
    /// <summary>Имущество - квартира, машина.</summary>
    Имущество = 2,
    /// <summary>Долг - кредит, ипотека. Остаток здесь - сколько долга.</summary>
    Долг = 3
}

/// <summary>Тип операции.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидОперации
{
    /// <summary>Расход или возврат долга.</summary>
    Расход = 0,
    /// <summary>Доход или получение долга.</summary>
    Доход = 1,
    /// <summary>Перевод со счёта на счёт.</summary>
    Перевод = 2,
    /// <summary>Обмен валюты или покупка-продажа бумаг.</summary>
    Обмен = 3,
    /// <summary>Начальный остаток, вносится при открытии счёта.</summary>
    НачальныйОстаток = 4,
    /// <summary>Переоценка счёта, корректировка остатка до фактического.</summary>
    Переоценка = 5
}

/// <summary>Тип статьи.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ТипСтатьи
{
    /// <summary>Статья расхода.</summary>
    Расход = 0,
    /// <summary>Статья дохода.</summary>
    Доход = 1,
    /// <summary>И то, и то: «Разное» или «Подарок».</summary>
    Обе = 2
}

/// <summary>Вид движения товара.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидДвиженияТовара
{
    /// <summary>Перемещение: количество товара не меняется.</summary>
    Перемещение = 0,
    /// <summary>Списание: количество товара уменьшается.</summary>
    Списание = 1,
    /// <summary>Приход: количество товара увеличивается.</summary>
    Приход = 2
}

/// <summary>Род меры: для пересчёта между единицами измерения.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum РодМеры
{
    /// <summary>Своя мера - без пересчёта.</summary>
    Своё = 0,
    /// <summary>Масса: граммы.</summary>
    Масса = 1,
    /// <summary>Объём: миллилитры.</summary>
    Объём = 2,
    /// <summary>Длина: метры.</summary>
    Длина = 3,
    /// <summary>Площадь: квадратные метры.</summary>
    Площадь = 4
}

/// <summary>Шаг отчёта.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ШагОтчёта
{
    /// <summary>Месяцы.</summary>
    Месяцы = 0,
    /// <summary>Кварталы.</summary>
    Кварталы = 1,
    /// <summary>Годы.</summary>
    Годы = 2
}

/// <summary>Вид отрезка: неделя, месяц, квартал, год или свои даты.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидОтрезка
{
    /// <summary>С понедельника по воскресенье.</summary>
    Неделя = 0,
    /// <summary>Календарный месяц.</summary>
    Месяц = 1,
    /// <summary>Квартал, три месяца.</summary>
    Квартал = 2,
    /// <summary>Год целиком.</summary>
    Год = 3,
    /// <summary>Две даты, обе включительно.</summary>
    Свой = 4
}

/// <summary>Вид контакта.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидКонтакта
{
    /// <summary>Человек.</summary>
    Человек = 0,
    /// <summary>Организация.</summary>
    Организация = 1,
    /// <summary>Банк.</summary>
    Банк = 2,
    /// <summary>Другое: заведён по имени, вид не указан.</summary>
    Другое = 3
}

/// <summary>Вид расписания повтора.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидРасписания
{
    /// <summary>Каждый день.</summary>
    КаждыйДень = 0,
    /// <summary>По будням.</summary>
    ПоБудням = 1,
    /// <summary>Еженедельно.</summary>
    Еженедельно = 2,
    /// <summary>Каждые N дней.</summary>
    КаждыеNДней = 3,
    /// <summary>Ежемесячно.</summary>
    Ежемесячно = 4,
    /// <summary>Ежегодно.</summary>
    Ежегодно = 5
}

/// <summary>Действие в журнале изменений.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ДействиеЖурнала
{
    /// <summary>Запись добавлена.</summary>
    Добавлено = 0,
    /// <summary>Запись изменена.</summary>
    Изменено = 1,
    /// <summary>Запись удалена.</summary>
    Удалено = 2
}

/// <summary>Перенос даты, выпавшей на выходной.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ПереносСВыходного
{
    /// <summary>Оставить как есть.</summary>
    Оставить = 0,
    /// <summary>На следующий рабочий день.</summary>
    Вперёд = 1,
    /// <summary>На предыдущий рабочий день.</summary>
    Назад = 2,
    /// <summary>На ближайший рабочий день.</summary>
    Ближайший = 3
}

/// <summary>Какие записи показать в реестре.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидЗаписей
{
    /// <summary>Все записи.</summary>
    Все = 0,
    /// <summary>Операции.</summary>
    Операции = 1,
    /// <summary>Переносы.</summary>
    Переносы = 2,
    /// <summary>Расходы.</summary>
    Расходы = 3,
    /// <summary>Доходы.</summary>
    Доходы = 4,
    /// <summary>Переводы.</summary>
    Переводы = 5,
    /// <summary>Обмены валют.</summary>
    Обмены = 6,
    /// <summary>Начальные остатки.</summary>
    НачальныеОстатки = 7,
    /// <summary>Переоценки.</summary>
    Переоценки = 8,
    /// <summary>Составные чеки.</summary>
    Составные = 9,
    /// <summary>Оплаченное не деньгами.</summary>
    НеДеньгами = 10
}
