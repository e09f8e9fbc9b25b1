using System;

namespace CybeRio.App.ViewModels;

/// <summary>
/// Узел диаграммы: одна статья, обычная или вложенная (дочерняя),
/// со своим положением `Колонка`.
/// </summary>
public sealed record УзелПотока(
    string Ключ,
    string Название,
    long Сумма,
    int Колонка,
    string Цвет,
    Guid? Ветка = null,
    bool Раскрыт = false);

/// <summary>
/// Поток средств между двумя узлами. Каждый конец — статья,
/// обычная или вложенная в обычную.
/// </summary>
public sealed record ЛентаПотока(string Откуда, string Куда, long Сумма);
