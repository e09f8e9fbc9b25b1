using System;
using System.Runtime.CompilerServices;

namespace CybeRio.Data.Импорт
{
    /// <summary>
    /// Запись старого дерева долгов/проектов.
    /// </summary>
    public sealed record СтарыйДолгИлиПроект(
        long Ид,
        string Название,
        long? РодительИд,
        bool Папка,
        bool ЭтоПроект,
        long ЕдиницаИд,
        double Сумма,
        string Контрагент,
        DateOnly? Начало,
        DateOnly? Конец,
        string Заметка,
        long Состояние = 0
    )
    {
        /// <summary>
        /// Признак закрытого долга/проекта в старом дереве.
        /// </summary>
        public bool Закрыт => Состояние != 0;
    }

    /// <summary>
    /// Запись старой операции для промежуточного импорта.
    /// </summary>
    public sealed record СтараяОперация(
        long Ид,
        long СтатьяИд,
        long СчётИд,
        long? КлиентИд,
        double Приход,
        double Расход,
        long ЕдиницаИд,
        double Курс,
        bool Выполнена,
        string Заметка,
        bool План,
        long? ПроектИлиДолгИд,
        long? ПарнаяИд,
        DateOnly? Дата,
        TimeOnly? Время = null
    );

    /// <summary>
    /// Запись старой части платежа для промежуточного импорта.
    /// </summary>
    public sealed record СтараяЧастьПлатежа(
        long Ид,
        long ОперацияИд,
        long СтатьяИд,
        double Цена,
        double Количество,
        string Описание
    );
}
