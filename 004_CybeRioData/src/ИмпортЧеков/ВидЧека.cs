namespace CybeRio.Data.ИмпортЧеков;

/// <summary>Что за бумага: чек продажи, квитанция за услуги или счёт, который ещё нужно оплатить.</summary>
[System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
public enum ВидДокумента { Чек, Квитанция, СчётКОплате }

/// <summary>Признак расчёта чека: приход (покупка), расход (выплата нам) и возвраты их.</summary>
public enum ВидЧека { Непонятно, Приход, ВозвратПрихода, Расход, ВозвратРасхода }

/// <summary>Что решили с разобранным чеком.</summary>
public enum СудьбаЧека { Новый, ДополнилЗапись, Повтор, Пропущен }
