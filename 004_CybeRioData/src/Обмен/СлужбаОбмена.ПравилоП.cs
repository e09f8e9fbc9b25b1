namespace CybeRio.Data.Обмен;

using System;

using CybeRio.Core;

public static partial class СлужбаОбмена
{
    public sealed partial record ПравилоП
    {
#if ПОВТОР // повтор параметров ПравилоП: построена позиционная запись в СлужбаОбмена.СценарийП.cs
        /// <summary>
        /// Unlike the members below it, ДатаНачала is not nullable and always carries a date, even
        /// when an instance is built without setting it.
        /// </summary>
        public DateOnly ДатаНачала { get; init; }
        public DateOnly? ДатаОкончания { get; init; }
        public int? СколькоРаз { get; init; }
        public Guid? СценарийИд { get; init; }
        public string? ОтветыСценария { get; init; }
        public ВидОперации Вид { get; init; }
        public Guid? СчётИд { get; init; }
        public Guid? СчётКудаИд { get; init; }
        public Guid? СтатьяИд { get; init; }
        public Guid? ОбщаяСтатьяИд { get; init; }
        public Guid? ПроектИд { get; init; }
        public Guid? МагазинИд { get; init; }
        public Guid? КонтактИд { get; init; }
        public Guid? УчастникИд { get; init; }
        public long Сумма { get; init; }
        public bool СуммаУточняется { get; init; }
        public long НеДеньгами { get; init; }
        public string? Примечание { get; init; }
        public string? Состав { get; init; }
        public DateOnly? ЗаведеноПо { get; init; }
        public int? ГоризонтСвой { get; init; }
        public string? ПропущенныеДаты { get; init; }
        public DateTime Ревизия { get; init; }
#endif
        public string? Время { get; init; }

#if ПОВТОР // Deconstruct повторяет созданный позиционной записью в СлужбаОбмена.СценарийП.cs
        /// <summary>
        /// Positional deconstruction binds by this out-parameter order. Adding or removing an out
        /// breaks every existing deconstruction at compile time. Swapping two outs of the same type
        /// still compiles and silently mixes the values, and the many adjacent Guid? links are
        /// especially exposed to this.
        /// </summary>
        public void Deconstruct(
            out Guid Ид, out string Название, out bool Активно, out DateOnly? ПаузаДо,
            out ВидРасписания Расписание, out int Каждые, out int ДниНедели, out int ДеньМесяца, out int Месяц,
            out ПереносСВыходного Перенос, out DateOnly ДатаНачала, out DateOnly? ДатаОкончания, out int? СколькоРаз,
            out Guid? СценарийИд, out string? ОтветыСценария,
            out ВидОперации Вид, out Guid? СчётИд, out Guid? СчётКудаИд, out Guid? СтатьяИд, out Guid? ОбщаяСтатьяИд,
            out Guid? ПроектИд, out Guid? МагазинИд, out Guid? КонтактИд, out Guid? УчастникИд,
            out long Сумма, out bool СуммаУточняется, out long НеДеньгами, out string? Примечание, out string? Состав,
            out DateOnly? ЗаведеноПо, out int? ГоризонтСвой, out string? ПропущенныеДаты, out DateTime Ревизия)
        {
            Ид = this.Ид;
            Название = this.Название;
            Активно = this.Активно;
            ПаузаДо = this.ПаузаДо;
            Расписание = this.Расписание;
            Каждые = this.Каждые;
            ДниНедели = this.ДниНедели;
            ДеньМесяца = this.ДеньМесяца;
            Месяц = this.Месяц;
            Перенос = this.Перенос;
            ДатаНачала = this.ДатаНачала;
            ДатаОкончания = this.ДатаОкончания;
            СколькоРаз = this.СколькоРаз;
            СценарийИд = this.СценарийИд;
            ОтветыСценария = this.ОтветыСценария;
            Вид = this.Вид;
            СчётИд = this.СчётИд;
            СчётКудаИд = this.СчётКудаИд;
            СтатьяИд = this.СтатьяИд;
            ОбщаяСтатьяИд = this.ОбщаяСтатьяИд;
            ПроектИд = this.ПроектИд;
            МагазинИд = this.МагазинИд;
            КонтактИд = this.КонтактИд;
            УчастникИд = this.УчастникИд;
            Сумма = this.Сумма;
            СуммаУточняется = this.СуммаУточняется;
            НеДеньгами = this.НеДеньгами;
            Примечание = this.Примечание;
            Состав = this.Состав;
            ЗаведеноПо = this.ЗаведеноПо;
            ГоризонтСвой = this.ГоризонтСвой;
            ПропущенныеДаты = this.ПропущенныеДаты;
            Ревизия = this.Ревизия;
        }
#endif
    }

    /// <summary>
    /// Record equality compares all four members. Prices for the same unit and date that differ in
    /// amount or source are distinct values.
    /// </summary>
    public sealed record ЦенаП(Guid ЕдиницаИд, DateOnly Дата, decimal ЗаОдну, int Источник);

    public sealed partial record УдалениеП(Guid Ид, DateTime Когда)
    {
        /// <summary>
        /// Only Ид and Когда are required when constructing. Every detail below is nullable and may
        /// be absent, so readers must handle null for each one.
        /// </summary>
        public string? Название { get; init; }
        public string? Номер { get; init; }
        public string? Вид { get; init; }
        public Guid? Родитель { get; init; }
        public DateOnly? Дата { get; init; }
        public bool? Замена { get; init; }
        public Guid? Питомец { get; init; }
        public Guid? Человек { get; init; }
        public Guid? ОбъединеноВ { get; init; }
    }
}
