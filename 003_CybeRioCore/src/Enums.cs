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
    Банк = 2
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

/// <summary>Вид срока: что напоминает дата.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидСрока
{
    /// <summary>Документ или услуга с окончанием срока.</summary>
    ДокументИлиУслуга = 0,
    /// <summary>Страховка.</summary>
    Страховка = 1,
    /// <summary>Техосмотр.</summary>
    Техосмотр = 2,
    /// <summary>Техобслуживание машины.</summary>
    Техобслуживание = 3,
    /// <summary>Смена шин.</summary>
    Шины = 4,
    /// <summary>Срок хранения товара.</summary>
    ХранениеТовара = 5,
    /// <summary>Налог.</summary>
    Налог = 6,
    /// <summary>Прививка питомца.</summary>
    Прививка = 7,
    /// <summary>Обработка от паразитов.</summary>
    ОбработкаОтПаразитов = 8,
    /// <summary>Особый уход.</summary>
    УходОсобый = 9,
    /// <summary>Осмотр у ветеринара.</summary>
    ОсмотрУВетеринара = 10,
    /// <summary>Купить лекарство.</summary>
    КупитьЛекарство = 11,
    /// <summary>Платёж.</summary>
    Платёж = 12,
    /// <summary>Уход.</summary>
    Уход = 13,
    /// <summary>Визит к ветеринару.</summary>
    ВетВизит = 14,
    /// <summary>Обработка.</summary>
    Обработка = 15,
    /// <summary>Платёжная дата.</summary>
    ПлатёжнаяДата = 16,
    /// <summary>Проверка здоровья.</summary>
    ПроверкаЗдоровья = 17,
    /// <summary>Простое напоминание.</summary>
    Напоминание = 18
}


/// <summary>Вид счётчика.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидСчётчика
{
    /// <summary>Холодная вода.</summary>
    ХолоднаяВода = 0,
    /// <summary>Горячая вода.</summary>
    ГорячаяВода = 1,
    /// <summary>Электричество.</summary>
    Электричество = 2,
    /// <summary>Газ.</summary>
    Газ = 3,
    /// <summary>Тепло.</summary>
    Тепло = 4
}


/// <summary>Пол питомца; номер пункта в списке выбора.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ПолПитомца
{
    /// <summary>Не указан.</summary>
    НеУказан = 0,
    /// <summary>Мальчик.</summary>
    Мальчик = 1,
    /// <summary>Девочка.</summary>
    Девочка = 2
}


/// <summary>Роль карточки питомца.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum РольПитомца
{
    /// <summary>Своё животное.</summary>
    Животное = 0,
    /// <summary>Помёт.</summary>
    Помёт = 1,
    /// <summary>Детёныш из помёта.</summary>
    Детёныш = 2,
    /// <summary>Ученик дрессуры.</summary>
    Ученик = 3,
    /// <summary>Подопечный на передержке.</summary>
    Подопечный = 4,
    /// <summary>Подворье.</summary>
    Подворье = 5,
    /// <summary>Приют.</summary>
    Приют = 6,
    /// <summary>Питомник.</summary>
    Питомник = 7,
    /// <summary>Дрессура.</summary>
    Дрессура = 8,
    /// <summary>Гнездо.</summary>
    Гнездо = 9
}


/// <summary>Статус питомца.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum СтатусПитомца
{
    /// <summary>Принят.</summary>
    Принят = 0,
    /// <summary>Пристроен.</summary>
    Пристроен = 1,
    /// <summary>В помёте.</summary>
    Помёт = 2,
    /// <summary>Оставлен себе.</summary>
    Оставлен = 3,
    /// <summary>Оставлен в помёте.</summary>
    ОставленВПомёте = 4,
    /// <summary>Забронирован.</summary>
    Забронирован = 5,
    /// <summary>Продан.</summary>
    Продан = 6,
    /// <summary>Ищет дом.</summary>
    ИщетДом = 7,
    /// <summary>На передержке.</summary>
    НаПередержке = 8,
    /// <summary>На лечении.</summary>
    НаЛечении = 9,
    /// <summary>Свободен.</summary>
    Свободен = 10
}


/// <summary>Выбытие питомца.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВыбытиеПитомца
{
    /// <summary>Ещё здесь.</summary>
    Нет = 0,
    /// <summary>Пристроен.</summary>
    Пристроен = 1,
    /// <summary>Умер.</summary>
    Умер = 2,
    /// <summary>Оставлен.</summary>
    Оставлен = 3
}


/// <summary>Вид примерки плана.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВидПримерки
{
    /// <summary>Кредит.</summary>
    Кредит = 0,
    /// <summary>Сдвиг трат.</summary>
    СдвигТрат = 1,
    /// <summary>Сдвиг доходов.</summary>
    СдвигДоходов = 2,
    /// <summary>Единичный расход.</summary>
    ЕдиничныйРасход = 3,
    /// <summary>Единичный доход.</summary>
    ЕдиничныйДоход = 4
}


/// <summary>Роль человека в семье.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum РольВСемье
{
    /// <summary>Ученик.</summary>
    Ученик = 0,
    /// <summary>Родитель.</summary>
    Родитель = 1,
    /// <summary>Ребёнок.</summary>
    Ребёнок = 2,
    /// <summary>Родня.</summary>
    Родня = 3,
    /// <summary>Взрослый.</summary>
    Взрослый = 4,
    /// <summary>Пожилой.</summary>
    Пожилой = 5
}


/// <summary>Где живёт родитель.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ЖильёРодителя
{
    /// <summary>С нами.</summary>
    СНами = 0,
    /// <summary>Отдельно.</summary>
    Отдельно = 1,
    /// <summary>В пансионате.</summary>
    Пансионат = 2
}


/// <summary>Как оплачивается занятие.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ОплатаЗанятия
{
    /// <summary>За каждое занятие.</summary>
    ЗаКаждое = 0,
    /// <summary>Абонемент.</summary>
    Абонемент = 1,
    /// <summary>По месяцам.</summary>
    ПоМесяцам = 2
}


/// <summary>Налоговый вычет за занятие.</summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ВычетЗанятия
{
    /// <summary>Без вычета.</summary>
    Нет = 0,
    /// <summary>Обычное.</summary>
    Обычное = 1,
    /// <summary>Обучение.</summary>
    Обучение = 2,
    /// <summary>Спорт.</summary>
    Спорт = 3
}
