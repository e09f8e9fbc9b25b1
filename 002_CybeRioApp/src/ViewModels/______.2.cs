using System;
using System.Collections.Generic;

namespace CybeRio.App.ViewModels;

/// <summary>Описание виджета: период, способ показа, два числа и настройки плитки.</summary>
public sealed record ОписаниеВиджета(Guid Ид, string Название, ПериодВиджета Период, ПоказВиджета Показ,
    ОписаниеЧисла А, ОписаниеЧисла Б, int Доля, bool Сравнение = true, bool Искра = true, string? Цвет = null,
    ВидПлитки Вид = ВидПлитки.Число);

/// <summary>Готовый к отображению итог виджета.</summary>
public sealed record ИтогВиджета(string Значение, string Подпись, bool Минус, string Дельта, bool ДельтаХорошо,
    bool ДельтаПлохо, IReadOnlyList<(DateOnly Дата, long Итог)> Искра, double Доля);
