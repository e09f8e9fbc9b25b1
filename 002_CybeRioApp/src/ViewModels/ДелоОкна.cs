using System;
using CybeRio.Data;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Дело, которое открыла кнопка на экране: что она говорит, подробности, вид итога,
/// а также счёт и запись, к которым оно относится.
/// </summary>
public sealed class ДелоОкна
{
    /// <summary>
    /// Passing null for вид makes Входящие true, since that flag holds exactly when no result kind
    /// is set. СчётИд and ЗаписьИд stay null unless given, and the strings are stored unchecked.
    /// </summary>
    public ДелоОкна(string что, string подробно, string кнопка, ВидДелаИтогов? вид, Guid? счётИд = null, Guid? записьИд = null)
    { Что = что; Подробно = подробно; Кнопка = кнопка; Вид = вид; СчётИд = счётИд; ЗаписьИд = записьИд; }

    /// <summary>То, что дело говорит.</summary>
    public string Что { get; }

    /// <summary>Подробности дела.</summary>
    public string Подробно { get; }

    /// <summary>Подпись кнопки, открывшей дело.</summary>
    public string Кнопка { get; }

    /// <summary>Вид итога, на который открывает кнопка; <c>null</c> у входящих.</summary>
    public ВидДелаИтогов? Вид { get; }

    /// <summary>Счёт, к которому относится дело.</summary>
    public Guid? СчётИд { get; }

    /// <summary>Запись, к которой относится дело.</summary>
    public Guid? ЗаписьИд { get; }

    /// <summary>Дело открыто на входящих: вид итога не задан.</summary>
    public bool Входящие => !Вид.HasValue;
}
