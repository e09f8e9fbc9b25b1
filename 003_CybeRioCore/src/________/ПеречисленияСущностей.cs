using System.Text.Json.Serialization;

namespace CybeRio.Core.Сущности;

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
