using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CybeRio.Core;
using System;
using System.Globalization;
using CybeRio.Data;
namespace CybeRio.App.ViewModels;
/// <summary>Строка в таблице истории цен.</summary>
public sealed record СтрокаЦены(DateOnly Дата, decimal ЗаОдну, ИсточникЦены Источник, int Знаков)
{
    /// <summary>Дата текстом.</summary>
    public string ДатаТекст => Дата.ToString("dd.MM.yyyy");
    /// <summary>Цена одной единицы с точностью этой единицы.</summary>
    public string ЦенаТекст => ЗаОдну.ToString("N" + Деньги.ЗнаковДляЦены(ЗаОдну, Знаков).ToString(), CultureInfo.GetCultureInfo("ru-RU"));
    /// <summary>Откуда: банк / сервис / расчёт / пусто.</summary>
    public string ОткудаТекст => Источник switch
    {
        ИсточникЦены.ЦентральныйБанк => "банк",
        ИсточникЦены.Расчёт => "расчёт",
        ИсточникЦены.СервисКурсов => "сервис",
        _ => string.Empty,
    };
}
